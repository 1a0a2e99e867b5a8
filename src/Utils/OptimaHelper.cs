/*
 * Reports whether a class key under HKEY_CLASSES_ROOT exists and has a default value, and closes
 * the key on every path.
 */
using System;
using Microsoft.Win32;

namespace Utils
{
    public static class OptimaHelper
    {
        public static bool IsOptimaInstalled()
        {
            RegistryKey key = null;

            try
            {
                key = Registry.ClassesRoot.OpenSubKey("Optima3.5.Document");

                if (key == null)
                {
                    return false;
                }

                // A null name reads the key's default value, so a key without one still returns
                // false.
                object o = key.GetValue(null);
                return o != null;
            }
            catch (Exception)
            {
                // Any registry error, such as denied access, gives false instead of throwing.
                return false;
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }
    }
}
