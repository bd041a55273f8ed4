/*
 * Reports which FIPS 140 level a smart-card token claims. It opens a PC/SC context in user scope,
 * reads the reader names as one ANSI multi-string, and passes each name with the context to a
 * native probe until one returns a non-blank string. GetHS2003FipsInfo reports every failure as
 * text rather than throwing, and releases the context on every path. GetFipsVersion calls it and
 * shortens the result to a compact label.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace GarmeBex
{
    public class HS2003FipsChecker
    {
        private const uint SCARD_SCOPE_USER = 0;
        private const int SCARD_S_SUCCESS = 0;

        [DllImport("winscard.dll")]
        private static extern int SCardEstablishContext(
            uint dwScope,
            IntPtr pvReserved1,
            IntPtr pvReserved2,
            out IntPtr phContext);

        [DllImport("winscard.dll", CharSet = CharSet.Ansi)]
        private static extern int SCardListReadersA(
            IntPtr hContext,
            string mszGroups,
            byte[] mszReaders,
            ref uint pcchReaders);

        [DllImport("winscard.dll")]
        private static extern int SCardReleaseContext(IntPtr hContext);

        /// <summary>
        /// Loaded from a fixed absolute path. It takes the PC/SC context handle and a reader name,
        /// and returns a pointer to an ANSI string or zero when it has nothing to report.
        /// </summary>
        [DllImport(@"C:\Program Files (x86)\RannLab\PelbetecSignStore\Lib\windows\x64\HS2003-pkcs11.dll",
                   CharSet = CharSet.Ansi)]
        private static extern IntPtr ftpk_probe(IntPtr hCtx, string reader);

        public string GetFipsVersion()
        {
            // strip out extra details for compact display
            string full = GetHS2003FipsInfo();
            // Blank text becomes "Unknown". Any other text that names neither level is returned as
            // is, including the error messages built by GetHS2003FipsInfo.
            if (string.IsNullOrWhiteSpace(full)) return "Unknown";

            // 140-3 is tested before 140-2, so text that mentions both yields "FIPS 140-3".
            if (full.IndexOf("FIPS 140-3", StringComparison.OrdinalIgnoreCase) >= 0)
                return "FIPS 140-3";
            if (full.IndexOf("FIPS 140-2", StringComparison.OrdinalIgnoreCase) >= 0)
                return "FIPS 140-2";

            return full;
        }

        public string GetHS2003FipsInfo()
        {
            IntPtr hCtx = IntPtr.Zero;
            try
            {
                int rc = SCardEstablishContext(SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, out hCtx);
                if (rc != SCARD_S_SUCCESS)
                    return $"SCardEstablishContext failed: {rc}";

                uint len = 0;
                // The first call passes a null buffer so winscard only writes the needed length
                // into len. The second call then fills a buffer of exactly that size.
                rc = SCardListReadersA(hCtx, null, null, ref len);
                if (rc != SCARD_S_SUCCESS || len == 0)
                    return "No reader found";

                var buf = new byte[len];
                rc = SCardListReadersA(hCtx, null, buf, ref len);
                if (rc != SCARD_S_SUCCESS)
                    return $"Reader list failed: {rc}";

                // After the second call, len holds the count actually written, and that count
                // bounds the parse.
                string[] readers = ParseReaders(buf, len);

                foreach (string reader in readers)
                {
                    if (string.IsNullOrWhiteSpace(reader)) continue;

                    try
                    {
                        IntPtr p = ftpk_probe(hCtx, reader);
                        // A zero pointer or a thrown exception moves on to the next reader, so the
                        // first reader with a non-blank string decides the result.
                        if (p == IntPtr.Zero) continue;

                        string s = Marshal.PtrToStringAnsi(p);
                        if (!string.IsNullOrWhiteSpace(s))
                            return s;   // FIPS line
                    }
                    catch (Exception)
                    {
                        // continue to next reader
                    }
                }

                return "Probe returned no result";
            }
            catch (Exception ex)
            {
                return $"Exception: {ex.Message}";
            }
            finally
            {
                // Runs after every return, including the early error returns, so an opened context
                // is always released.
                if (hCtx != IntPtr.Zero)
                    SCardReleaseContext(hCtx);
            }
        }

        /// <summary>
        /// Splits the buffer at each zero byte and skips empty runs, so the closing double
        /// terminator adds no entry. Example: the bytes "A\0BC\0\0" with length 6 give ["A","BC"].
        /// A name not followed by a zero byte within length is not added.
        /// </summary>
        private static string[] ParseReaders(byte[] data, uint length)
        {
            var list = new List<string>();
            int start = 0;

            for (int i = 0; i < length; i++)
            {
                if (data[i] == 0)
                {
                    if (i > start)
                    {
                        list.Add(Encoding.ASCII.GetString(data, start, i - start));
                    }
                    start = i + 1;
                }
            }

            return list.ToArray();
        }
    }

}
