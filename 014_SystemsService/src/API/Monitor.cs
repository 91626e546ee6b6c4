using System;
using System.IO;

namespace SystemsService.API
{
    /// <summary>
    /// A watched folder: by default the USB stick's mount point, else the given one (the data-log
    /// folder).
    /// </summary>
    public class Monitor : IDisposable
    {
        public const string UsbMount = "/run/media/usbstick";

        public string Path { get; }

        public Monitor() : this(UsbMount) { }

        public Monitor(string path)
        {
            Path = path;
        }

        /// <summary>
        /// The folder is there: the USB stick is mounted, the data logger has started.
        /// </summary>
        public bool Exists => Directory.Exists(Path);

        public string[] Files => Exists ? Directory.GetFiles(Path, "*", SearchOption.AllDirectories) : new string[0];

        public void Dispose() { }
    }
}
