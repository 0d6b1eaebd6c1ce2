using System;
using Microsoft.Win32;
using IXRARIX.Core.Utility;

namespace IXRARIX.UI.Utilities
{
    /// <summary>
    /// Holds one open key under HKCU or HKLM, and Dispose and the finalizer both close it.
    /// </summary>
    public class SimpleRegistry : IDisposable
    {
        string mBaseKeyName; //example "SOFTWARE\Company\Product\Settings\" 
        Base mLocation;
        RegistryKey mKey;

        public enum Base
        {
            HKCU,
            HKLM
        }

        /// <summary>
        /// example keyname relative to the HKEY_LOCAL_MACHINE e.g. @"SOFTWARE\Company\Product\".
        /// </summary>
        /// <param name="keyName"></param>
        public SimpleRegistry(string keyName, Base location)
        {
            Debugging.AssertString(keyName, "base key may not be null or empty");
            mBaseKeyName = keyName;
            mLocation = location;

            // HKCU is opened writable and HKLM read-only.
            if (mLocation == Base.HKCU)
                mKey = Registry.CurrentUser.OpenSubKey(mBaseKeyName, mLocation == Base.HKCU);
            else
                mKey = Registry.LocalMachine.OpenSubKey(mBaseKeyName, false);

            // A key missing from either hive is created under HKCU, while mLocation keeps the hive
            // that was requested.
            if (mKey == null) mKey = Registry.CurrentUser.CreateSubKey(mBaseKeyName);
        }

        /// <summary>
        /// Implement iDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// True if the key exists.
        /// </summary>
        public bool Exists { get { return mKey != null; } }

        /// <summary>
        /// True if a particular key exists.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool KeyExists(string name)
        {
            // A null name checks the key's default value.
            if (Exists && mKey.GetValue(name) != null)
                return true;
            return false;
        }
        /// <summary>
        /// Gets the names of all subkeys or null if does not exist;
        /// </summary>
        public string[] SubKeys
        {
            get
            {
                if (Exists)
                    return mKey.GetSubKeyNames();
                return null;
            }
        }

        /// <summary>
        /// Get value name of all existing keys.
        /// </summary>
        public string[] ValueNames
        {
            get
            {
                if (Exists)
                    return mKey.GetValueNames();
                return null;
            }
        }

        /// <summary>
        /// Gets a string value for a key name, or null.
        /// To read the "Default" name, pass null in as the name;
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetString(string name)
        {
            string val = null;

            if (mKey != null)
            {
                // Values of other kinds, such as DWORD or multi-string, come back as null, and so
                // does an empty string.
                var tmp = mKey.GetValue(name) as string;

                if (!string.IsNullOrEmpty(tmp))
                    val = tmp;
            }

            return val;
        }

        /// <summary>
        /// Gets the default value within the key, returns null if not found or doesn't exist
        /// </summary>
        /// <returns></returns>
        public string GetDefaultString()
        {
            return GetString(null);
        }

        /// <summary>
        /// Sets a string value.
        /// To write to the "Default" name, pass null in as the name;
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetString(string name, string value)
        {
            Debugging.AssertCondition(value != null, "value may not be null");
            Debugging.AssertCondition(mLocation == Base.HKCU, "we can't write to HKLM from products!");

            //we would like to assume that it is ok to create HKCU entries
            if (mKey == null && mLocation == Base.HKCU)
                mKey = Registry.CurrentUser.CreateSubKey(mBaseKeyName);

            if (mKey != null)
                mKey.SetValue(name, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Sets the default value within the key
        /// </summary>
        /// <param name="value"></param>
        public void SetDefaultString(string value)
        {
            SetString(null, value);
        }

        /// <summary>
        /// Every subkey tree below this key is deleted, but the key's own values stay.
        /// </summary>
        public void ClearAll()
        {
            if (mKey != null)
            {
                var names = mKey.GetSubKeyNames();
                foreach (string n in names)
                    mKey.DeleteSubKeyTree(n);
            }
        }

        ~SimpleRegistry()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Nulling mKey makes a second call, such as the finalizer after Dispose, do nothing.
            if (mKey != null)
            {
                mKey.Close();
                mKey.Dispose();
                mKey = null;
            }
        }
    }
}
