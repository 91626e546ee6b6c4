/*
 * Relays interference status messages and PsdSample values to every connected client as
 * "InterferenceStatus" and "InterferencePsdSample" events, one event per call.
 */
using Microsoft.AspNetCore.SignalR;
using Models;

namespace UIService.Hubs
{
    public class InterferenceHub : Hub
    {
        public void UpdateInterferenceStatus(InterferenceStatus updateMsg)
        {
            Clients.All.SendAsync("InterferenceStatus", updateMsg);
        }

        public void UpdateInterferencePsdSample(PsdSample updateMsg)
        {
            Clients.All.SendAsync("InterferencePsdSample", updateMsg);
        }
    }
}
