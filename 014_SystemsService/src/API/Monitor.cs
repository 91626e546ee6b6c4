using System;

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

        public void Dispose() { }
    }
}
