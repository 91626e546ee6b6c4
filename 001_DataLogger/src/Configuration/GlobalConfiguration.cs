/*
 * Holds the settings shared by every stream's FileManager: a data root directory, which must be
 * non-null or a BadConfigurationException is thrown, plus fixed timing values.
 */
using System;
using IO.Exceptions;

namespace DataLogger.Configuration
{
    public class GlobalConfiguration
    {
        public GlobalConfiguration (
			string rootDir)
		{
			Directory = rootDir;
			if (Directory == null)
			{
				throw new BadConfigurationException("Directory must be provided");
			}

            // A new data file each hour, and files older than three days are deleted, checked at
            // most once an hour.
            LoggingPeriod = TimeSpan.FromMinutes(60);
            DeleteAfter = TimeSpan.FromDays(3);
            DeleteEvery = TimeSpan.FromMinutes(60);
        }

		public string Directory { get; private set; }
		public TimeSpan LoggingPeriod { get; private set; }
		public TimeSpan DeleteAfter { get; private set; }
		public TimeSpan DeleteEvery { get; private set; }
    }
}
