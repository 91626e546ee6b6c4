/*
 * Broadcasts arrays of tracked L-band beams to all connected clients under one of three event
 * names, chosen by which method the caller invokes: primary, secondary, or the plain "LBandBeams"
 * event.
 */
using Microsoft.AspNetCore.SignalR;
using Models;

namespace UIService.Hubs
{
    public class LBandHub : Hub
    {
        public void UpdateLbandSecondary(TrackedBeam[] update)
        {
            Clients.All.SendAsync("LBandBeams_Secondary", update);
        }

        public void UpdateLbandPrimary(TrackedBeam[] update)
        {
            Clients.All.SendAsync("LBandBeams_Primary", update);
        }

        public void SendUpdate(TrackedBeam[] update)
        {
            Clients.All.SendAsync("LBandBeams", update);
        }
    }
}
