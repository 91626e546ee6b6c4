/*
 * Every five seconds, writes the Unix time in seconds to a heartbeat file; it never returns.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Models;

namespace IO
{
    public static class StaticUtils
    {
        public static void Heartbeat(object customName)
        { 
            // The default name is the lowercased entry assembly file name without its extension,
            // e.g. /opt/App/Foo.dll gives foo; only a string argument replaces it.
            string heartbeatName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location.ToLower());
            if (customName is string) 
                heartbeatName = customName.ToString();
            while (true) 
            {
                File.WriteAllText("/apps/heartbeat/" + heartbeatName + ".heartbeat", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()); // update heartbeat timestamp
                Thread.Sleep(TimeSpan.FromSeconds(5));
            }
        }
    }
}
