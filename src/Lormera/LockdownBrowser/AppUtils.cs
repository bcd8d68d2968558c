using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Lormera.LockdownBrowser
{
    public static class AppUtils
    {
        /// <summary>
        /// The open main form, or null when there is none.
        /// </summary>
        public static MainForm GetMainForm()
        {
            return Application.OpenForms.OfType<MainForm>().FirstOrDefault();
        }

        /// <summary>
        /// Writes the text to a new .html file in the temp folder and returns its path.
        /// </summary>
        public static string CreateTempFile(string text)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
            File.WriteAllText(path, text);
            return path;
        }

        public static string GetAssemblyPath()
        {
            return Assembly.GetExecutingAssembly().Location;
        }

        public static string GetAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
