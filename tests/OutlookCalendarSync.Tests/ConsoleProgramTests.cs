/*
 * Runs the CalendarTool and ChooseInstall console programs as child mono processes and checks
 * their standard output together with the conf file, settings folder and registry keys they read
 * or change. Each test instance gets its own temporary folder, deleted in Dispose. The child finds
 * that folder's cfg subfolder through XDG_CONFIG_HOME, from which Mono takes ApplicationData, and
 * its registry subfolder through MONO_REGISTRY_PATH, so the tests seed and inspect the same
 * settings the programs use. Parallel test runs are turned off for the whole assembly, so tests
 * that change process-wide state run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OutlookCalendarSync.Tests
{
    // CalendarTool and ChooseInstall started under Mono, with their own ApplicationData and registry
    public class ConsoleProgramTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp path keeps each test's settings, registry and working
        /// folder apart from every other test's.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _workDir;

        public ConsoleProgramTests()
        {
            _workDir = Path.Combine(_dir, "work");
            Directory.CreateDirectory(_workDir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        // ApplicationData + @"\OutlookSync", as the programs name it
        private string SettingsFolder { get { return Path.Combine(_dir, "cfg") + @"\OutlookSync"; } }

        /// <summary>
        /// Only standard output is captured and returned. The input is written and standard input
        /// closed first, so a program reading the console sees end of input instead of waiting.
        /// Output is read to its end before WaitForExit, so a full pipe can't stall the child.
        /// </summary>
        private string Run(string exe, string args, string input)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = _workDir
            };
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_dir, "cfg");
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_dir, "registry");
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void CalendarToolSavesTheTypedLevel()
        {
            string confFile = SettingsFolder + @"\conf";
            // A default Conf is written first and the program reports it as INFO; the answer 1
            // leaves ERROR saved in its place.
            new Conf().saveToFile(confFile);

            Assert.Contains("Current conf level: INFO", Run("CalendarTool.exe", "", "1\n"));

            Conf conf = new Conf();
            conf.loadFromFile(confFile);
            Assert.Equal(LogLevel.ERROR, conf.nLogLevel);
        }

        [Fact]
        public void CalendarToolLeavesTheConfOnAnEmptyAnswer()
        {
            string confFile = SettingsFolder + @"\conf";
            new Conf { nLogLevel = LogLevel.DEBUG }.saveToFile(confFile);
            // Comparing raw bytes shows the empty answer left the file's content exactly as
            // written, DEBUG level included.
            byte[] before = File.ReadAllBytes(confFile);

            Run("CalendarTool.exe", "", "\n");

            Assert.Equal(before, File.ReadAllBytes(confFile));
        }

        [Fact]
        public void ChooseInstallRemovesTheSettingsFolder()
        {
            Directory.CreateDirectory(SettingsFolder);
            // A file inside the folder means the removal has to take the folder's contents along.
            File.WriteAllText(Path.Combine(SettingsFolder, "conf"), "{}");

            Run("ChooseInstall.exe", "-r", "");

            Assert.False(Directory.Exists(SettingsFolder));
        }

        [Fact]
        public void ChooseInstallAsksForOutlookWhenNoneIsFound()
        {
            Assert.StartsWith("Please install outlook first", Run("ChooseInstall.exe", "", ""));
        }

        [Fact]
        public void ChooseInstallPicksTheInstallerOfOutlooksBitness()
        {
            // Set in this process too, so the Registry calls below write into the same store the
            // child programs read.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(_dir, "registry"));
            using (RegistryKey root = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\16.0\Outlook\InstallRoot"))
                root.SetValue("Path", @"C:\Program Files\Microsoft Office\root\Office16\");
            using (RegistryKey outlook = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\16.0\Outlook"))
                outlook.SetValue("Bitness", "x64");

            File.WriteAllText(_workDir + @"\x86\setup.exe", "");
            // Bitness x64 is set, and only the x86 installer exists so far, so the program stops
            // at the missing x64 one.
            Assert.StartsWith("Cannot get x64 installer!", Run("ChooseInstall.exe", "", ""));

            File.WriteAllText(_workDir + @"\x64\setup.exe", "");
            string output = Run("ChooseInstall.exe", "", "");
            Assert.StartsWith("Get 64 bit outlook in Office 2016", output);
            // an empty file is no program
            Assert.Contains("Cannot start installer", output);

            // a one-digit version
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Office\16.0");
            using (RegistryKey root = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\9.0\Outlook\InstallRoot"))
                root.SetValue("Path", @"C:\Program Files\Microsoft Office\Office\");
            // The 9.0 key gets no Bitness value, and the program then reports 32 bit; 9.0 is named
            // Office 2000, as 16.0 was named Office 2016.
            Assert.StartsWith("Get 32 bit outlook in Office 2000", Run("ChooseInstall.exe", "", ""));
        }
    }
}
