using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Models;

namespace IO
{
    /// <summary>
    /// The Permanent Storage class handles the physical saving of persistent device setting
    /// changes to JSON files.
    /// </summary>
    public static class PersistentStorage
    {
        /// <summary>
        /// Every model file lives directly in this directory; the trailing slash is needed for the
        /// concatenation in GetFilename.
        /// </summary>
        private const string PermanentStore = "/apps/settings/";

        /// <summary>
        /// The SaveModel function to save the models to the path.
        /// </summary>
        /// <param name="model">
        /// The model ID to save to the JSON config at "/apps/settings/".
        /// </param>
        /// <param name="value">
        /// The value to associate with the model key.
        /// </param>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        public static Task SaveModel(ModelId model, object value)
        {
            // The file is named after the enum member, e.g. ModelId.Speed becomes
            // "/apps/settings/Speed.json".
            return SaveModel(GetFilename(model), value);
        }

        /// <summary>
        /// Store the data in a key value pair.
        /// </summary>
        /// <typeparam name="L">Type of key</typeparam>
        /// <param name="model">Unique identifier of model</param>
        /// <param name="limiter">Secondary unique identifier of model (used when model is an element of an array)</param>
        /// <param name="value">Data to store</param>
        /// <returns>A representation of the task this function completes</returns>
        public static Task SaveModel<L>(ModelId model, L limiter, object value)
        {
            // The file name adds the limiter's ToString, e.g. ModelId.SerialTransceiver with a
            // port becomes "SerialTransceiver_<port>.json".
            return SaveModel(GetFilename<L>(model, limiter), value);
        }

        /// <summary>
        /// The LoadModel function to load the model defined by the path.
        /// </summary>
        /// <param name="model">
        /// The model ID you need to load.
        /// </param>
        /// <param name="defaultValue">
        /// The default value of the Model.
        /// </param>
        /// <typeparam name="T">
        /// The type of model being loaded from the JSON config.
        /// </typeparam>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        public static Task<T> LoadModel<T>(ModelId model, T defaultValue)
        {
            return LoadModel<T>(GetFilename(model), defaultValue);
        }

        /// <summary>
        /// Load the stored data as one of the specified type or the default value if nothing has been stored
        /// </summary>
        /// <typeparam name="L">Type of key</typeparam>
        /// <typeparam name="T">Type of stored data</typeparam>
        /// <param name="model">Unique identifier of model</param>
        /// <param name="limiter">Secondary unique identifier of model (used when model is an element of an array)</param>
        /// <param name="defaultValue">Data to use if no data has been stored from prior runs</param>
        /// <returns>A representation of the task this function completes</returns>
        public static Task<T> LoadModel<L, T>(ModelId model, L limiter, T defaultValue)
        {
            // Uses the same name scheme as the keyed SaveModel, so both must keep using
            // GetFilename with the same key.
            return LoadModel<T>(GetFilename(model, limiter), defaultValue);
        }

        /// <summary>
        /// Saves the speed under the Speed model ID in the JSON config.
        /// </summary>
        /// <param name="speed">
        /// The speed value to save, say 100.
        /// </param>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        public static Task UpdateSpeed(int speed)
        {
            return SaveModel(ModelId.Speed, speed);
        }

        /// <summary>
        /// Saves the LAN settings under the Lan model ID in the JSON config.
        /// </summary>
        /// <param name="value">
        /// The LAN settings to save.
        /// </param>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        public static Task UpdateLAN(Lan value)
        {
            return SaveModel(ModelId.Lan, value);
        }

        /// <summary>
        /// Saves the protocol of a serial port under the SerialTransceiver model ID, keyed by the port.
        /// </summary>
        /// <param name="port">
        /// The serial port the setting belongs to.
        /// </param>
        /// <param name="protocol">
        /// The protocol to save for the port.
        /// </param>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        public static Task UpdateSerial(Port port, Protocol protocol)
        {
            // One file per port, so protocols for different ports do not overwrite each other.
            return SaveModel(ModelId.SerialTransceiver, port, protocol);
        }

        /// <summary>
        /// The UpdateAntenna function takes in an AntennaVoltage value and saves it.
        /// </summary>
        /// <param name="antenna">
        /// The antenna voltage setting to save.
        /// </param>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        public static Task UpdateAntenna(AntennaVoltage antenna)
        {
            return SaveModel(ModelId.Antenna, antenna);
        }

