// Stand-in for the outside Net.Pkcs11Admin library, which no registry serves: one shared instance
// whose LoadLibrary loads a PKCS#11 library through Pkcs11Interop and keeps it. No logger.
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Admin
{
    public class Pkcs11Admin
    {
        public static Pkcs11Admin Instance { get; } = new Pkcs11Admin();

        public IPkcs11Library Library { get; private set; }

        public void LoadLibrary(string libraryPath, string loggerLibraryPath, string logFilePath, bool logEnabled, bool coreDump)
        {
            Library?.Dispose();
            Library = null;
            var factories = new Pkcs11InteropFactories();
            Library = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, libraryPath, AppType.MultiThreaded);
        }
    }
}
