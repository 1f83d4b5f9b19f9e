using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
namespace BrineRio.Security
{
    public class Encryption
    {
        private const int keySize = 128;
		private RSACryptoServiceProvider rsa;
		private RC2CryptoServiceProvider rc2;
		private HashAlgorithm signHash = new MD5CryptoServiceProvider();

        public Encryption()
        {
            rsa = new RSACryptoServiceProvider();
            rc2 = new RC2CryptoServiceProvider();
			rc2.KeySize = keySize;
        }
        public Encryption(string key)
            : this()
        {
            rsa.FromXmlString(key);
        }
        private void printRSA() {
            Console.WriteLine("Public - " + rsa.ToXmlString(false));
            Console.WriteLine("Private - " + rsa.ToXmlString(true));
        }
        public string GetPublicKey() {
            return rsa.ToXmlString(false);
        }
        public string GetPrivateAndPublicKey() {
            return rsa.ToXmlString(true);
        } 
        public void GenerateNewKey() {
            rsa = new RSACryptoServiceProvider();
        }
        public CipherMessage SignMessage(string text)
        {
            CipherMessage cm = new CipherMessage();
            cm.cipherBytes = rsa.SignData(Encoding.Unicode.GetBytes(text), signHash);
            return cm;
        }
        public bool VerifySignature(CipherMessage message, string unencryptedData) {
           return rsa.VerifyData(Encoding.Unicode.GetBytes(unencryptedData),signHash, message.cipherBytes);
        }
        public  CipherMessage EncryptMessage(string text)
        {
            CipherMessage message = new CipherMessage();
            byte[] b = Encoding.Unicode.GetBytes(text.ToCharArray());
			rc2.GenerateKey();
            // the iv gets new each run, so it is useless to pass the initial iv.
			rc2.GenerateIV();
            try
            {
                // the key for encrypting the message is encrypted with the public key
                message.rc2Key = rsa.Encrypt(rc2.Key, false);
            }
            catch (CryptographicException e){
                throw new SystemException("High Encryption Pack Required.", e);
            }
			message.rc2IV = rc2.IV;


            // Get an encryptor.
			ICryptoTransform transform = rc2.CreateEncryptor();
			

            // Encrypt the data.
            MemoryStream memoryStream = new MemoryStream();

            // Create a CryptoStream using the MemoryStream 
            // and the passed key and initialization vector (IV).
			CryptoStream cs = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);

            try
            {
                
                // Write all data to the crypto stream and flush it.
                cs.Write(b, 0, b.Length);
                cs.FlushFinalBlock();

                // Get encrypted array of bytes.
                message.cipherBytes = memoryStream.ToArray();
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
            }
            finally
            {
                memoryStream.Close();
                cs.Close();

            }

            return message; 

        }
        public string DecryptMessage(CipherMessage message) {
			rc2.IV = message.rc2IV;
            rc2.Key = rsa.Decrypt(message.rc2Key, false);



            // Get a decryptor that uses the same key and IV as the encryptor.
            
			ICryptoTransform transform = rc2.CreateDecryptor();
			
            
            MemoryStream memoryStream = new MemoryStream(message.cipherBytes);
			

            // Create a CryptoStream using the MemoryStream 
            // and the passed key and initialization vector (IV).
			CryptoStream cs = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);

