/*
 * Relays primary and secondary position updates to every connected client as "Position" and
 * "SecPosition" events.
 */
using Microsoft.AspNetCore.SignalR;
using Models;

namespace UIService.Hubs
{
    public class PositionHub : Hub
    {
        public void UpdatePosition(Position update)
        {
            Clients.All.SendAsync("Position", update);
        }

        public void UpdateSecPosition(Position update)
        {
            Clients.All.SendAsync("SecPosition", update);
        }
    }
}
