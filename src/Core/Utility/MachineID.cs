/*
 * Hashes CPU and motherboard identifiers with MD5 into an uppercase hex fingerprint, and reports
 * the local host's first IPv4 address. Hardware values come only through the assignable
 * HardwareIdentifier delegate, which takes a WMI class and property name. The default delegate
 * fails Debugging.CheckCondition, so a working lookup must be assigned before Fingerprint is first
 * called. The fingerprint is cached in a static field after it is computed.
 */
using System;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;

namespace IXRARIX.Core.Utility
{

    public class MachineID
    {
        static string mFingerprint = string.Empty;

        public static Func<string, string, string> HardwareIdentifier = (wmiClass, wmiProperty) =>
        {
            Debugging.CheckCondition(false);
            return "";
        };

        public static string Fingerprint()
        {
            // The empty string marks "not yet computed"; an MD5 hex digest is always 32
            // characters, so later calls return the cached value.
            if (string.IsNullOrEmpty(mFingerprint))
            {
                CalculateFingerprint();
            }
            return mFingerprint;
        }

        public static string LocalIPAddress()
        {
            string retString = "";

            IPHostEntry host;
           
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                // Only IPv4 addresses qualify; the first in the host's list wins, and an empty
                // string is returned when there is none.
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    retString = ip.ToString();
                    break;
                }
            }

            return retString;
        }

        private static string GetMD5Hash(string s)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            ASCIIEncoding ascii = new ASCIIEncoding();

            // ASCIIEncoding turns non-ASCII characters into '?', so identifiers that differ only
            // in such characters hash alike.
            byte[] bytes = ascii.GetBytes(s);


            return GetHexString(md5.ComputeHash(bytes));
        }

        private static void CalculateFingerprint()
        {
            StringBuilder combination = new StringBuilder("C:");
            combination.Append(CpuId());
            combination.Append(" M:");
            combination.Append(MotherboardId());
            mFingerprint = GetMD5Hash(combination.ToString());
        }

        private static string GetHexString(byte[] bt)
        {
            StringBuilder s = new StringBuilder();

            for (int i = 0; i < bt.Length; i++)
            {
                byte b = (byte)bt[i];
                int n, n1, n2;
                n = (int)b;
                // Each byte becomes two uppercase hex digits, high nibble first; for example, 0x3C
                // gives n2 = 3 and n1 = 12 and is written "3C".
                n1 = n & 15;
                n2 = (n >> 4) & 15;
                if (n2 > 9)
                    s.Append(((char)(n2 - 10 + (int)'A')).ToString());
                else
                    s.Append(n2.ToString());
                if (n1 > 9)
                    s.Append(((char)(n1 - 10 + (int)'A')).ToString());
                else
                    s.Append(n1.ToString());
            }

            return s.ToString();
        }       

        private static string CpuId()
        {

            // Each later property is tried only when the one before it returned an empty string.
            string retVal = HardwareIdentifier("Win32_Processor", "UniqueId");
            if (retVal == "")
            {
                retVal = HardwareIdentifier("Win32_Processor", "ProcessorId");
                if (retVal == "")
                {
                    retVal = HardwareIdentifier("Win32_Processor", "DeviceID");
                    if (retVal == "")
                    {
                        retVal = HardwareIdentifier("Win32_Processor", "Manufacturer");
                    }
                }
            }
            return retVal;
        }

        private static string MotherboardId()
        {            
            return HardwareIdentifier("Win32_BaseBoard", "Model") + HardwareIdentifier("Win32_MotherboardDevice", "DeviceID") + HardwareIdentifier("Win32_BaseBoard", "SerialNumber");
        }
    }
}
