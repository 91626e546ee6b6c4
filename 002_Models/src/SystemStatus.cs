/*
 * Defines three progress-report structs, for general system status, firmware updates and file
 * uploads, and each compares every field for equality. Because they are structs they copy by
 * value, and their string fields compare by content through ==.
 */
using System;

namespace Models
{
    /// <summary>
    /// Struct shared over the Message Bus to show changes/status of the System- including Authcode update status
    /// </summary>
    public struct SystemStatus : IEquatable<SystemStatus>
    {
        public bool Complete { get; set; }
        public string Message { get; set; }
        public int Progress { get; set; }

        public bool Equals(SystemStatus other)
        {
            return Complete == other.Complete && Progress == other.Progress && Message == other.Message;
        }
    }

    public struct FirmwareStatus : IEquatable<FirmwareStatus>
    {
        public bool Complete { get; set; }
        /// <summary>
        /// Success is kept apart from Complete, so a finished update can still report failure.
        /// </summary>
        public bool Success { get; set; }

        public string Message { get; set; }
        public int Progress { get; set; }

        public bool Equals(FirmwareStatus other)
        {
            return Complete == other.Complete && Success == other.Success && Progress == other.Progress && Message == other.Message;
        }
    }

    public struct FileUploadStatus : IEquatable<FileUploadStatus>
    {
        public string Version { get; set; }
        public string Path { get; set; }
        public int Progress { get; set; }
        /// <summary>
        /// The default value of this UploadStatus field is NONE.
        /// </summary>
        public UploadStatus Status { get; set; }

        public bool Equals(FileUploadStatus other)
        {
            return Version == other.Version && Path == other.Path && Progress == other.Progress && Status == other.Status;
        }
    }
}
