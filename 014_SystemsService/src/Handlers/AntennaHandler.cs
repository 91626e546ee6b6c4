/*
 * Reads and sets the four antenna power enable GPIO pins as one AntennaVoltage value. GetCurrent
 * reads each pin through the static GPIOHandler.ReadValue. Update writes only the pins whose flag
 * differs between next and current, all inside one GPIOHandler so its disposal runs after every
 * write, and then saves next through PersistentStorage.
 */
using IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Models;
using SystemsService.IO;
using SystemsService.Utils;

namespace SystemsService.Handlers
{
    public static class AntennaHandler
    {
        public static readonly AntennaVoltage FactoryDefault = new AntennaVoltage()
        {
            GnssPrimary = true,
            GnssSecondary = true,
            LbandVoltage = true,
            MfVoltage = false
        };

        /// <summary>
        /// Reads the four pins one after another. A pin reads true only when its value file holds
        /// exactly "1".
        /// </summary>
        public static async Task<AntennaVoltage> GetCurrent()
        {
            return new AntennaVoltage()
            {
                GnssPrimary = await GPIOHandler.ReadValue(GPIO.EN_ANTPWR_GNSS1),
                GnssSecondary = await GPIOHandler.ReadValue(GPIO.EN_ANTPWR_GNSS2),
                LbandVoltage = await GPIOHandler.ReadValue(GPIO.EN_ANTPWR_LBAND),
                MfVoltage = await GPIOHandler.ReadValue(GPIO.EN_ANTPWR_BEACON)
            };
        }

        /// <summary>
        /// Compares field by field. For example, if only MfVoltage goes from false to true, just
        /// the beacon pin is written. Storage is updated even when nothing differed, and Succeeded
        /// is returned unless a write or the save throws.
        /// </summary>
        public static async Task<CommandResponse> Update(AntennaVoltage next, AntennaVoltage current)
        {
            using (var gpio = new GPIOHandler())
            {
                var tasks = new List<Task>();

                if (next.GnssPrimary != current.GnssPrimary)
                    tasks.Add(gpio.WriteValue(GPIO.EN_ANTPWR_GNSS1, next.GnssPrimary));

                if (next.GnssSecondary != current.GnssSecondary)
                    tasks.Add(gpio.WriteValue(GPIO.EN_ANTPWR_GNSS2, next.GnssSecondary));

                if (next.LbandVoltage != current.LbandVoltage)
                    tasks.Add(gpio.WriteValue(GPIO.EN_ANTPWR_LBAND, next.LbandVoltage));

                if (next.MfVoltage != current.MfVoltage)
                    tasks.Add(gpio.WriteValue(GPIO.EN_ANTPWR_BEACON, next.MfVoltage));

                await Task.WhenAll(tasks);
            }

            await PersistentStorage.UpdateAntenna(next);

            return CommandResponse.Succeeded();
        }
    }
}
