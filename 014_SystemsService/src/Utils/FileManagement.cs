/*
 * Builds a zip archive from a ZipObject on a thread-pool task. Every file under SourceDir is added
 * under its path relative to SourceDir, and files that fail to add are listed in a Readme.txt
 * entry. Afterwards the zip file's last write time is set to the object's TimeStamp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Models;
using SystemsService.IO;

namespace SystemsService.Utils
{
    public class FileManagement
    {

        public static Task CreateZip(ZipObject zipObject, ILogger logger)
        {
            return Task.Run(() =>
            {
                // The parts are joined with no separators. For example, DestinationDir "/out/" and
                // OutputZipFileName "logs_" give /out/logs_ followed by the dd_MM_yyyy_HH-mm-ss
                // stamp and .zip, so DestinationDir needs its own trailing separator.
                // FileMode.Create overwrites an existing file.
                string zipFile = $"{zipObject.DestinationDir}{zipObject.OutputZipFileName}{zipObject.TimeStamp:dd_MM_yyyy_HH-mm-ss}.zip";
                using (FileStream fs = new FileStream(zipFile, FileMode.Create))
                using (ZipArchive archive = new ZipArchive(fs, ZipArchiveMode.Create))
                    try
                    {
                        logger?.LogInformation("Prepare files to zip..");
                        var allFiles = zipObject.SourceDir.AllFilesAndFolders();
                        var failedFiles = new List<string>();

                        logger?.LogInformation("Add files to zip..");
                        for (var i = 0; i < allFiles.Count; i++)
                        {
                            try
                            {
                                // The entry is the file's path below SourceDir.
                                string fileName = allFiles[i].Substring(zipObject.SourceDir.Length);
                                // For example, SourceDir "/data" and file "/data/a/b.txt" give the
                                // entry "/a/b.txt", with the leading slash kept.
                                ZipFileExtensions.CreateEntryFromFile(archive, allFiles[i], fileName, CompressionLevel.Fastest);
                            }
                            catch (Exception e)
                            {
                                // A failing file is skipped and recorded instead of ending the
                                // archive.
                                failedFiles.Add(allFiles[i]);
                                logger?.LogInformation("FILE: " + allFiles[i] + "\nEXCEPTION: " + e.Message);
                            }
                        }

                        logger?.LogInformation("Add information about not added files..");
                        // Readme.txt is created in every archive but written only when some file
                        // failed, so otherwise it is empty.
                        ZipArchiveEntry notAdded = archive.CreateEntry("Readme.txt", CompressionLevel.Fastest);

                        if (failedFiles.Count > 0)
                        {
                            using (var outFile = new StreamWriter(notAdded.Open()))
                            {
                                outFile.WriteLine("=============Files not added=============");
                                foreach (var failedFile in failedFiles)
                                {
                                    outFile.WriteLine(failedFile);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger?.LogError("Could not prepare archive zip file - " + e.Message);
                        // Listing errors end the task with the exception, and the using blocks
                        // still dispose the archive and stream.
                        throw;
                    }

                logger?.LogInformation("Zipping finished");

                // Runs after the archive is disposed, since disposal writes the zip out and would
                // move its time. A failure here only logs a warning.
                try
                {
                    var timestamp = zipObject.TimeStamp;
                    File.SetLastWriteTime(zipFile, timestamp);
                    logger?.LogInformation("Changed file timestamp");
                }
                catch (Exception e)
                {
                    logger?.LogWarning("Could not change timestamp of zip file - " + e.Message);
                }
            });
        }

    }
}
