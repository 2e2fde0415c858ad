/*
 * Finds the directory where the Checkme ADV Browser keeps its data by trying a fixed series of
 * sources and returning the first one found. It checks the 64-bit and 32-bit Uninstall registry
 * views, then config.ini files in the per-user and Program Files install folders, then a folder in
 * the user profile. Registry and install-folder lookups both read the dataDir key of the General
 * section through GetIniValue. ToShiftJis is a separate helper that passes text through Shift_JIS.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Web;
using System.IO;

namespace CheckmeLongtimeDataViewer
{
    class CheckmeBrowserStoreDirectorySearch
    {
        /// <summary>
        /// Win32 INI reader that fills lpReturnedstring with the value, or with lpDefault when the
        /// key is missing.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString (
        string lpApplicationName,
        string lpKeyName,
        string lpDefault,
        StringBuilder lpReturnedstring,
        int nSize,
        string lpFileName);

        /// <summary>
        /// Returns the first data directory it finds, or null. An earlier source always wins over a
        /// later one. A config.ini that exists but has an empty dataDir returns null at once and
        /// does not fall through to the next location.
        /// </summary>
        public static string getStoreDirectory()
        {
            string registorylocation = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            // The registry lookup returns the dataDir value from the installed program's
            // config.ini, not the install folder, so it is kept only if that directory exists.
            string reg = retriveFromRegistory(registorylocation);
            if (reg!=null)
            {
                if (Directory.Exists(reg))
                {
                    return reg;
                }
            }

            registorylocation = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            string reg2 = retriveFromRegistory(registorylocation);

            // Only the WOW6432Node result is URL-decoded before the existence check; for example,
            // "D:%5CData" becomes "D:\Data".
            reg2 = HttpUtility.UrlDecode(reg2);
            if (reg2 != null)
            {
                if (Directory.Exists (reg2))
                {
                    return reg2;
                }
            }

            string userfolder = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\Checkme ADV Browser";
            string iniPath;
            if (Directory.Exists(userfolder))
            {
                iniPath = Path.Combine (userfolder, "config.ini");
                if (File.Exists (iniPath))
                {
                    string iniValue = GetIniValue(iniPath, "General", "dataDir");
                    if (iniValue != string.Empty)
                    {
                        return iniValue;
                    } 
                    else
                    {
                        return null;
                    }
                }
            }

            // The machine-wide install folders use fixed paths on drive C, 64-bit first and then
            // x86. They follow the same empty-value rule as the per-user folder.
            string adminfolder = "C:\\Program Files\\Checkme ADV Browser";
            string iniPath2;
            if (Directory.Exists(adminfolder))
            {
                iniPath2 = Path.Combine (adminfolder, "config.ini");
                if (File.Exists (iniPath2))
                {
                    string iniValue = GetIniValue(iniPath2, "General", "dataDir");
                    if (iniValue != string.Empty)
                    {
                        return iniValue;
                    } 
                    else
                    {
                        return null;
                    }
                }
            }

            string adminfolder2 = "C:\\Program Files (x86)\\Checkme ADV Browser";
            string iniPath3;
            if (Directory.Exists(adminfolder2))
            {
                iniPath3 = Path.Combine (adminfolder2, "config.ini");
                if (File.Exists (iniPath3))
                {
                    string iniValue = GetIniValue(iniPath3, "General", "dataDir");
                    if (iniValue != string.Empty)
                    {
                        return iniValue;
                    } 
                    else
                    {
                        return null;
                    }
                }
            }

            // As a last resort, a CheckmeADVBrowser folder in the user profile is returned, but
            // only if it already exists.
            string portodata = Path.Combine (Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "CheckmeADVBrowser");
            if (Directory.Exists(portodata))
            {
                return portodata;
            }

            return null;
        }

        /// <summary>
        /// Scans the subkeys of the given Uninstall key for one whose DisplayName contains the
        /// Japanese product name, then reads dataDir from config.ini in its InstallLocation. The
        /// first match that has a config.ini ends the search and returns its value, or null if the
        /// value is empty.
        /// </summary>
        private static string retriveFromRegistory (string registorylocation)
        {
            using Microsoft.Win32.RegistryKey unistall = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registorylocation, false);

            if (unistall == null)
            {
                return null;
            }

            string[] subkeys = unistall.GetSubKeyNames();

            foreach (string name in subkeys)
            {
                using Microsoft.Win32.RegistryKey subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registorylocation + "\\" + name, false);

                if (subkey != null)
                {
                    object displayName = subkey.GetValue("DisplayName");

                    if (displayName != null && ((string)displayName).Contains("チェックミー ADV ブラウザー"))
                    {
                        object installLocation = subkey.GetValue ("InstallLocation");
                        if (installLocation != null)
                        {
                            string installlocation = (string)installLocation;
                            if (Directory.Exists (installlocation))
                            {
                                string iniPath = Path.Combine (installlocation, "config.ini");
                                if (File.Exists (iniPath))
                                {
                                    string iniValue = GetIniValue(iniPath, "General", "dataDir");
                                    if (iniValue != string.Empty)
                                    {
                                        return iniValue;
                                    } 
                                    else
                                    {
                                        return null;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string when the file, section or key is missing, because string.Empty
        /// is passed as the default.
        /// </summary>
        static string GetIniValue (string path, string section, string key)
        {
            // The capacity is passed as nSize, so longer values come back cut to 255 characters.
            StringBuilder sb = new StringBuilder (256);
            GetPrivateProfileString (section, key, string.Empty, sb, sb.Capacity, path);
            return sb.ToString();
        }

        /// <summary>
        /// Encodes the text to Shift_JIS and decodes it back, so characters that Shift_JIS cannot
        /// represent are replaced by the encoding's fallback character.
        /// </summary>
        public static string ToShiftJis(string unicodeStrings)
        {
            // Unicode
            Encoding unicode = Encoding.Unicode;

            // Unicodeでのバイト配列
            byte[] unicodeBytes =
                unicode.GetBytes(unicodeStrings);

            // JISで使われるEncoding
            Encoding sjis = Encoding.GetEncoding("shift_jis");

            // バイト列の変換
            byte[] sjisBytes =
                Encoding.Convert(unicode, sjis, unicodeBytes);

            // JIS(シフトJIS)での字数
            char[] sjisChars =
                new char[sjis.GetCharCount(
                    sjisBytes, 0, sjisBytes.Length)];

            // 文字列に変換
            sjis.GetChars(sjisBytes, 0, sjisBytes.Length,
                sjisChars, 0);

            // 得られた文字配列から文字列を生成
            return new string(sjisChars);
        }
    }


}
