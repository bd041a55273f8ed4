/*
 * Runs each job of the library once, in order, while a wait dialog is shown: the FIPS probe, token
 * driver discovery and loading, three web API calls and a token compliance check. Each result is
 * printed to the console. Every asynchronous call is blocked on with .Result, so the steps never
 * overlap. The loader is shown first and closed last, so it stays up through all of them. A failed
 * web API call prints an empty string, and a failed compliance check prints "null".
 */
using GarmeBex.Handshake;
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using Newtonsoft.Json;
using System;
using System.Configuration;
using static GarmeBex.Handshake.ApiEntity;

namespace GarmeBex.Example
{
    /// <summary>
    /// Does what a calling program does: each job of the library in turn, printing its result. The
    /// values sent to the web API are the app settings in App.config.
    /// </summary>
    internal static class Program
    {
        private static string Setting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        private static void Main()
        {
            var loader = new LoaderForm();
            loader.Show();

            var fips = new HS2003FipsChecker();
            Console.WriteLine("FIPS info: " + fips.GetHS2003FipsInfo());
            Console.WriteLine("FIPS version: " + fips.GetFipsVersion());

            var library = new LoadLibrary();
            Console.WriteLine("Connected token: " + library.GetConnectedTokens());
            library.LoadmTokenLibrary();
            // Skips the listing when no PKCS#11 library has been loaded.
            if (Pkcs11Admin.Instance.Library != null)
            {
                Console.WriteLine("Loaded library: " + Pkcs11Admin.Instance.Library.GetInfo().LibraryDescription);
                // WithTokenPresent limits the list to slots that hold a token.
                foreach (var slot in Pkcs11Admin.Instance.Library.GetSlotList(SlotsType.WithTokenPresent))
                    Console.WriteLine("  token: " + slot.GetTokenInfo().Label);
            }

            // The empty response type becomes JSON inside PostToApi. The query string carries its
            // own leading "?".
            Console.WriteLine("CheckVersion: " + ApiClient.PostToApi("", ApiNames.checkUtilityversion, null, MethodType.GET, "?version=" + Setting("Version")).Result);
            var pid = new GetPIDData { applicationNo = Setting("ApplicationNo"), downloadKey = Setting("DownloadKey") };
            // No token argument is given, so no Authorization header is sent.
            Console.WriteLine("GetSignedData: " + ApiClient.PostToApi("", ApiNames.getDscDatabyPID, pid, MethodType.POST).Result);
            var csr = new SaveCSRDetails { ApplicationNumber = long.Parse(Setting("ApplicationNo")), CSR = Setting("CSR") };
            Console.WriteLine("SaveCsrRequest: " + ApiClient.PostToApi("", ApiNames.saveCSRRequest, csr, MethodType.POST).Result);

            var token = new TokenVerifyRequestModel { tokenModel = Setting("TokenModel"), tokenManufacturer = Setting("TokenManufacturer"), tokenSerialNo = Setting("TokenSerialNo") };
            // SerializeObject turns a null result into the text "null".
            Console.WriteLine("Token compliance: " + JsonConvert.SerializeObject(ApiClient.TokenValidationAsync(token).Result));

            loader.Close();
        }
    }
}
