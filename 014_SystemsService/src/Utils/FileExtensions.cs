/*
 * Lists the files under a directory tree.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using SystemsService.IO;

namespace SystemsService.Utils
{
    public static class FileExtensions
    {
        /// <summary>
        /// Recurses depth first: a directory's own files come first, then each subdirectory's files
        /// in turn. Directories themselves never appear in the result.
        /// </summary>
        public static List<string> AllFilesAndFolders(this string sourceDirectory)
        {
            List<string> allFiles = Directory.GetFiles(sourceDirectory).ToList();
            foreach (var directory in Directory.GetDirectories(sourceDirectory).ToList())
            {
                List<string> files = AllFilesAndFolders(directory);
                allFiles.AddRange(files);
            }

            return allFiles;
        }
    }
}
