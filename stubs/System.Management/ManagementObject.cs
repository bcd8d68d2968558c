// Stand-in for Windows' WMI (System.Management), used off Windows: it answers the queries Lormera
// makes from Linux's own files and the X display. The environment variable WMI_STUB_ROOT names a
// folder that stands for / when those files are read (default /).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A property the object does not have reads as null here, whereas System.Management throws
        /// a ManagementException.
        /// </summary>
        public object this[string propertyName] => Properties.TryGetValue(propertyName, out var value) ? value : null;
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject()
        {
        }

        /// <summary>The only path asked for is a logical disk; every drive is the root file system.</summary>
        public ManagementObject(string path)
        {
        }

        public void Get()
        {
            var drive = new DriveInfo(ManagementObjectSearcher.Root);
            Properties["Size"] = (ulong)drive.TotalSize;
            Properties["FreeSpace"] = (ulong)drive.AvailableFreeSpace;
        }
    }

    public class ManagementObjectCollection : ReadOnlyCollection<ManagementBaseObject>, IDisposable
    {
        internal ManagementObjectCollection(IList<ManagementBaseObject> objects) : base(objects)
        {
        }

        /// <summary>The objects are read into memory, so there is nothing to release.</summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : ComponentModel.Component
    {
        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(string queryString) : this(new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ObjectQuery query)
        {
            _query = query;
        }

        internal static string Root => Environment.GetEnvironmentVariable("WMI_STUB_ROOT") ?? "/";

        /// <summary>Answers "SELECT * FROM class"; a class it does not know has no instances.</summary>
        public ManagementObjectCollection Get()
        {
            // Only the class name after FROM is read. The selected properties and any WHERE clause
            // are ignored, so every instance of the class comes back, unlike WMI, which filters
            // them.
            var className = Regex.Match(_query.QueryString, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            var objects = new List<ManagementBaseObject>();
            switch (className.ToLowerInvariant())
            {
                // Only CIM_OperatingSystem is answered; a query for Win32_OperatingSystem finds
                // nothing here, although Windows answers it.
                case "cim_operatingsystem":
                    var memInfo = ReadLines("proc/meminfo")
                        .Select(line => Regex.Match(line, @"^(\w+):\s+(\d+) kB"))
                        .Where(match => match.Success)
                        .ToDictionary(match => match.Groups[1].Value, match => ulong.Parse(match.Groups[2].Value));
                    objects.Add(Instance("TotalVisibleMemorySize", memInfo["MemTotal"], "FreePhysicalMemory", memInfo["MemAvailable"]));
                    break;
                case "win32_sounddevice":
                    // "0 [PCH    ]: HDA-Intel - HDA Intel PCH": the driver, then the card's name.
                    foreach (var card in ReadLines("proc/asound/cards").Select(line => Regex.Match(line, @"^\s*\d+ \[.*\]: (.+?) - (.+)$")).Where(match => match.Success))
                        objects.Add(Instance("Name", card.Groups[2].Value, "Manufacturer", card.Groups[1].Value, "Status", "OK"));
                    break;
                case "win32_videocontroller":
                    var display = XOpenDisplay(null);
                    if (display != IntPtr.Zero)
                    {
                        var screen = XDefaultScreen(display);
                        var mode = $"{XDisplayWidth(display, screen)} x {XDisplayHeight(display, screen)} x {1L << XDefaultDepth(display, screen)} colors";
                        objects.Add(Instance("Name", Marshal.PtrToStringAnsi(XServerVendor(display)), "Status", "OK", "VideoModeDescription", mode));
                        XCloseDisplay(display);
                    }
                    break;
                case "win32_computersystem":
                    objects.Add(Instance("Model", string.Concat(ReadLines("sys/class/dmi/id/product_name")).Trim()));
                    break;
                case "win32_battery":
                    var powerSupplies = Path.Combine(Root, "sys/class/power_supply");
                    foreach (var battery in Directory.Exists(powerSupplies) ? Directory.GetDirectories(powerSupplies, "BAT*") : new string[0])
                    {
                        // BatteryStatus 1 is discharging, 2 is on mains power.
                        var discharging = File.ReadAllText(Path.Combine(battery, "status")).Trim() == "Discharging";
                        var capacity = ushort.Parse(File.ReadAllText(Path.Combine(battery, "capacity")).Trim());
                        objects.Add(Instance("BatteryStatus", (ushort)(discharging ? 1 : 2), "EstimatedChargeRemaining", capacity));
                    }
                    break;
            }

            return new ManagementObjectCollection(objects);
        }

        private static IEnumerable<string> ReadLines(string relativePath)
        {
            var path = Path.Combine(Root, relativePath);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        private static ManagementObject Instance(params object[] namesAndValues)
        {
            var instance = new ManagementObject();
            for (var i = 0; i < namesAndValues.Length; i += 2)
                instance.Properties[(string)namesAndValues[i]] = namesAndValues[i + 1];
            return instance;
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string displayName);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XServerVendor(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern int XDefaultScreen(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern int XDisplayWidth(IntPtr display, int screen);

        [DllImport("libX11.so.6")]
        private static extern int XDisplayHeight(IntPtr display, int screen);

        [DllImport("libX11.so.6")]
        private static extern int XDefaultDepth(IntPtr display, int screen);
    }
}
