/*
 * Gathers machine and user identifiers for the running Windows process: a volume serial number
 * through the kernel32 GetVolumeInformation call, and a network adapter MAC address and the
 * current user's SID through WMI queries. Each getter works on its own. GetSSID stores its
 * searcher and result in the shared static fields, so each call replaces what the previous one
 * left there. The WMI getters swallow exceptions and return whatever they collected, which may be
 * an empty string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Management;

namespace BrineRio
{
    public static class ExtendedEnvironment
    {
        /// <summary>
        /// Evaluated once when the type is initialized, so ExeStartedFromDesigner reports the app
        /// domain name as it was at that moment.
        /// </summary>
        static readonly bool m_StartedFromDesigner = AppDomain.CurrentDomain.FriendlyName.EndsWith(".vshost.exe");
        private static ManagementObjectSearcher query;
        private static ManagementObjectCollection queryCollection;

        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
        private static extern long GetVolumeInformation(
            string PathName,
            StringBuilder VolumeNameBuffer,
            uint VolumeNameSize,
            ref uint VolumeSerialNumber,
            ref uint MaximumComponentLength,
            ref uint FileSystemFlags,
            StringBuilder FileSystemNameBuffer,
            uint FileSystemNameSize);

        public static string GetCurrentVolumeSerial()
        {
            // Uses the first character of the current directory as the drive letter, e.g.
            // "D:\work" gives "D"; GetDefaultVolumeSerial does the same.
            return GetVolumeSerial(Environment.CurrentDirectory.Substring(0, 1));
        }

        public static string GetDefaultVolumeSerial()
        {
            return GetVolumeSerial(Environment.CurrentDirectory.Substring(0, 1));
        }

        public static string GetVolumeSerial(string strDriveLetter)
        {
            uint serNum = 0;
            uint maxCompLen = 0;
            StringBuilder VolLabel = new StringBuilder(256); // Label
            uint VolFlags = 0;
            StringBuilder FSName = new StringBuilder(256); // File System Name
            // The API expects a root path, so a drive letter such as "D" becomes "D:\".
            strDriveLetter += ":\\"; // fix up the passed-in drive letter for the API call
            long Ret = GetVolumeInformation(strDriveLetter, VolLabel, (uint)VolLabel.Capacity,
                ref serNum, ref maxCompLen, ref VolFlags, FSName, (uint)FSName.Capacity);

            // The serial number is written in decimal, e.g. 0x1234 gives "4660".
            return Convert.ToString(serNum);
        }

        public static string GetMacAddress()
        {
            string mac = string.Empty;
            try
            {
                using (ManagementClass objMc =
                new ManagementClass("Win32_NetworkAdapterConfiguration"))
                using (ManagementObjectCollection objMoc = objMc.GetInstances())
                foreach (ManagementObject objMo in objMoc)
                {
                    // Every IP-enabled adapter overwrites mac, so the last one enumerated wins.
                    if (((bool)objMo["IPEnabled"]))
                        mac = objMo["MacAddress"].ToString();
                    objMo.Dispose();
                }
            }
            catch
            {
            }
            return mac;
        }

        public static string GetSSID()
        {
            string ssid = string.Empty;
            try
            {
                ManagementScope ms = new ManagementScope();

                // Escapes backslashes and single quotes so the user name fits inside the quoted
                // WQL literal, e.g. a'b becomes a\'b.
                string userName = Environment.UserName.Replace("\\", "\\\\").Replace("'", "\\'");
                string queryString = "SELECT * FROM Win32_UserAccount where name='" + userName + "'";
                SelectQuery sq = new SelectQuery(queryString);
                query = new ManagementObjectSearcher(ms, sq);
                queryCollection = query.Get();

                foreach (ManagementObject mo in queryCollection)
                {
                    // The SIDs of all matching accounts are joined with no separator.
                    ssid += mo["SID"].ToString();
                }
            }
            catch
            {
            }
            return ssid;
        }

        public static bool ExeStartedFromDesigner
        {
            get
            {
                return m_StartedFromDesigner;
            }
        }
    }
}
