/*
 * Downloads the text at an HTTP path into one string; it returns null when the path is blank or
 * when opening or reading fails, and logs the failure message.
 */
using System;
using System.IO;
using System.Net;

namespace IXRARIX.Core.Utility
{
    class HttpUtility
    {
        public static string GetTextFile(string httpPath)
        {
            string returnString = null;
            if(!string.IsNullOrWhiteSpace(httpPath))
            {
                try
                {
                    WebClient wc = new WebClient();
                    returnString = new StreamReader(wc.OpenRead(httpPath)).ReadToEnd();
                }
                catch(Exception ex)
                {
                    Log.Error($"GetTextFile({httpPath}) returned null because: {ex.Message}");
                }
            }
            return returnString;
        }
    }
}
