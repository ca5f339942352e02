using System;
using System.Collections;
using Microsoft.Win32;

namespace ePerformance.Library
{
    /// <summary>
    /// Registry access by full paths such as HKCU\SOFTWARE\Vendor\Key\Value; a path ending in a
    /// backslash names the key itself.
    /// </summary>
    public class RegControl
    {
        public enum RegOpenType
        {
            Read,
            Write
        }

        /// <summary>
        /// Splits a path into its hive, its sub key and its value name.
        /// </summary>
        private static RegistryKey split(string path, out string subKey, out string valueName)
        {
            int first = path.IndexOf('\\');
            int last = path.LastIndexOf('\\');
            subKey = last > first ? path.Substring(first + 1, last - first - 1) : string.Empty;
            valueName = path.Substring(last + 1);
            switch (path.Substring(0, first).ToUpperInvariant())
            {
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    return Registry.CurrentUser;
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    return Registry.LocalMachine;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns [RegistryKey, valueName] with the key opened for the given access, or null when
        /// the key cannot be opened. The caller closes the key.
        /// </summary>
        public static ArrayList OpenRegValue(string path, RegOpenType type)
        {
            string subKey, valueName;
            try
            {
                RegistryKey hive = split(path, out subKey, out valueName);
                RegistryKey key = hive == null ? null : hive.OpenSubKey(subKey, type == RegOpenType.Write);
                if (key == null)
                    return null;
                ArrayList list = new ArrayList();
                list.Add(key);
                list.Add(valueName);
                return list;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the value, creating its key when needed; false when it cannot be written.
        /// </summary>
        public static bool RegSetValue(string path, object value)
        {
            string subKey, valueName;
            try
            {
                RegistryKey hive = split(path, out subKey, out valueName);
                using (RegistryKey key = hive.CreateSubKey(subKey))
                {
                    key.SetValue(valueName, value);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The value's data, or null when the key or the value is missing.
        /// </summary>
        public static object RegGetValue(string path)
        {
            ArrayList list = OpenRegValue(path, RegOpenType.Read);
            if (list == null)
                return null;
            RegistryKey key = (RegistryKey)list[0];
            object value = key.GetValue((string)list[1]);
            key.Close();
            return value;
        }

        /// <summary>
        /// A number other than 0 is true; a missing or unreadable value gives defaultValue.
        /// </summary>
        public static bool GetBoolRegistryConfig(string path, bool defaultValue)
        {
            object value = RegGetValue(path);
            if (value == null)
                return defaultValue;
            try
            {
                return Convert.ToInt32(value) != 0;
            }
            catch
            {
                return defaultValue;
            }
        }

        public static bool GetBoolRegistryConfig(string path)
        {
            return GetBoolRegistryConfig(path, false);
        }
    }
}
