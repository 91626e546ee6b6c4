/*
 * Reads and writes GPIO pins through per-pin sysfs value files. Disposing an instance writes
 * latchPin true and then false, blocking until both writes finish.
 */
using IO;
using System;
using System.Threading.Tasks;
using SystemsService.IO;

namespace SystemsService.Handlers
{
    public class GPIOHandler : IDisposable
    {
        private int latchPin = 505;

        /// <summary>
        /// Only the exact text "1" reads as true.
        /// </summary>
        public static async Task<bool> ReadValue(GPIO pin) => (await ValueFile.Read(GetPath(pin))) == "1";

        public Task WriteValue(GPIO pin, bool value) => ValueFile.Write(GetPath(pin), value);

        public void Dispose()
        {
            ValueFile.Write(GetPath(latchPin), true).Wait();
            ValueFile.Write(GetPath(latchPin), false).Wait();
        }

        private static string GetPath(GPIO pin) => GetPath((int)pin);

        private static string GetPath(int pin) => $"/sys/class/gpio/gpio{pin}/value";
    }
}
