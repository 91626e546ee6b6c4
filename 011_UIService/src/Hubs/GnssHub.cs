/*
 * Relays primary and secondary GNSS updates to every connected client as "Gnss" and "SecGnss"
 * events respectively.
 */
using Microsoft.AspNetCore.SignalR;
using Models;

namespace UIService.Hubs
{
    public class GnssHub : Hub
    {
        public void UpdateGnss(Gnss update)
        {
            Clients.All.SendAsync("Gnss", update);
        }

        public void UpdateSecGnss(Gnss update)
        {
            Clients.All.SendAsync("SecGnss", update);
        }
    }
}
