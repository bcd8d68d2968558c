/*
 * Holds application settings in one shared XmlDocument that is saved to and loaded from a file
 * beside the executing assembly, optionally encrypted one line at a time. Save writes plain XML,
 * then EncryptFile rewrites that file line by line through Crypto.Encrypt; Load decrypts each line
 * and joins them before parsing. The getters and writers query SettingsXML by XPath under
 * /applicationSettings and change only memory until Save runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Lormera.CryptoLibrary
{
    /// <summary>
    /// Plain name and value pair returned by GetAllAppSettings.
    /// </summary>
    public class SettingItem
    {
        public String Name { get; set; }
        public String Value { get; set; }
    }

    public static class Settings
    {
        /// <summary>
        /// Process-wide state read and written by every method here; Load replaces its content
        /// through LoadXml.
        /// </summary>
        public static XmlDocument SettingsXML = new XmlDocument();

        public static void Load(string filename, bool isEncrypted)
        {
            // The path is resolved against the folder of this library's assembly, not the working
            // directory, so Save and Load meet only when given the same file name.
            var settingsFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), filename);
            
            var decryptedString = new StringBuilder();
            using (var reader = new StreamReader(settingsFilePath))
            {
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    // Each line is decrypted on its own, matching EncryptFile, which writes one
                    // encrypted line per source line.
                    if (isEncrypted)
                        line = Crypto.Decrypt(line, null);
                    
                    // Lines are joined with no separator, so the original line breaks are lost
                    // before LoadXml parses the text.
                    decryptedString.Append(line);
                }
            }
            SettingsXML.LoadXml(decryptedString.ToString());
        }

        public static void Save(string filename, bool doEncryption)
        {
            var settingsFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), filename);
            // The plain XML is written first and then re-read by EncryptFile, which encrypts that
            // freshly saved file in place.
            SettingsXML.Save(settingsFilePath);

            if (doEncryption)
                EncryptFile(settingsFilePath);
        }

        private static void EncryptFile(string filePath)
        {
            string[] lines;
            using (var reader = new StreamReader(filePath))
            {
                // Splitting only on "\r\n" with empty entries removed drops blank lines; text with
                // bare "\n" breaks stays one line and is encrypted as a single line.
                lines = reader.ReadToEnd().Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
            }

            // Opening with append false truncates the file, so the encrypted lines replace the
            // plain content.
            using (var writer = new StreamWriter(filePath, false))
            {
                foreach (var line in lines)
                {
                    var encryptedLine = Crypto.Encrypt(line, null);
                    writer.WriteLine(encryptedLine);
                }
            }
        }

        public static string GetAppSetting(string settingName)
        {
            try
            {
                var node =
                    SettingsXML.SelectSingleNode(String.Format("/applicationSettings/settings/setting[@name='{0}']",
                                                               settingName));
                // A setting without a value attribute throws on the indexer and, like an XPath
                // error from a name holding an apostrophe, becomes null in the catch.
                return node == null || node.Attributes == null ? null : node.Attributes["value"].Value;
            }
            catch
            {
                return null;
            }
        }

        public static int GetAppSettingInt(string settingName)
        {
            int value;
            // The parse result is ignored, so a missing or non-numeric value returns 0; TryParse
            // here uses the current culture.
            int.TryParse(GetAppSetting(settingName), out value);
            return value;
        }

        public static int GetAppSettingInt(string settingName, int defaultValue)
        {
            int value;
            if (!int.TryParse(GetAppSetting(settingName), out value))
                value = defaultValue;

            return value;
        }

        public static float GetAppSettingFloat(string settingName, float defaultValue)
        {
            float value;
            // Invariant culture with thousands allowed, so "1,234.5" parses as 1234.5, and a
            // failed parse falls back to defaultValue.
            if (!float.TryParse(GetAppSetting(settingName), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                value = defaultValue;

            return value;
        }

        public static bool GetAppSettingBool(string settingName)
        {
            var value = GetAppSetting(settingName);
            // Only a case-insensitive "true" counts; "yes", "1" or a missing setting give false.
            return !String.IsNullOrEmpty(value) && value.ToLower() == "true";
        }

        public static List<SettingItem> GetAllAppSettings()
        {
            var appSettingList = new List<SettingItem>();
            
            var nodes = SettingsXML.SelectNodes("/applicationSettings/settings/setting");
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    if (node.Attributes != null)
                    {
                        var name = node.Attributes["name"];
                        var value = node.Attributes["value"];
                        // A setting node lacking name or value throws here, since neither
                        // attribute is null-checked.
                        appSettingList.Add(new SettingItem { Name = name.Value, Value = value.Value });
                    }
                } 
            }

            return appSettingList;
        }

        public static List<string> GetSettingList(string listName)
        {
            var settingList = new List<string>();
            var nodes = SettingsXML.SelectNodes(String.Format("/applicationSettings/{0}/add", listName));
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    if (node.Attributes != null)
                    {
                        var name = node.Attributes["name"];

                        if (name != null)
                        {
                            settingList.Add(name.Value);
                        }
                    }
                }
            }

            return settingList;
        }

        public static string GetSettingListString(string listName)
        {
            var list = GetSettingList(listName);
            string listString = null;

            if (list.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var s in list)
                {
                    sb.Append("," + s);
                }
                // Each item is prefixed with a comma, so ["a","b"] builds ",a,b" and Substring(1)
                // gives "a,b"; an empty list returns null.
                listString = sb.ToString().Substring(1);
            }

            return listString;

        }

        public static void WriteAppSetting(string settingName, string newValue)
        {
            var node =
                    SettingsXML.SelectSingleNode(String.Format("/applicationSettings/settings/setting[@name='{0}']",
                                                               settingName));
            // Only an existing setting is updated; an unknown name creates nothing, and a missing
            // value attribute throws, as there is no catch here.
            if (node != null && node.Attributes != null)
            {
                node.Attributes["value"].Value = newValue;
            }
        }

        public static void WriteAppSettingInt(string settingName, int newValue)
        {
            var node =
                SettingsXML.SelectSingleNode(String.Format("/applicationSettings/settings/setting[@name='{0}']",
                                                           settingName));
            if (node != null && node.Attributes != null)
            {
                node.Attributes["value"].Value = newValue.ToString();
            }
        }

        public static void WriteAppSettingBool(string settingName, bool newValue)
        {
            var node =
                SettingsXML.SelectSingleNode(String.Format("/applicationSettings/settings/setting[@name='{0}']",
                                                           settingName));
            if (node != null && node.Attributes != null)
            {
                node.Attributes["value"].Value = newValue ? "true" : "false";
            }
        }

        public static void WriteSettingList(string listName, List<string> newList)
        {
            var node = SettingsXML.SelectSingleNode(String.Format("/applicationSettings/{0}", listName));

            if (node != null)
            {
                // RemoveAll clears the list element's attributes as well as its children before
                // the new add entries are appended.
                node.RemoveAll();

                foreach (var nodename in newList)
                {
                    var newelement = SettingsXML.CreateElement("add");
                    newelement.SetAttribute("name", nodename);

                    node.AppendChild(newelement);
                }

            }
        }

        public static void WriteSettingList(string listName, string stringList)
        {
            // Split always returns at least one element, so the length check never fails; "a,,b"
            // writes three entries including an empty name, and spaces are not trimmed.
            var stringArray = stringList.Split(',');
            if (stringArray.Length > 0)
            {
                var list = new List<string>();
                list.AddRange(stringArray);

                WriteSettingList(listName, list);
            }
        }
    }
}
