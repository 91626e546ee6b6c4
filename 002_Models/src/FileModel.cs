/*
 * Declares an empty FileModel class and a ZipObject struct that describes one zip: its
 * directories, output name and timestamp.
 */
using System;

namespace Models
{
    public class FileModel
    {
    }

    public struct ZipObject
    {
        public string DestinationDir { get; set; }
        public string SourceDir { get; set; }
        public string OutputZipFileName { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
