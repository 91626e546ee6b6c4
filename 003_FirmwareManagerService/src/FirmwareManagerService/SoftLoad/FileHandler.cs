/*
 * Loads an upgrade file so it can be read in pieces. Text files are read whole into memory as
 * lines and handed out one at a time by GetSRecord, while binary files are opened and read in
 * 4096-byte chunks by GetSloadBytes. The constructor picks the mode and sets FileGood, which
 * callers check before reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using NLog;

namespace FirmwareManagerService.SoftLoad
{
    public class FileHandler
    {
        /// <summary>
        /// Static, so every instance shares it, and each construction fetches it again.
        /// </summary>
        private static Logger fmsLogger;

        public bool FileGood { get; set; }

        private BinaryReader br;

        List<string> lines = new List<string>();
        int linesListIndex;

        public FileHandler(string pathname)
        {
            try
            {
                fmsLogger = LogManager.GetLogger("FMSlogger");

                if (!File.Exists(pathname))
                {
                    FileGood = false;
                    fmsLogger?.Info("FileHandler: file does not exist : " + pathname);
                    Console.WriteLine("file does not exist");
                    return;
                }

                fmsLogger?.Info("FileHandler: Starting upgrade: " + pathname);

                FileGood = true;
                // The test looks for a substring anywhere in the whole path, so .hex and .shex
                // files, and any other path containing hex, are read as text lines.
                if (pathname.Contains("hex"))
                    ReadShexFile(pathname);
                else
                    OpenSloadFile(pathname);
            }
            catch (Exception e)
            {
                // Clearing drops a partly read file, so GetSRecord then returns only empty
                // strings.
                lines.Clear();
                FileGood = false;
                Console.WriteLine("FileHandler: " + e.Message);
                fmsLogger?.Error(e, "FileHandler: ");
            }
        }

        private void ReadShexFile(string pathname)
        {
            using StreamReader sr = new StreamReader(pathname);
            
            // Read line by line
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                lines.Add(line);
            }

            sr.Close();
            Console.WriteLine($"There were {lines.Count} lines read from upgrade file");
            fmsLogger?.Info($"FileHandler: There were {lines.Count} lines read from upgrade file");
        }

        /// <summary>
        /// Returns the next stored line, or an empty string once all lines are used or when none
        /// were read.
        /// </summary>
        public string GetSRecord()
        {
            string sRecLine = string.Empty;

            if (lines.Count > 0 && linesListIndex < lines.Count)
                sRecLine = lines[linesListIndex++];

            return sRecLine;
        }

        private void OpenSloadFile(string pathname)
        {
            br = new BinaryReader(File.Open(pathname, FileMode.Open));
        }

        /// <summary>
        /// Returns up to 4096 bytes per call, and the last chunk may be shorter; at end of file it
        /// closes the reader and returns null, and every later call also returns null.
        /// </summary>
        public byte[] GetSloadBytes()
        {
            byte[] sloadBytes = null;

            if (br != null)
            {
                sloadBytes = br.ReadBytes(4096);
                if (sloadBytes.Length == 0)
                {
                    sloadBytes = null;
                    br.Close();
                    br = null;
                }
            }

            return sloadBytes;
        }
    }
}
