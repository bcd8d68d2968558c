/*
 * Holds one process's name, window title, processor share and memory use as plain settable values.
 */
namespace Lormera.LockdownBrowser.Helpers
{
    public class ProcessInfo
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public float CpuPercentage { get; set; }
        public long MemUsage { get; set; }
    }
}
