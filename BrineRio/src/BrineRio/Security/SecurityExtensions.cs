/*
 * Extension methods that give a string an uppercase hex MD5 fingerprint and convert between plain
 * strings and SecureString in both directions.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Security;


namespace BrineRio.Security
{
    public static class SecurityExtensions
    {

        /// <summary>
        /// Each byte becomes two uppercase hex digits, so MD5's 16-byte hash yields 32 characters,
        /// matching the builder's starting capacity.
        /// </summary>
        static Func<StringBuilder, byte, StringBuilder> appendHexByte = (sb, b) => sb.Append(b.ToString("X2"));

        public static string ToMd5Fingerprint(this string s)
        {
            // The hash covers UTF-16 little-endian bytes, so it differs from an MD5 taken over
            // UTF-8 text.
            var bytes = Encoding.Unicode.GetBytes(s.ToCharArray());
            MD5 md5 = new MD5CryptoServiceProvider();
            var hashedBytes = md5.ComputeHash(bytes);

            return hashedBytes.Aggregate(new StringBuilder(32), appendHexByte).ToString();
        }

        public static SecureString ToSecureString(this string str)
        {
            SecureString result = new SecureString();
            // A null string yields an empty SecureString instead of throwing.
            if (str != null)
            {
                foreach (char c in str)
                {
                    result.AppendChar(c);
                }
            }
            return result;
        }
        public static string ToClearTextString(this SecureString value)
        {
            if (value != null)
            {
                IntPtr valuePtr = IntPtr.Zero;
                try
                {
                    valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                    return Marshal.PtrToStringUni(valuePtr);
                }
                finally
                {
                    // The unmanaged copy of the secret is zeroed before being freed.
                    Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
                }
            }
            return null;
        }
    }


}
