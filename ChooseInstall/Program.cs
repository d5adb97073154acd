/*
 * Acts as a console launcher that looks in the local machine registry for an installed Outlook,
 * chooses a 64-bit or 32-bit setup.exe from subfolders of the working directory and starts it. Run
 * with an argument containing "-r", it instead deletes the per-user OutlookSync settings folder
 * and the OutlookCalendarSync startup shortcut. checkIsOutlookInstalled must run before the
 * version is printed, because it records the matched version in the shared installVersion field.
 * getOfficeVersions supplies the candidate version keys to both registry checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;

namespace ChooseInstall
{
    class Program
    {
        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE whose numeric subkeys name Office versions; every
        /// lookup appends a version and an Outlook subpath to it.
        /// </summary>
        static string OfficeRoot = @"SOFTWARE\Microsoft\Office";
        /// <summary>
        /// Empty until checkIsOutlookInstalled finds a version with an Outlook install path;
        /// runInstaller reads it only to print the product name.
        /// </summary>
        static string installVersion = "";
        /// <summary>
        /// Maps a registry version key to a display name, for example "16.0" to "Office 2016"; a
        /// key not listed here prints as an empty name.
        /// </summary>
        static Dictionary<string, string> officeNames = new Dictionary<string, string>
                {
                    {"7.0","Office 97"},
                    {"8.0","Office 98"},
                    {"9.0","Office 2000"},
                    {"10.0","Office XP"},
                    {"11.0","Office 2003"},
                    {"12.0","Office 2007"},
                    {"14.0","Office 2010"},
                    {"15.0","Office 2013"},
                    {"16.0","Office 2016"}
                };
        static void Main(string[] args)
        {
            // With no arguments the installer runs; with arguments present only the clean-up
            // switch is acted on, and any other arguments do nothing.
            if (args.Length == 0)
            {
                runInstaller();
                return;
            }
            try
            {
                // Matches any argument that contains "-r" anywhere, so "--remove" also triggers
                // clean-up.
                if (args.Count(x => x.Contains("-r")) != 0)
                {
                    cleanConf();
                }
            }
            catch (Exception e)
            {
                // A failed delete, such as a file locked by a running process, is reported and the
                // window waits for Enter.
                Console.WriteLine("Cannot remove conf files ({0})", e.Message);
                Console.ReadLine();
            }
            
        }
        private static void runInstaller()
        {
            var currentDir = Directory.GetCurrentDirectory();
            var x64Installer = currentDir + @"\x64\setup.exe";
            var x86Installer = currentDir + @"\x86\setup.exe";

            // Must come before the version is printed, since this call sets installVersion.
            if (!checkIsOutlookInstalled())
            {
                Console.Write("Please install outlook first\n");
                Console.Write("Press any button to close...\n");
                Console.ReadLine();
                return;
            }
           
            if (IsOutlook64Bit())
            {
                if (!File.Exists(x64Installer))
                {
                    Console.Write("Cannot get x64 installer!\n");
                    Console.Write("Press any button to close...\n");
                    Console.ReadLine();
                    return;
                }
                // FirstOrDefault on an unmatched key yields a default pair whose Value is null,
                // which the format prints as nothing.
                Console.Write("Get 64 bit outlook in {0}", officeNames.Where(x => x.Key == installVersion).FirstOrDefault().Value);
                try
                {
                    Process.Start(x64Installer);
                }
                catch (Exception e)
                {
                    Console.Write("\nCannot start installer ({0})\n", e.Message);
                    Console.Write("Press any button to close...\n");
                    Console.ReadLine();
                }
            }
            else
            {
                if (!File.Exists(x86Installer))
                {
                    Console.Write("Cannot get x86 installer!\n");
                    Console.Write("Press any button to close...\n");
                    Console.ReadLine();
                    return;
                }
                Console.Write("Get 32 bit outlook in {0}", officeNames.Where(x => x.Key == installVersion).FirstOrDefault().Value);
                try
                {
                    Process.Start(x86Installer);
                }
                catch (Exception e)
                {
                    Console.Write("\nCannot start installer ({0})\n", e.Message);
                    Console.Write("Press any button to close...\n");
                    Console.ReadLine();
                }
            }
        }
        /// <summary>
        /// Deletes the settings folder with all its contents (recursive delete), then the startup
        /// shortcut; each is skipped if absent.
        /// </summary>
        private static void cleanConf()
        {
            var confDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\OutlookSync";
            if (Directory.Exists(confDir))
            {
                Directory.Delete(confDir, true);
            }

            var startupFile = Environment.GetFolderPath(Environment.SpecialFolder.Startup) + @"\OutlookCalendarSync.lnk";
            if (File.Exists(startupFile))
            {
                File.Delete(startupFile);
            }
        }
        /// <summary>
        /// Returns true for the first version whose Outlook InstallRoot key has a value named
        /// "Path", checking the 32-bit registry view first and the 64-bit view only on a 64-bit OS.
        /// </summary>
        private static bool checkIsOutlookInstalled()
        {
            // A null list from getOfficeVersions becomes an empty one so the loop simply does not
            // run.
            foreach (var version in getOfficeVersions(ARCH.x86) ?? new List<string>())
            {
                var registryPath = OfficeRoot + @"\"+version+@"\Outlook\InstallRoot";
                try
                {
                    RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    // For a version without Outlook, OpenSubKey returns null and the member access
                    // throws; the empty catch then moves on to the next version.
                    using (var subKey = localKey.OpenSubKey(registryPath))
                    {
                        for (int i = 0; i < subKey.ValueCount; i++)
                        {
                            if ("Path" == subKey.GetValueNames()[i])
                            {
                                installVersion = version;
                                return true;               
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            if (!Environment.Is64BitOperatingSystem)
            {
                return false;
            }

            foreach (var version in getOfficeVersions(ARCH.x64) ?? new List<string>())
            {
                var registryPath = OfficeRoot + @"\" + version + @"\Outlook\InstallRoot";
                try
                {
                    RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    using (var subKey = localKey.OpenSubKey(registryPath))
                    {
                        for (int i = 0; i < subKey.ValueCount; i++)
                        {
                            if ("Path" == subKey.GetValueNames()[i])
                            {
                                installVersion = version;
                                return true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return false;
        }
        /// <summary>
        /// Returns true if any Office version in the 64-bit registry view has an Outlook "Bitness"
        /// value equal to "x64"; on a 32-bit OS no 64-bit Office can exist, so it returns false at
        /// once.
        /// </summary>
        private static bool IsOutlook64Bit()
        {
            if (!Environment.Is64BitOperatingSystem)
            {
                return false;
            }

            var officeVersions = getOfficeVersions(ARCH.x64) ?? new List<string>();

            bool result = false;
            foreach (var version in officeVersions)
            {
                string registryPath = OfficeRoot + @"\" + version + @"\Outlook";
                try
                {
                    RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    // Convert.ToString turns a missing Bitness value (null) into an empty string,
                    // which fails the comparison; a missing Outlook key throws and is ignored.
                    string key = System.Convert.ToString(localKey.OpenSubKey(registryPath).GetValue("Bitness", null));
                    if (key == "x64")
                    {
                        result = true;
                    }
                }
                catch
                {
                }
            }
            return result;
        }
        /// <summary>
        /// Selects which registry view getOfficeVersions opens: x86 maps to the 32-bit view, x64 to
        /// the 64-bit view.
        /// </summary>
        enum ARCH
        {
            x86,
            x64
        }
        /// <summary>
        /// Returns the Office subkey names that look like versions, or null if anything fails, for
        /// example when the Office key is absent and versions is null.
        /// </summary>
        private static List<string> getOfficeVersions(ARCH arch = ARCH.x86)
        {
            var officeVersions = new List<string>();
            try
            {

                RegistryView view = RegistryView.Default;
                switch (arch)
                {
                    case ARCH.x64:
                        view = RegistryView.Registry64;
                        break;
                    case ARCH.x86:
                        view = RegistryView.Registry32;
                        break;
                }
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);

                using (RegistryKey versions = localKey.OpenSubKey(OfficeRoot))
                {
                    for (int i = 0; i < versions.SubKeyCount; i++)
                    {
                        // Accepts digits, a dot and exactly one digit: "16.0" and "14.0" match,
                        // while "Common" or "16.00" are skipped.
                        Regex regex = new Regex(@"^(\d+\.\d)$");
                        Match match = regex.Match(versions.GetSubKeyNames()[i]);
                        if (match.Success)
                        {
                            officeVersions.Add(match.Groups[1].ToString());
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
            return officeVersions;
        }
    }
    
}
