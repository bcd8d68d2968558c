/*
 * Tests two static settings classes and the Crypto helper. Both settings classes keep their data
 * in a static XmlDocument, SettingsXML: named values sit under /applicationSettings/settings and
 * comma-joined lists sit under sibling elements. Most tests replace that document with the fixed
 * SettingsXml string before writing, so their results don't depend on the embedded defaults. The
 * browser tests call Load() at the end to put the embedded data back. The Crypto tests cover
 * string encryption and a settings file saved encrypted and read back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Lormera.CryptoLibrary;
using Xunit;
using BrowserSettings = Lormera.LockdownBrowser.Settings;
using CryptoSettings = Lormera.CryptoLibrary.Settings;

namespace Lormera.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Holds one setting, Timeout=30, and one list entry, calc.exe; XML allows single-quoted
        /// attribute values.
        /// </summary>
        private const string SettingsXml = "<applicationSettings><settings><setting name='Timeout' value='30' /></settings>"
            + "<allowedApplications><add name='calc.exe' /></allowedApplications></applicationSettings>";

        [Fact]
        public void BrowserSettingsLoadEmbeddedDataThenReadWriteAndList()
        {
            // Load with no arguments fills SettingsXML from data the assembly carries; only the
            // two section nodes are checked, not their contents.
            BrowserSettings.Load();
            Assert.NotNull(BrowserSettings.SettingsXML.SelectSingleNode("/applicationSettings/settings"));
            Assert.NotNull(BrowserSettings.SettingsXML.SelectSingleNode("/applicationSettings/allowedApplications"));

            BrowserSettings.SettingsXML.LoadXml(SettingsXml);
            BrowserSettings.WriteAppSettingInt("Timeout", 45);
            // The expected list at the next asserts has exactly two entries, so writing
            // "calc.exe,notepad.exe" does not leave calc.exe in the list twice.
            BrowserSettings.WriteSettingList("allowedApplications", "calc.exe,notepad.exe");
            Assert.Equal(45, BrowserSettings.GetAppSettingInt("Timeout"));
            // The second argument is returned because no setting named Missing exists.
            Assert.Equal(7, BrowserSettings.GetAppSettingInt("Missing", 7));
            Assert.Equal(new[] { "calc.exe", "notepad.exe" }, BrowserSettings.GetSettingList("allowedApplications"));
            Assert.Equal("calc.exe,notepad.exe", BrowserSettings.GetSettingListString("allowedApplications"));
            // Restores the embedded data so later tests start from the same state as a fresh load.
            BrowserSettings.Load();
        }

        [Fact]
        public void CryptoSettingsReadWriteAndList()
        {
            CryptoSettings.SettingsXML.LoadXml(SettingsXml);
            // Writes a bool over Timeout's existing value of 30 rather than adding a second entry,
            // as the Single check below requires.
            CryptoSettings.WriteAppSettingBool("Timeout", true);
            CryptoSettings.WriteSettingList("allowedApplications", "notepad.exe");
            Assert.True(CryptoSettings.GetAppSettingBool("Timeout"));
            Assert.Equal("notepad.exe", CryptoSettings.GetSettingListString("allowedApplications"));
            // The fixture's settings section has one entry, so GetAllAppSettings yields only
            // Timeout.
            Assert.Equal("Timeout", Assert.Single(CryptoSettings.GetAllAppSettings()).Name);
        }

        [Fact]
        public void FloatSettingsReadTheDotAsDecimalPointUnderACommaCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // German formatting uses a comma as the decimal separator, so a culture-sensitive
            // parse would not read "1.5" as 1.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                BrowserSettings.SettingsXML.LoadXml(SettingsXml);
                BrowserSettings.WriteAppSetting("Timeout", "1.5");
                // The default, 2, differs from 1.5, so returning the default instead of the parsed
                // value would fail the assert.
                Assert.Equal(1.5f, BrowserSettings.GetAppSettingFloat("Timeout", 2f));
                CryptoSettings.SettingsXML.LoadXml(SettingsXml);
                CryptoSettings.WriteAppSetting("Timeout", "1.5");
                Assert.Equal(1.5f, CryptoSettings.GetAppSettingFloat("Timeout", 2f));
            }
            finally
            {
                // Restored in finally so a failed assert does not leave the thread on the German
                // culture.
                Thread.CurrentThread.CurrentCulture = culture;
                BrowserSettings.Load();
            }
        }

        [Fact]
        public void CryptoRoundTripsAndRefusesAWrongPassword()
        {
            var encrypted = Crypto.Encrypt("exam answers", "password");
            Assert.NotEqual("exam answers", encrypted);
            Assert.Equal("exam answers", Crypto.Decrypt(encrypted, "password"));
            // A wrong password raises ApplicationException with this fixed message.
            var error = Assert.Throws<ApplicationException>(() => Crypto.Decrypt(encrypted, "wrong password"));
            Assert.Equal("Unable to decrypt data", error.Message);
        }

        [Fact]
        public void EncryptedSettingsFileRoundTrips()
        {
            // Save and Load take a bare file name, and the test expects the file next to the
            // assembly that contains Crypto.
            var path = Path.Combine(Path.GetDirectoryName(typeof(Crypto).Assembly.Location), "LormeraTests.dat");
            CryptoSettings.SettingsXML.LoadXml(SettingsXml);
            CryptoSettings.Save("LormeraTests.dat", true);
            // With the encrypt flag set, the setting name must not appear as plain text in the
            // file.
            Assert.DoesNotContain("Timeout", File.ReadAllText(path));

            // An empty document ensures the value checked below can only have come from the file.
            CryptoSettings.SettingsXML = new XmlDocument();
            CryptoSettings.Load("LormeraTests.dat", true);
            Assert.Equal("30", CryptoSettings.GetAppSetting("Timeout"));
            File.Delete(path);
        }
    }
}
