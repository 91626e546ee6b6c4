/*
 * Drives the reset pins of the cards: Reboot writes one card's pin false, waits ResetDuration
 * milliseconds, then writes it true, and StartAll writes all four pins true under one handler.
 */
using System;
using System.Threading.Tasks;
using SystemsService.IO;
using Models;

namespace SystemsService.Handlers
{
	public static class CardHandler
    {
		private const int ResetDuration = 3000; // ms

		public static async Task Reboot(Card card)
		{
			// Any other Card value throws before a pin is touched.
			var pin = card switch
			{
				Card.GNSS1 => GPIO.GNSS1_nRESET_IN,
				Card.GNSS2 => GPIO.GNSS2_nRESET,
				Card.LBAND => GPIO.LBAND_nRESET,
				Card.SBX => GPIO.BEACON_nRESET,
				_ => throw new Exception()
			};

			// Each write gets its own handler, disposed right after, so the disposal pulse follows
			// the low write before the wait and again follows the high write.
			var gpio = new GPIOHandler();
			try
			{
				await gpio.WriteValue(pin, false);
			}
			finally
			{
				gpio?.Dispose();
			}

			await Task.Delay(ResetDuration);

			gpio = new GPIOHandler();
			try
			{
				await gpio.WriteValue(pin, true);
			}
			finally
			{
				gpio?.Dispose();
			}
		}

		public static async Task StartAll()
		{
			using (var gpio = new GPIOHandler())
			{
				await gpio.WriteValue(GPIO.GNSS1_nRESET_IN, true);
				await gpio.WriteValue(GPIO.GNSS2_nRESET, true);
				await gpio.WriteValue(GPIO.LBAND_nRESET, true);
				await gpio.WriteValue(GPIO.BEACON_nRESET, true);
			}
		}
	}
}
