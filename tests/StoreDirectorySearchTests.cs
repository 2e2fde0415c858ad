/*
 * Runs getStoreDirectory against a staged registry, environment and current folder. The
 * constructor points Mono's registry store and LOCALAPPDATA into Root and moves the current folder
 * there. Each test then plants uninstall entries, config.ini files or the profile folder and
 * asserts the result. xUnit builds a new instance per test, so Dispose undoes the staging between
 * tests.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace CheckmeLongtimeDataViewer
{
    /// <summary>
    /// Changes the environment, the current folder and Mono's registry store, all inside Root, and
    /// removes Root again. tests.runsettings sets HOME to Root/home, as Mono reads HOME only at start.
    /// </summary>
    public class StoreDirectorySearchTests : IDisposable
    {
        const string Root = "/tmp/CheckmeLongtimeDataViewer.Tests";
        const string Uninstall = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        const string Wow6432Uninstall = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        /// <summary>
        /// This is the expected fallback when neither the uninstall entries nor the install folders
        /// yield a result.
        /// </summary>
        static readonly string ProfileDefault = Path.Combine(Root, "home", "CheckmeADVBrowser");
        readonly string previousFolder = Environment.CurrentDirectory;
        readonly string previousLocalAppData = Environment.GetEnvironmentVariable("LOCALAPPDATA");

        public StoreDirectorySearchTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(Root, "local"));
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Root, "cwd")).FullName;
        }

        public void Dispose()
        {
            // The current folder lies inside Root, so it is restored before Root is deleted.
            Environment.CurrentDirectory = previousFolder;
            Environment.SetEnvironmentVariable("LOCALAPPDATA", previousLocalAppData);
            // Passing false keeps this from throwing when a test wrote no registry keys.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            Directory.Delete(Root, true);
        }

        static void WriteConfig(string folder, string dataDir)
        {
            Directory.CreateDirectory(folder);
            // The dataDir value is written verbatim, so an empty value leaves a bare "dataDir=".
            File.WriteAllText(Path.Combine(folder, "config.ini"), "[General]\r\ndataDir=" + dataDir + "\r\n");
        }

        static void AddUninstallEntry(string uninstallKey, string dataDir)
        {
            // On Unix the backslashes stay in the name, which gives each uninstall key its own
            // folder under Root.
            string installFolder = Path.Combine(Root, uninstallKey);
            WriteConfig(installFolder, dataDir);
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(uninstallKey + "\\{Checkme}"))
            {
                entry.SetValue("DisplayName", "チェックミー ADV ブラウザー 1.0");
                entry.SetValue("InstallLocation", installFolder);
            }
        }

        [Fact]
        public void FindsTheDataFolderOfTheUninstallEntry()
        {
            string dataFolder = Directory.CreateDirectory(Path.Combine(Root, "data")).FullName;
            AddUninstallEntry(Uninstall, dataFolder);

            Assert.Equal(dataFolder, CheckmeBrowserStoreDirectorySearch.getStoreDirectory());
        }

        [Fact]
        public void EntriesWhoseDataFolderIsGoneFallThroughToTheProfileDefault()
        {
            // Neither data folder exists, so both entries are skipped.
            AddUninstallEntry(Uninstall, Path.Combine(Root, "gone"));
            AddUninstallEntry(Wow6432Uninstall, Path.Combine(Root, "gone"));
            Directory.CreateDirectory(ProfileDefault);

            Assert.Equal(ProfileDefault, CheckmeBrowserStoreDirectorySearch.getStoreDirectory());
        }

        [Fact]
        public void TheWow6432NodeEntryIsUrlDecodedBeforeTheCheck()
        {
            string dataFolder = Directory.CreateDirectory(Path.Combine(Root, "my data dir")).FullName;
            // The config holds the encoded form; decoding turns both "+" and "%20" into spaces,
            // giving the existing "my data dir".
            AddUninstallEntry(Wow6432Uninstall, Path.Combine(Root, "my+data%20dir"));

            Assert.Equal(dataFolder, CheckmeBrowserStoreDirectorySearch.getStoreDirectory());
        }

        [Theory]
        [InlineData("local\\Checkme ADV Browser")]
        [InlineData("cwd/C:\\Program Files\\Checkme ADV Browser")]
        [InlineData("cwd/C:\\Program Files (x86)\\Checkme ADV Browser")]
        public void AConfigInAnInstallFolderEndsTheSearch(string installFolder)
        {
            Directory.CreateDirectory(ProfileDefault);
            WriteConfig(Path.Combine(Root, installFolder), "/data");
            // The config wins over the existing profile default, and "/data" comes back exactly as
            // written.
            Assert.Equal("/data", CheckmeBrowserStoreDirectorySearch.getStoreDirectory());

            // An empty dataDir yields null instead of falling through to the profile default.
            WriteConfig(Path.Combine(Root, installFolder), "");
            Assert.Null(CheckmeBrowserStoreDirectorySearch.getStoreDirectory());
        }
    }
}
