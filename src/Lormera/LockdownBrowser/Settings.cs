/*
 * Loads a settings XML document from a resource embedded in the assembly into one shared static
 * XmlDocument, which the read and write helpers then query with XPath under /applicationSettings.
 * Load must run first: until then the document is empty, so reads return null, zero, defaults or
 * empty lists, and writes find nothing. Single values live in settings/setting elements keyed by a
 * name attribute, and lists are add elements under a named child of the root. Writes only change
 * existing nodes in memory; nothing here saves the document anywhere.
 */
using System;
using System.Globalization;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Lormera.LockdownBrowser
{

    /// <summary>
    /// One name/value pair, taken from the attributes of one setting element by GetAllAppSettings.
    /// </summary>
    public class SettingItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public static class Settings
    {
        /// <summary>
        /// Shared by every method here and public, so outside code sees the same in-memory edits
        /// the write methods make.
        /// </summary>
        public static XmlDocument SettingsXML = new XmlDocument();
        private const string SettingsFileName = "LDBData.dat";
        /// <summary>
        /// Resource names are namespace-qualified, so this yields e.g.
        /// "Lormera.LockdownBrowser.LDBData.dat"; renaming the namespace or file breaks loading.
        /// </summary>
        private static readonly string EmbeddedSettingsFilePath = $"{typeof(Settings).Namespace}.{SettingsFileName}";

        public static void Load()
        {
            LoadFromEmbedded();
        }

        private static void LoadFromEmbedded()
        {
            // If the resource is absent the stream is null, and the StreamReader constructor then
            // throws ArgumentNullException.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(EmbeddedSettingsFilePath))
            using (StreamReader streamreader = new StreamReader(stream))
            {
                SettingsXML.LoadXml(streamreader.ReadToEnd());
            }
        }

        // READ methods
        public static string GetAppSetting(string settingName)
        {
            try
            {
                // The name is pasted into the XPath, so a name containing an apostrophe yields an
                // invalid expression. That exception, and a matched node with no value attribute,
                // are both caught below and return null.
                XmlNode theNode = SettingsXML.SelectSingleNode(string.Format("/applicationSettings/settings/setting[@name='{0}']", settingName));
                if (theNode != null && theNode.Attributes != null)
                {
                    return theNode.Attributes["value"].Value;
                }
            }
            catch { }

            return null;
        }

        public static int GetAppSettingInt(string settingName)
        {
            // A missing or non-numeric value leaves n at its default, so this returns 0 rather
            // than failing.
            int.TryParse(GetAppSetting(settingName), out int n);
            return n;
        }

        public static int GetAppSettingInt(string settingName, int defaultValue)
        {
            // For example, a value of "12abc" fails to parse and defaultValue is returned.
            if (!int.TryParse(GetAppSetting(settingName), out int n))
                n = defaultValue;

            return n;
        }

        public static float GetAppSettingFloat(string settingName, float defaultValue)
        {

            // Parses with the invariant culture, so "1.5" reads as 1.5 whatever the machine's
            // decimal separator.
            if (!float.TryParse(GetAppSetting(settingName), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float result))
                result = defaultValue;

            return result;
        }

        public static bool GetAppSettingBool(string settingName)
        {
            string tempValue = GetAppSetting(settingName);
            // Compares after lowering case, so "True" reads as true while "1", "yes" or a missing
            // setting read as false.
            return !string.IsNullOrEmpty(tempValue) && tempValue.ToLower() == "true";
        }

        public static List<SettingItem> GetAllAppSettings()
        {
            List<SettingItem> ret = new List<SettingItem>();
            // Unlike GetAppSetting nothing here catches exceptions, so a setting element lacking a
            // name or value attribute makes this throw.
            XmlNodeList theNodeList = SettingsXML.SelectNodes("/applicationSettings/settings/setting");
            if (theNodeList != null)
                foreach (XmlNode singleNode in theNodeList)
                {
                    if (singleNode.Attributes != null)
                    {
                        XmlAttribute theAttributeName = singleNode.Attributes["name"];
                        XmlAttribute theAttributeValue = singleNode.Attributes["value"];
                        ret.Add(new SettingItem { Name = theAttributeName.Value, Value = theAttributeValue.Value });
                    }
                }

            return ret;
        }

        public static List<string> GetSettingList(string listName)
        {
            List<string> ret = new List<string>();
            // Each add child contributes its name attribute; add elements without one are skipped.
            XmlNodeList theNodeList = SettingsXML.SelectNodes(string.Format("/applicationSettings/{0}/add", listName));
            if (theNodeList != null)
                foreach (XmlNode singleNode in theNodeList)
                {
                    if (singleNode.Attributes != null)
                    {
                        XmlAttribute theAttribute = singleNode.Attributes["name"];
                        if (theAttribute != null)
                        {
                            ret.Add(theAttribute.Value);
                        }

                    }
                }

            return ret;
        }

        public static string GetSettingListString(string listName)
        {
            List<string> listValues = GetSettingList(listName);
            string ret = null;
            if (listValues.Count > 0)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (string value in listValues)
                {
                    sb.Append("," + value);
                }
                // Each item is prefixed with a comma and the first is cut off, so ["a","b"] gives
                // ",a,b" then "a,b"; an empty list returns null, not "".
                ret = sb.ToString().Substring(1);
            }

            return ret;
        }


        // WRITE methods
        public static void WriteAppSetting(string settingName, string newValue)
        {
            // An unknown name is silently ignored; no element is ever created, and the change
            // stays in memory only.
            XmlNode theNode = SettingsXML.SelectSingleNode(string.Format("/applicationSettings/settings/setting[@name='{0}']", settingName));
            if (theNode != null && theNode.Attributes != null)
            {
                theNode.Attributes["value"].Value = newValue;
            }
        }

        public static void WriteAppSettingInt(string settingName, int newValue)
        {
            XmlNode theNode = SettingsXML.SelectSingleNode(string.Format("/applicationSettings/settings/setting[@name='{0}']", settingName));
            if (theNode != null && theNode.Attributes != null)
            {
                theNode.Attributes["value"].Value = newValue.ToString();
            }
        }

        public static void WriteAppSettingBool(string settingName, bool newValue)
        {
            XmlNode theNode = SettingsXML.SelectSingleNode(string.Format("/applicationSettings/settings/setting[@name='{0}']", settingName));
            if (theNode != null && theNode.Attributes != null)
            {
                // Writes lowercase text, which GetAppSettingBool reads back correctly.
                theNode.Attributes["value"].Value = newValue ? "true" : "false";
            }
        }

        public static void WriteSettingList(string listName, List<string> newList)
        {
            XmlNode theNode = SettingsXML.SelectSingleNode(string.Format("/applicationSettings/{0}", listName));
            if (theNode != null)
            {
                // RemoveAll drops the list element's attributes as well as its children before the
                // new add elements are appended; a missing list element means nothing is written.
                theNode.RemoveAll();
                foreach (string newValue in newList)
                {
                    XmlElement newElement = SettingsXML.CreateElement("add");
                    newElement.SetAttribute("name", newValue);
                    theNode.AppendChild(newElement);
                }
            }
        }

        public static void WriteSettingList(string listName, string stringList)
        {
            // Split always returns at least one entry for a non-null string, so "" writes a single
            // add with an empty name and "a,,b" writes three, with no trimming of spaces.
            string[] valueList = stringList.Split(new char[] { ',' });
            if (valueList.Length > 0)
            {
                List<string> theList = new List<string>();
                theList.AddRange(valueList);
                WriteSettingList(listName, theList);
            }
        }
    }
}
