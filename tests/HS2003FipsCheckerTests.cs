/*
 * Each test sets the reader list in the environment and then builds a checker that probes those
 * readers. Entries take the form "name=answer" and are separated by ";". The shared "Environment"
 * collection keeps these tests from running alongside others that change process environment.
 */
using System;
using Xunit;

namespace GarmeBex.Tests
{
    // The device stand-in (stubs/device.c) reads its readers from SCARD_STUB_READERS at each call.
    [Collection("Environment")]
    public class HS2003FipsCheckerTests
    {
        private static HS2003FipsChecker WithReaders(string readers)
        {
            Environment.SetEnvironmentVariable("SCARD_STUB_READERS", readers);
            return new HS2003FipsChecker();
        }

        [Fact]
        public void FipsInfoIsTheProbeTextOfTheReader()
        {
            Assert.Equal("HS2003 FIPS 140-2 Level 3", WithReaders("HS2003 Reader 0=HS2003 FIPS 140-2 Level 3").GetHS2003FipsInfo());
        }

        [Fact]
        public void FipsVersionIsTakenFromTheText()
        {
            // Text naming both levels yields FIPS 140-3.
            Assert.Equal("FIPS 140-2", WithReaders("Reader 0=HS2003 FIPS 140-2 Level 3").GetFipsVersion());
            Assert.Equal("FIPS 140-3", WithReaders("Reader 0=FIPS 140-2 and FIPS 140-3").GetFipsVersion());
        }

        [Fact]
        public void NoReadersGivesNoReaderFound()
        {
            // Null removes the variable, leaving no readers.
            Assert.Equal("No reader found", WithReaders(null).GetHS2003FipsInfo());
        }

        [Fact]
        public void ReaderWithoutAnswerIsSkipped()
        {
            // An empty answer is skipped and the next reader is used. If every answer is empty,
            // the probe reports no result.
            Assert.Equal("FIPS 140-3 Level 2", WithReaders("Reader 0=;Reader 1=FIPS 140-3 Level 2").GetHS2003FipsInfo());
            Assert.Equal("Probe returned no result", WithReaders("Reader 0=;Reader 1=").GetHS2003FipsInfo());
        }

        [Fact]
        public void TextNamingNeitherLevelIsReturnedInFull()
        {
            // The text names no FIPS level, so it comes back whole.
            Assert.Equal("HS2003 Level 3", WithReaders("Reader 0=HS2003 Level 3").GetFipsVersion());
        }
    }
}
