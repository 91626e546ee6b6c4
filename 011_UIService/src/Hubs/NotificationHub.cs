/*
 * Broadcasts configuration notifications to all clients and, while startup is unfinished, first
 * refreshes the shared startup status from the Systems service.
 */
using System.Text.Json;
using IO;
using Microsoft.AspNetCore.SignalR;
using MessageQueue;
using UIService.Utils;
using MessageQueue.Messages;


namespace UIService.Hubs
{
    public class NotificationHub : Hub
    {
        CommonStorage common;
        IRabbitMessageQueue rmq;

        public NotificationHub(CommonStorage storage, IRabbitMessageQueue messageQueue)
        {
            common = storage;
            rmq = messageQueue;
        }
        public void UpdateConfiguration(System.Text.Json.JsonElement update)
        {
            // Until the shared status reports completion, an update without a "StartupStatus"
            // property is dropped rather than broadcast; an update with it triggers a blocking
            // query of up to ten seconds, whose result replaces the status in the singleton
            // CommonStorage.
            if (!common.StartupStatus.Complete)
            {
                // Get StartupStatus from SystemsService
                if (!update.TryGetProperty("StartupStatus", out JsonElement val))
                    return;

                string response = rmq.SendAsync(new Message(MessageDirection.Request, MessageType.GetStartupStatus),
                                                QueueAddress.SystemsQ,
                                                QueueAddress.SystemsEx,
                                                System.TimeSpan.FromSeconds(10)).Result;
                common.StartupStatus = System.Text.Json.JsonSerializer.Deserialize<StartupStatus>(response);
            }

            // Update JSON
            Clients.All.SendAsync("Notification", update);
        }
    }
}