        /// <summary>
        /// The UpdateWiFi function takes in a Wifi struct and saves it.
        /// </summary>
        /// <param name="wifi">
        /// The Wifi settings to save.
        /// </param>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        public static Task UpdateWiFi(Wifi wifi)
        {
            return SaveModel(ModelId.WiFi, wifi);
        }

        /// <summary>
        /// The GetLAN function reads the stored LAN settings.
        /// </summary>
        /// <param name="defaultValue">
        /// The value returned when no LAN settings have been stored.
        /// </param>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        public static Task<Lan> GetLAN(Lan defaultValue)
        {
            return LoadModel<Lan>(ModelId.Lan, defaultValue);
        }

        /// <summary>
        /// The GetSpeed function reads the stored speed.
        /// </summary>
        /// <param name="defaultValue">
        /// The value returned when no speed has been stored, say 10 or 100.
        /// </param>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        public static Task<int> GetSpeed(int defaultValue)
        {
            return LoadModel<int>(ModelId.Speed, defaultValue);
        }

        /// <summary>
        /// The GetSerial function (serial transceiver settings) reads the stored protocol of a serial port.
        /// </summary>
        /// <param name="defaultValue">
        /// The protocol returned when none has been stored for the port.
        /// </param>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        public static Task<Protocol> GetSerial(Port port, Protocol defaultValue)
        {
            return LoadModel<Port, Protocol>(ModelId.SerialTransceiver, port, defaultValue);
        }

        /// <summary>
        /// The GetWiFi function reads the stored Wifi settings.
        /// </summary>
        /// <param name="defaultValue">
        /// The value returned when no Wifi settings have been stored.
        /// </param>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        public static Task<Wifi> GetWiFi(Wifi defaultValue)
        {
            return LoadModel<Wifi>(ModelId.WiFi, defaultValue);
        }

        /// <summary>
        /// The GetAntenna function reads the stored antenna voltage setting.
        /// </summary>
        /// <param name="defaultValue">
        /// The default value for the antenna model.
        /// </param>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        public static Task<AntennaVoltage> GetAntenna(AntennaVoltage defaultValue)
        {
            return LoadModel<AntennaVoltage>(ModelId.Antenna, defaultValue);
        }

        /// <summary>
        /// Loads a model from the given JSON file, or returns the default value if it cannot be read.
        /// </summary>
        /// <param name="filename">
        /// The path of the JSON file.
        /// </param>
        /// <param name="defaultValue">
        /// The value returned when the file is missing or invalid.
        /// </param>
        /// <typeparam name="T">
        /// The typename of the JSON.
        /// </typeparam>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        private static async Task<T> LoadModel<T>(string filename, T defaultValue)
        {
            // Missing, unreadable or malformed files all fall back to defaultValue; errors are
            // never reported to the caller.
            try
            {
                if(File.Exists(filename))
                {
                    var json = await ValueFile.Read(filename);
                    // The file is read as ASCII, so any non-ASCII characters written earlier will
                    // not come back as they were.
                    return JsonSerializer.Deserialize<T>(json);
                }
            }
            catch(Exception) { }

            return defaultValue;
        }

        /// <summary>
        /// Creates the filename from a ModelId.
        /// </summary>
        /// <param name="model">
        /// The ModelId of the storage file.
        /// </param>
        /// <returns>
        /// A string representing the filepath.
        /// </returns>
        private static string GetFilename(ModelId model)
        {
            return $"{PermanentStore}{model}.json";
        }

        private static string GetFilename<L>(ModelId model, L limiter)
        {
            // Limiter values whose text contains path characters would change the file location.
            return $"{PermanentStore}{model}_{limiter}.json";
        }

        /// <summary>
        /// This function is a helper function used for .SaveModel function.
        /// It writes the value as JSON to the file and syncs the file system so it persists when power is turned off.
        /// </summary>
        /// <param name="filename">
        /// The value of filename within .SaveModel.
        /// </param>
        /// <param name="value">
        /// The value to save the model as.
        /// </param>
        /// <returns>
        /// A representation of the task this function completes.
        /// </returns>
        private static async Task SaveModel(string filename, object value)
        {
            // The sync call flushes the file system so the saved setting survives a power loss.
            // Its result is ignored, so a failed sync goes unreported.
            await ValueFile.Write(filename, JsonSerializer.Serialize(value));
            await ScriptRunner.RunScript("sync");
        }
    }
}
