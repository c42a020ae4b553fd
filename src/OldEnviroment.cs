/*
 * Static read-only probes of the Windows environment: the Program Files path, the registered owner
 * and organization from the local-machine registry, the user name, whether the machine looks
 * 64-bit and whether it runs Windows XP. Each property is recomputed on every access, and nothing
 * is cached.
 */
using System;
using static System.Environment;
using System.Reflection;
using Microsoft.Win32;

namespace PeldeRen
{
    public class OldEnviroment
    {
        public static string programFiles {
            get {
                return GetEnvironmentVariable("PROGRAMFILES");
            }
        }
        public static string registeredOwner {
            get {
                // The key is opened read-only and disposed after the read. GetValue returns null
                // for a missing value, and the cast passes that null through.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion"))
                    return (string)key.GetValue("RegisteredOwner");
            }
        }
        public static string registeredCompany {
            get {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion"))
                    return (string)key.GetValue("RegisteredOrganization");
            }
        }
        public static string userName {
            get {
                return Environment.UserName;
            }
        }

        /// <summary>
        /// This is the negation of is64Bit, so it depends on the same heuristic.
        /// </summary>
        public static bool is32Bit {
            get {
                return !is64Bit;
            }
        }

        public static bool is64Bit {
            get {
                bool result = false;

                // The ProgramFiles(x86) variable is set on 64-bit Windows even for 32-bit
                // processes, so this check catches the OS case first.
                if (!string.IsNullOrEmpty(GetEnvironmentVariable("ProgramFiles(x86)"))) {
                    result = true;
                }
                if (!result) {
                    // As a fallback, if any loaded assembly lives under a path containing
                    // "framework64", the 64-bit runtime is loaded, which implies a 64-bit OS.
                    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    foreach (Assembly assembly in assemblies) {
                        if (assembly.Location.ToLower().Contains("framework64")) {
                            result = true;
                            break;
                        }
                    }
                }

                return result;
            }
        }

        public static bool isWindowsXP{
            get {
                OperatingSystem version = Environment.OSVersion;
                // Windows XP is NT version 5.1; 5.2 or 6.x return false.
                if (version.Platform == PlatformID.Win32NT && version.Version.Major == 5 && version.Version.Minor == 1) {
                    return true;
                }

                return false;
            }
        }
    }
}
