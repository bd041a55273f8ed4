/*
 * Each test builds a fresh folder holding PKCS#11 driver files under Windows-style names and makes
 * it the working directory. It then checks which key GetConnectedTokens reports, or which driver
 * LoadmTokenLibrary loads. On Linux the backslashes are not path separators, so each full Windows
 * path is a single file name in that folder. The "Environment" collection serialises these tests,
 * because they change the environment and the current directory for the whole process.
 */
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace GarmeBex.Tests
{
    // Runs with LD_LIBRARY_PATH=. (README), so the drivers are found in the working directory.
    [Collection("Environment")]
    public class LoadLibraryTests
    {
        /// <summary>
        /// Used as a file name inside the work folder, not as a real system path.
        /// </summary>
        private const string Eps = @"C:\Windows\System32\eps2003csp11v2.dll";
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens. The unique folder keeps files from
        /// other runs out of these tests.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "GarmeBex-" + Guid.NewGuid().ToString("N"));

        // Places the SoftHSM2 token (stubs/softhsm-token.sh) under the given driver names in a
        // folder of its own and works from there.
        private static string WorkIn(string folder, params string[] drivers)
        {
            // Set before the script runs, so the script and the drivers it places use the same
            // token configuration.
            Environment.SetEnvironmentVariable("SOFTHSM2_CONF", Path.Combine(Root, "softhsm2.conf"));
            string dir = Path.Combine(Root, folder);
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/softhsm-token.sh");
            // Each argument is quoted so that paths with backslashes or spaces reach bash as one
            // argument each.
            string arguments = string.Join(" ", new[] { script, dir }.Concat(drivers).Select(a => "\"" + a + "\""));
            using (var process = Process.Start(new ProcessStartInfo("bash", arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                // A non-zero exit fails the test before any driver is looked up.
                Assert.Equal(0, process.ExitCode);
            }
            // Changes the current directory for the whole process, which is where the drivers are
            // found.
            Environment.CurrentDirectory = dir;
            return dir;
        }

        [Fact]
        public void ConnectedTokenIsTheKeyOfTheDriverWithAToken()
        {
            WorkIn("eps", Eps);
            Assert.Equal("HYP_eps", new LoadLibrary().GetConnectedTokens());
        }

        [Fact]
        public void LoadmTokenLibraryLoadsTheTokensDriver()
        {
            // Places the token under both the full path and the bare file name. The loaded library
            // must then list the token with label "GarmeBex".
            WorkIn("load", Eps, "eps2003csp11v2.dll");
            new LoadLibrary().LoadmTokenLibrary();
            var slots = Pkcs11Admin.Instance.Library.GetSlotList(SlotsType.WithTokenPresent);
            Assert.Contains(slots, slot => slot.GetTokenInfo().Label == "GarmeBex");
        }

        [Fact]
        public void FirstKeyInOrderWins()
        {
            // Both drivers hold a token, and the reported key belongs to the cryptoida driver
            // rather than the eps one.
            WorkIn("two", @"C:\Windows\System32\cryptoida_pkcs11_f3.dll", Eps);
            Assert.Equal("mtoken1", new LoadLibrary().GetConnectedTokens());
        }

        [Fact]
        public void DriverWithoutTokenIsSkipped()
        {
            string dir = WorkIn("empty");
            // A driver with no token under the f2 name must give an empty result.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libnotoken.so"), Path.Combine(dir, @"C:\Windows\System32\cryptoida_pkcs11_f2.dll"));
            Assert.Equal("", new LoadLibrary().GetConnectedTokens());
            // The same folder keeps the token-less copy, so getting the eps key shows that the
            // copy is passed over.
            WorkIn("empty", Eps);
            Assert.Equal("HYP_eps", new LoadLibrary().GetConnectedTokens());
        }

        [Fact]
        public void SystemCopyIsChosenOverTheLocalCopy()
        {
            WorkIn("copies");
            File.WriteAllText("system.dll", "");
            File.WriteAllText("local.dll", "");
            // The method is private, so it is reached by reflection. It returns the first path if
            // that file exists, otherwise the second.
            var best = typeof(LoadLibrary).GetMethod("GetBestDllPath", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal("system.dll", best.Invoke(new LoadLibrary(), new object[] { "system.dll", "local.dll" }));
            Assert.Equal("local.dll", best.Invoke(new LoadLibrary(), new object[] { "none.dll", "local.dll" }));
        }
    }
}
