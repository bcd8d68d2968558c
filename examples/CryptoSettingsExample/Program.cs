using System;
using Lormera.CryptoLibrary;

// Saves a settings file encrypted line by line beside the library, loads it back and prints a value.
Settings.SettingsXML.LoadXml("<applicationSettings><settings><setting name=\"ExamName\" value=\"Chemistry 101\" /></settings></applicationSettings>");
Settings.Save("ExampleSettings.dat", true);

Settings.SettingsXML = new System.Xml.XmlDocument();
Settings.Load("ExampleSettings.dat", true);
Console.WriteLine($"ExamName = {Settings.GetAppSetting("ExamName")}");
