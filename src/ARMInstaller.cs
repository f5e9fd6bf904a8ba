/*
 * Sets up two COM classes to run out of process on machines where the ProgramFiles(Arm)
 * environment variable exists, and Uninstall undoes this. Each GUID is handled in two steps: its
 * 32-bit CLSID entry gets an AppID value with the same GUID, and that AppID key gets an empty
 * DllSurrogate value. Each registry step catches and logs its own exceptions, so a failure on one
 * GUID or step does not stop the steps after it.
 */
using System;
using Microsoft.Win32;
using TWLogging;

namespace TSScanUser
{
    internal class ARMInstaller
    {
        /// <summary>
        /// The WOW6432Node segment selects the 32-bit view of class registrations. The trailing
        /// backslash lets callers append the GUID directly.
        /// </summary>
        private static string ClsidRegPath = @"Software\Classes\WOW6432Node\CLSID\";
        /// <summary>
        /// There is no trailing backslash here, so callers insert one before the GUID.
        /// </summary>
        private static string AppidRootRegPath = @"Software\Classes\AppID";

        /// <summary>
        /// Writes to the AppID key if it exists, or creates it and writes there. An empty
        /// DllSurrogate value tells COM to load the class into the default system surrogate
        /// process. Running it again overwrites the value with the same empty string.
        /// </summary>
        private static void AddDllSurrogate(string guid)
        {
            try 
            {
                using (RegistryKey dllsurrogateKey = Registry.LocalMachine.OpenSubKey(AppidRootRegPath + @"\" + guid, true))
                {
                    if (dllsurrogateKey != null)
                    {
                        dllsurrogateKey.SetValue("DllSurrogate", "");
                    }
                    else
                    {
                        using (RegistryKey newdllsurrogateKey = Registry.LocalMachine.CreateSubKey(AppidRootRegPath + @"\" + guid))
                        {
                            newdllsurrogateKey.SetValue("DllSurrogate", "");
                        }
                    }
                }
            }
            catch (Exception ex) 
            {
                TWLog.Instance.Debug("TSPrintUser install on ARM. Error message: " + ex.Message, LogLevel.INFO, true);
            }
        }

        /// <summary>
        /// Removes the whole AppID subkey, not just the DllSurrogate value. DeleteSubKey throws if
        /// the key is missing or has subkeys, and that exception is only logged.
        /// </summary>
        private static void RemoveDllSurrogate(string guid)
        {
            try 
            {
                using (RegistryKey appidRootKey = Registry.LocalMachine.OpenSubKey(AppidRootRegPath, true))
                {
                    if (appidRootKey != null)
                    {
                        appidRootKey.DeleteSubKey(guid);
                    }
                }
            }
            catch (Exception ex)
            {
                TWLog.Instance.Debug("TSPrintUser install on ARM. Error message: " + ex.Message, LogLevel.INFO, true);
            }
        } 

        /// <summary>
        /// Links the CLSID to the AppID key of the same GUID. COM reads the DllSurrogate setting
        /// from that AppID key.
        /// </summary>
        private static void AddAppID(string guid) 
        {
            try 
            {
                using (RegistryKey clsidKey = Registry.LocalMachine.OpenSubKey(ClsidRegPath + guid, true))
                {
                    clsidKey.SetValue("AppID", guid); 
                }
            }
            catch (Exception ex)
            {
                TWLog.Instance.Debug("TSPrintUser install on ARM. Error message: " + ex.Message, LogLevel.INFO, true);
            }
        }

        private static void RemoveAppID(string guid)
        {
            try
            {
                using (RegistryKey clsidKey = Registry.LocalMachine.OpenSubKey(ClsidRegPath + guid, true))
                {
                    clsidKey.DeleteValue("AppID"); 
                }
            }
            catch (Exception ex)
            {
                TWLog.Instance.Debug("TSPrintUser install on ARM. Error message: " + ex.Message, LogLevel.INFO, true);
            }
        }

        /// <summary>
        /// The check depends only on whether the variable is present, so an empty value still
        /// counts as ARM. Any exception also returns false.
        /// </summary>
        private static bool IsARMProcessor() 
        {
            try
            {
                string armValue = Environment.GetEnvironmentVariable("ProgramFiles(Arm)"); 
                if (armValue == null)
                {
                    TWLog.Instance.Debug("TSPrintUser install ARM not found.", LogLevel.INFO, true);
                    return false;
                }
                else 
                {
                    TWLog.Instance.Debug("TSPrintUser install on ARM.", LogLevel.INFO, true);
                    return true;
                }
            }
            catch (Exception ex) 
            {
                TWLog.Instance.Debug("TSPrintUser install on ARM. Error message: " + ex.Message, LogLevel.INFO, true);
            }
            return false;
        }

        internal static void Install() 
        {
            if (IsARMProcessor())
            {
                AddAppID("{9A20FC97-C885-4F41-A505-AA33928483EF}");
                AddDllSurrogate("{9A20FC97-C885-4F41-A505-AA33928483EF}");
                AddAppID("{E70AE636-6FAA-49F8-B390-0436FD847B3F}"); 
                AddDllSurrogate("{E70AE636-6FAA-49F8-B390-0436FD847B3F}");
            }
        }

        internal static void Uninstall() 
        {
            if (IsARMProcessor())
            {
                // Mirrors Install. Each GUID's AppID link is removed before the AppID key it
                // points to.
                RemoveAppID("{9A20FC97-C885-4F41-A505-AA33928483EF}");
                RemoveDllSurrogate("{9A20FC97-C885-4F41-A505-AA33928483EF}");
                RemoveAppID("{E70AE636-6FAA-49F8-B390-0436FD847B3F}");
                RemoveDllSurrogate("{E70AE636-6FAA-49F8-B390-0436FD847B3F}"); 
            }
        }
    }
}
