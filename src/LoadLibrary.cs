/*
 * Finds which known PKCS#11 driver sees a token and loads that driver for the program.
 * GetConnectedTokens tries each driver path in System32 and returns the key of the first one whose
 * slot list shows a token. LoadmTokenLibrary maps that key to a file name and picks the system
 * copy or the application-folder copy through GetBestDllPath. It then passes that DLL, a logger
 * DLL and a log path to Pkcs11Admin.Instance.LoadLibrary. Any exception while loading is shown in
 * a message box rather than rethrown.
 */
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Forms;

namespace GarmeBex
{
    public class LoadLibrary
    {
        public void LoadmTokenLibrary()
        {
            try
            {
                string connectedToken = GetConnectedTokens();
                if (string.IsNullOrEmpty(connectedToken))
                {
                    // With no token present nothing is loaded and no message is shown.
                    return;
                }

                // ProgramFiles is used on a 64-bit OS and ProgramFilesX86 otherwise. The logger's
                // x64 or x86 file name follows the same check.
                string programFilesX64Path = Environment.Is64BitOperatingSystem
               ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
               : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

                string loggerDllPath = Path.Combine(programFilesX64Path, Environment.Is64BitOperatingSystem
              ? @"QuaneRen\PelbetecSignStore\Lib\pkcs11-logger\pkcs11-logger-x64.dll"
              : @"QuaneRen\PelbetecSignStore\Lib\pkcs11-logger\pkcs11-logger-x86.dll");


                // Keys must match those returned by GetConnectedTokens. A key missing here makes
                // the method return silently at the next check.
                Dictionary<string, string> tokenFileNames = new Dictionary<string, string>()
                              {
                                             { "mtoken", "cryptoida_pkcs11_f2.dll" }
                                            ,{ "mtoken1", "cryptoida_pkcs11_f3.dll" }
                                            ,{ "mtoken2", "cryptoida_pkcs11.dll" }
                                            ,{ "HYP_eps", "eps2003csp11v2.dll" }
                                            ,{ "HYP_eps1", "HYP2003csp11IND.dll" }
                                            ,{ "HYP_eps2", "HYP2003csp11IND_s.dll" }
                                            ,{ "Proxkey_eps", "SignatureP11.dll" }
                                            ,{ "Precision", "InnaITPKCS11Driver.dll" }
                              };
                if (!tokenFileNames.ContainsKey(connectedToken))
                    return;

                string tokenfilename = tokenFileNames[connectedToken];

                // Resolve the system and local DLL paths
                string systemDllPath = Path.Combine(Environment.SystemDirectory, tokenfilename);
                // Both candidates share the file name found through the token key and differ only
                // in folder.
                string localDllPath = Path.Combine(programFilesX64Path, @"QuaneRen\PelbetecSignStore\Lib\windows\x64\" + tokenfilename);

                // Get the best DLL path based on file existence
                string bestDllPath = GetBestDllPath(systemDllPath, localDllPath);


                // An empty result means neither copy exists, so nothing is loaded and no message
                // is shown.
                if (string.IsNullOrEmpty(bestDllPath)) { return; }
                bool logEnabled = false;
                bool coreDump = true;
                string logPath = Path.Combine(
                                       Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                       @"QuaneRen\PelbetecSignStore\Log\GarmeBex.log"); 

                // The logging flag is passed as false while the core-dump flag is true, together
                // with the logger DLL and log file path.
                Pkcs11Admin.Instance.LoadLibrary(
                                bestDllPath,        // Your PKCS#11 DLL
                                loggerDllPath,   // Logger DLL
                                logPath,     // Log file
                                logEnabled,        // Enable log
                                coreDump
                            );
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Returns empty when neither file exists, otherwise the one that does exist. When both
        /// exist the system copy wins, so with both present systemDllPath is returned.
        /// </summary>
        private string GetBestDllPath(string systemDllPath, string localDllPath)
        {
            bool systemExists = File.Exists(systemDllPath);
            bool localExists = File.Exists(localDllPath);

            if (!systemExists && !localExists)
            {
                return string.Empty;
            }
            if (systemExists && !localExists)
            {
                return systemDllPath;
            }
            if (!systemExists && localExists)
            {
                return localDllPath;
            }

            return systemDllPath;
        }

        /// <summary>
        /// A 32-bit process on 64-bit Windows has System32 redirected to SysWOW64, so a driver
        /// placed only in the real System32 looks absent. Sysnative reaches the real folder, and
        /// SysWOW64 is tried after it. If nothing is found, the original path comes back and the
        /// caller's File.Exists check skips that driver.
        /// </summary>
        private static string ResolveActualDllPath(string originalPath)
        {
            if (File.Exists(originalPath))
                return originalPath;

            // Applies only to 32-bit processes with paths under System32. Other missing paths are
            // returned unchanged.
            if (!Environment.Is64BitProcess && originalPath.StartsWith(@"C:\Windows\System32\", StringComparison.OrdinalIgnoreCase))
            {
                string fileName = Path.GetFileName(originalPath);
                string sysnative = Path.Combine(@"C:\Windows\Sysnative", fileName);
                if (File.Exists(sysnative))
                    return sysnative;

                string syswow64 = Path.Combine(@"C:\Windows\SysWOW64", fileName);
                if (File.Exists(syswow64))
                    return syswow64;
            }

            return originalPath;
        }

        public string GetConnectedTokens()
        {
            // Your DLL paths
            Dictionary<string, string> dllPaths = new Dictionary<string, string>();
            dllPaths.Add("mtoken", @"C:\Windows\System32\cryptoida_pkcs11_f2.dll");
            dllPaths.Add("mtoken1", @"C:\Windows\System32\cryptoida_pkcs11_f3.dll");
            dllPaths.Add("mtoken2", @"C:\Windows\System32\cryptoida_pkcs11.dll");
            dllPaths.Add("HYP_eps", @"C:\Windows\System32\eps2003csp11v2.dll");
            dllPaths.Add("HYP_eps1", @"C:\Windows\System32\HYP2003csp11IND.dll");
            dllPaths.Add("HYP_eps2", @"C:\Windows\System32\HYP2003csp11IND_s.dll");
            dllPaths.Add("Proxkey_eps", @"C:\Windows\System32\SignatureP11.dll");
            dllPaths.Add("Precision", @"C:\Windows\System32\InnaITPKCS11Driver.dll");

            // Returns at the first driver that reports a token, so only one key is returned even
            // when several drivers could see tokens.
            foreach (var pair in dllPaths)
            {
                // A failure to load a driver or list its slots is swallowed, and the loop tries
                // the next driver.
                try
                {
                    string path = ResolveActualDllPath(pair.Value);
                    if (!File.Exists(path))
                        continue;
                    var factories = new Pkcs11InteropFactories();
                    // Each driver gets a fresh factory and library instance, disposed on every path.
                    using (var pkcs11Lib = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, path, AppType.MultiThreaded))
                    {
                        // WithTokenPresent leaves out readers with no token inserted, so an
                        // installed driver with an empty reader gives no slots and is passed over.
                        List<ISlot> slots = pkcs11Lib.GetSlotList(SlotsType.WithTokenPresent);

                        if (slots != null && slots.Count > 0)
                        {
                            return pair.Key;// it is connected
                        }
                    }
                }
                catch { }

            }

            // The empty string means no driver saw a token. LoadmTokenLibrary checks for it first.
            return string.Empty;
        }
    }
}
