/*
 * Rebroadcasts each corrections update a caller sends to every connected client as a "Corrections"
 * event.
 */
using Microsoft.AspNetCore.SignalR;
using Models;

namespace UIService.Hubs
{
    public class CorrectionsHub : Hub
    {
        public void UpdateCorrections(Corrections update)
        {
            Clients.All.SendAsync("Corrections", update);
        }
    }
}
