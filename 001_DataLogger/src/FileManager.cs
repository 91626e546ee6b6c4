/*
 * Writes one stream's raw bytes into timestamped files in that stream's subfolder of the root
 * directory, starting a new file after each logging period and deleting expired files from time to
 * time. A timed AddData first runs the deletion check, then the rotation check, then writes. The
 * untimed overload only appends to the file that is already open, so data given to it before the
 * first timed call is dropped.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;
using DataLogger.Configuration;

namespace DataLogger
{
	public class FileManager : IDisposable
	{
		private readonly GlobalConfiguration globalConfiguration;
		private readonly ILogger _logger;
		private readonly string folder;
		private const string fileFormat = "yyMMdd_HHmmss";

		private FileStream output = null;

		/// <summary>
		/// Both start at DateTime.MinValue, so the first timed AddData opens a file and runs a
		/// deletion pass.
		/// </summary>
		private DateTime nextFile;
		private DateTime nextDelete;

		public FileManager(GlobalConfiguration global, StreamConfiguration stream, ILogger logger)
		{
			globalConfiguration = global;
			folder = Path.Join(global.Directory, stream.Name);
            _logger = logger;
            _logger?.LogInformation($"Folder path: {folder}");
		}

		public void AddData(DateTime now, ReadOnlySpan<byte> data)
		{
			RemoveOldFiles(now);
			OpenFile(now);
			WriteData(data);
		}

		public void AddData(ReadOnlySpan<byte> data)
		{
			if (output == null)
			{
				return;
			}
			WriteData(data);
		}

		private void RemoveOldFiles(DateTime now)
		{
			if (now < nextDelete)
			{
				return;
			}
			nextDelete = now + globalConfiguration.DeleteEvery;

            try
            {
                foreach (var filePath in Directory.EnumerateFiles(folder))
                {
                    var fileName = Path.GetFileNameWithoutExtension(filePath);
                    // Files whose names do not parse in fileFormat are left alone.
                    if (!DateTime.TryParseExact(fileName, fileFormat, null, System.Globalization.DateTimeStyles.None, out var time)) continue;
                    // With a DeleteAfter of three days, a file stamped exactly three days before
                    // now is kept, and one stamped a second earlier is deleted.
                    if (now - time <= globalConfiguration.DeleteAfter) continue;
                    _logger?.LogInformation($"Deleting {filePath}");
                    File.Delete(filePath);
                }
            }
            catch (Exception e)
            {
                // An error ends this pass until DeleteEvery has passed again, and it is logged
                // rather than thrown, so writing continues.
                _logger?.LogError("FILE MANAGER EXCEPTION - Remove file crush on: " + e.Message);
            }
            
		}

		private void OpenFile(DateTime now)
		{
			if (output != null && now < nextFile)
			{
				return;
			}
			if (output != null)
			{
				output.Dispose();
				output = null;
			}
			var filePath = Path.Join(folder, now.ToString(fileFormat) + ".gps");
            _logger?.LogInformation($"File name: {filePath}");
            Directory.CreateDirectory(folder);
			// Append lets a name from the same second reuse its file, and FileShare.Read lets
			// other readers open it while it is being written.
			output = File.Open(filePath, FileMode.Append, FileAccess.Write, FileShare.Read);
			nextFile = now + globalConfiguration.LoggingPeriod;
		}

		private void WriteData(ReadOnlySpan<byte> data)
		{
			output.Write(data);
			// flush must be after each packet!
			// otherwise command responses can be delayed by close to a minute
			output.Flush();
		}

		public void Dispose()
		{
			if (output != null)
			{
				output.Dispose();
			}
		}
	}
}
