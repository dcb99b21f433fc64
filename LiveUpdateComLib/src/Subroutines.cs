using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Diagnostics;

namespace LiveUpdateComLib
{
    static class Subroutines
    {
        /// <summary>
        /// Get string from HKEY_CURRENT_USER
        /// </summary>
        /// <param name="path"></param>
        /// <param name="valuename"></param>
        /// <returns></returns>
        public static string GetCurrentUserString(string path, string valuename)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
            {
                // A missing key or value both read as "".
                if (key == null) return "";
                return key.GetValue(valuename, "").ToString();
            }
        }


        /// <summary>
        /// Delete HKEY_CURRENT_USER key
        /// </summary>
        /// <param name="path"></param>
        /// <param name="valuename"></param>
        public static void DeleteCurrentUserString(string path, string valuename)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path, true))
            {
                // Throws NullReferenceException when the key does not exist. The caller in
                // p_ExportLicenses swallows it.
                key.DeleteValue(valuename, false);
            }
        }

        /// <summary>
        /// Tell OS is 64 bit or not. 
        /// </summary>
        /// <returns></returns>
        public static bool Has64BitLocalMachine
        {
            get
            {
                try
                {
                    // Infers a 64-bit OS from the vendor key under Wow6432Node, so it is false on
                    // a 64-bit machine without that key.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Pelbenor Micro"))
                    {
                        if (key != null)
                            return true;
                    }
                }
                catch { }
                return false;
            }
        }

        /// <summary>
        /// Get names and values from the local machine, HKEY_LOCAL_MACHINE. Settings are not saved in hive.
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetLocalMachineKeyValues(string path)
        {
            // Never returns null. A missing key or a read error gives an empty map.
            Dictionary<string, string> retval = new Dictionary<string,string>();
            RegistryKey key;

            try
            {
                 key = Registry.LocalMachine.OpenSubKey(path);
                if (key != null)
                {
                    string[] ValueNames = key.GetValueNames();
                    for (int i = 0; i < ValueNames.Length; i++)
                    {
                        string valuename = ValueNames[i];
                        // Non-string values are included through ToString. Empty values are
                        // skipped, so modules with blank versions count as absent.
                        string val = key.GetValue(valuename).ToString();
                        if (val != "" && val != null)
                        {
                            retval.Add(valuename, val);
                        }
                    }
                    key.Close();
                }
                return retval;

            }
            catch
            {
                return retval;  // not found
            }    
        }

        /// <summary>
        /// Get a local computer setting from registry
        /// </summary>
        /// <param name="path"></param>
        /// <param name="valuename"></param>
        public static string GetLocalSetting(string path, string valuename)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (key != null)
                    {
                        if (key.GetValue(valuename) != null)
                        {
                            return key.GetValue(valuename).ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetLocalSetting:" + e.Message);
            }
            return "";
        }

        /// <summary>
        /// Write a string value to HKCU\
        /// </summary>
        /// <param name="path"></param>
        /// <param name="valuename"></param>
        public static bool SetCurrentUserString(string path, string valuename, string value)
        {
            try
            {
                // Creates the key path if it is missing.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(path);
                if (key == null)
                {
                    return false;
                }
                key.SetValue(valuename, value);
                key.Close();
                // Closing the root handle here does not stop later calls from using
                // Registry.CurrentUser.
                Registry.CurrentUser.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Extract data from XML-node from a specific filter. Returns "" if not found.
        /// </summary>
        /// <returns></returns>
        public static string ExtractXmlValue(System.Xml.XmlNode nd, string Filter)
        {
            // Filter is an XPath expression. Only the first match's text is returned.
            System.Xml.XmlNodeList nodeList = nd.SelectNodes(Filter);
            if (nodeList != null)
            {
                if (nodeList.Count > 0)
                {
                    return nodeList.Item(0).InnerText;
                }
            }
            return "";
        }

        /// <summary>
        /// Safe conversion from variant to int. Returns 0 if value is invalid.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int sfint(Object value)
        {
            // Safe convert variant to int. return 0 if error
            try
            {
                // Convert.ToInt32 on null returns 0, and so does the catch for values that are not
                // numbers, too large, or not convertible at all.
                return Convert.ToInt32(value);
            }
            catch (OverflowException) { return 0; }
            catch (FormatException) { return 0; }
            catch (InvalidCastException) { return 0; }
        }

    }
}
