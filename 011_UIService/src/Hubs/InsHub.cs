/*
 * Relays INS data and lever arm calibration updates to every connected client as "InsData" and
 * "LeverArmCalib" events; each send is started but not awaited.
 */
using Microsoft.AspNetCore.SignalR;
using MessageQueue.Messages;
using MessageQueue;
using IO;
using System.Text.Json;
using Models;
using JsonDocument = System.Text.Json.JsonDocument;

namespace UIService.Hubs
{
    public class InsHub : Hub
    {
        public void UpdateIns(INS ins)
        {
            Clients.All.SendAsync("InsData", ins);
        }
        public void UpdateLeverArmCalib(LeverArm leverArm)
        {
            Clients.All.SendAsync("LeverArmCalib", leverArm);
        }
    }
}
