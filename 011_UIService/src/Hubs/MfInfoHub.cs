/*
 * Relays MfInfo and UHF status updates to every connected client as "MfInfo" and "UhfInfo" events;
 * the hub keeps no state and does not check the payload.
 */
using Microsoft.AspNetCore.SignalR;
using MessageQueue;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IO;
using Models;
using System.Text.Json;
using MessageQueue.Messages;

namespace UIService.Hubs
{
    public class MfInfoHub : Hub
    {
        public void UpdateMfInfo(MfInfo update)
        {
            Clients.All.SendAsync("MfInfo", update);
        }

        public void UpdateUhfInfo(UHFStatus update)
        {
            Clients.All.SendAsync("UhfInfo", update);
        }
    }
}