            byte[] bytes = new byte[message.cipherBytes.Length];
            int read = 0;
            try
            {
                read = cs.Read(bytes, 0, bytes.Length);
            }
            catch (Exception e) {
                throw e;
            }
            finally
            {
                memoryStream.Close();
				cs.Close();
                
            }
            return Encoding.Unicode.GetString(bytes, 0, read);
            
        }

        public static string RSAEncryptString(string Message, string key)
        {
            Encryption enc = new Encryption(key);
            return enc.EncryptMessage(Message).ToString();
        }
        public static string RSADecryptString(string Message, string key)
        {
            Encryption enc = new Encryption(key);
            return enc.DecryptMessage(CipherMessage.GetCipherMessage(Message));
        }

        public static string SimpleEncryptString(string Message, string Passphrase)
        {
            byte[] Results;
            System.Text.UTF8Encoding UTF8 = new System.Text.UTF8Encoding();

            // Step 1. We hash the passphrase using MD5
            // We use the MD5 hash generator as the result is a 128 bit byte array
            // which is a valid length for the TripleDES encoder we use below

            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
            byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(Passphrase));

            // Step 2. Create a new TripleDESCryptoServiceProvider object
            TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();

            // Step 3. Setup the encoder
            TDESAlgorithm.Key = TDESKey;
            TDESAlgorithm.Mode = CipherMode.ECB;
            TDESAlgorithm.Padding = PaddingMode.PKCS7;

            // Step 4. Convert the input string to a byte[]
            byte[] DataToEncrypt = UTF8.GetBytes(Message);

            // Step 5. Attempt to encrypt the string
            try
            {
                ICryptoTransform Encryptor = TDESAlgorithm.CreateEncryptor();
                Results = Encryptor.TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
            }
            finally
            {
                // Clear the TripleDes and Hashprovider services of any sensitive information
                TDESAlgorithm.Clear();
                HashProvider.Clear();
            }

            // Step 6. Return the encrypted string as a base64 encoded string
            return Convert.ToBase64String(Results);
        }

        #region Decrypt

        /// <summary>
        /// DeCrypts a string using the supplied key. Can throw exceptions if the passphrase is not correct.
        /// </summary>
        /// <param name="Message">The encrypted text as a base64 encoded string to decrypt</param>
        /// <param name="Passphrase">A Key to use to decrypt the message. Passphrase must be the same as the value specified for Encrypt. </param>
        /// <returns>The plaintext value of the encrypted string.</returns>
        public static string SimpleDecryptString(string Message, string Passphrase)
        {
            byte[] Results;
            System.Text.UTF8Encoding UTF8 = new System.Text.UTF8Encoding();

            // Step 1. We hash the passphrase using MD5
            // We use the MD5 hash generator as the result is a 128 bit byte array
            // which is a valid length for the TripleDES encoder we use below

            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
            byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(Passphrase));

            // Step 2. Create a new TripleDESCryptoServiceProvider object
            TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();

            // Step 3. Setup the decoder
            TDESAlgorithm.Key = TDESKey;
            TDESAlgorithm.Mode = CipherMode.ECB;
            TDESAlgorithm.Padding = PaddingMode.PKCS7;

            // Step 4. Convert the input string to a byte[]
            byte[] DataToDecrypt = Convert.FromBase64String(Message);

            // Step 5. Attempt to decrypt the string
            try
            {
                ICryptoTransform Decryptor = TDESAlgorithm.CreateDecryptor();
                Results = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
            }
            finally
            {
                // Clear the TripleDes and Hashprovider services of any sensitive information
                TDESAlgorithm.Clear();
                HashProvider.Clear();
            }

            // Step 6. Return the decrypted string in UTF8 format
            return UTF8.GetString(Results);
        }
        #endregion
	}

    [Serializable]
    public class CipherMessage
    {
        public byte[] cipherBytes;
        public byte[] rc2Key;
        public byte[] rc2IV;
        public byte[] signature;

        private static ASCIIEncoding ae = new ASCIIEncoding();
        public static CipherMessage GetCipherMessage(string serialized)
        {
            SoapFormatter formatter = new SoapFormatter();
            // The text comes from another party, so only a CipherMessage may be read from it.
            formatter.Binder = new CipherMessageBinder();
            byte[] bytes = ae.GetBytes(serialized);
            MemoryStream ms = new MemoryStream(bytes);
            CipherMessage message = (CipherMessage)formatter.Deserialize(ms);
            return message;
        }
        public override string ToString()
        {
            SoapFormatter formatter = new SoapFormatter();
            MemoryStream ms = new MemoryStream();
            formatter.Serialize(ms, this);
            

            return ae.GetString(ms.ToArray());
        }

        /// <summary>
        /// Resolves the CipherMessage type and its byte arrays, and refuses every other type a
        /// message names.
        /// </summary>
        private class CipherMessageBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(CipherMessage).FullName)
                    return typeof(CipherMessage);
                if (typeName == typeof(byte[]).FullName)
                    return typeof(byte[]);
                throw new SerializationException("A cipher message cannot hold the type " + typeName + ".");
            }
        }
    }
}
