using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MessageQueue.Messages;
using MessageQueue.SignalR;
using Models;

namespace MessageQueue {
    /// <summary>
    /// Class in charge for holding state for a specific model and config.
    /// This handles updates from the hub and the Update function in FMS
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ConfigState<T> where T : IEquatable<T> {
        private readonly Func<T, T, Task<CommandResponse>> OnUpdate;
        private readonly IHubClient notifyClient;
        
        public ConfigState(T initial, ModelId model, Func<T, T, Task<CommandResponse>> onUpdate, IHubClient notifyHubClient) {
            State = initial;
            ModelId = model;
            OnUpdate = onUpdate;
            notifyClient = notifyHubClient;
        }

        /// <summary>
        /// The last known: configuration value
        /// </summary>
        public T State { get; private set; }
        /// <summary>
        /// The Model this refers to
        /// </summary>
        public ModelId ModelId { get; private set; }

        /// <summary>
        /// Trys to update the device, if successfull update local state
        /// </summary>
        /// <param name="newValue"></param>
        /// <returns>The result of the device update</returns>
        public async Task<CommandResponse> Update(T newValue) {
            //Nothing to do if the value is the same
            if (State.Equals(newValue)) return CommandResponse.UpToDate();

            // The callback receives the new value first and the current state second; State is
            // left unchanged when the device update fails.
            var resp = await OnUpdate(newValue, State);
            if (resp.Success) {
                // DoUpdate is async void, so this returns before the hub push finishes; State is
                // already set on return.
                DoUpdate(newValue);
            }
            return resp;
        }
        /// <summary>
        /// Same as Update but skips the equality check, so the device update and hub push run even
        /// when the value is unchanged.
        /// </summary>
        public async Task<CommandResponse> ForceUpdate(T newValue) {
            var resp = await OnUpdate(newValue, State);
            if (resp.Success) DoUpdate(newValue);
            return resp;
        }
        /// <summary>
        /// Updates the device and local state only; the WebUI hub is not told of the change.
        /// </summary>
        public async Task<CommandResponse> UpdateQuiet(T newValue) {
            var resp = await OnUpdate(newValue, State);
            if (resp.Success) {
                State = newValue;
            }
            return resp;
        }
        /// <summary>
        /// Directly sets the state of this model in the WebUI. The hub is only
        /// updated when the value differs from the current state
        /// </summary>
        /// <param name="newValue">Value to set</param>
        /// <returns>True if Hub value updated</returns>
        public bool Force(T newValue) {
            //Nothing to do if the value is the same
            if (State.Equals(newValue)) return false;

            // Only local state and the hub change here; OnUpdate is not called, so the device is
            // not touched.
            DoUpdate(newValue);
            return true;
        }

        /// <summary>
        /// Updates the state locally but does not push an update to the WebUI Hub
        /// </summary>
        /// <param name="newValue">New state of the config</param>
        public void ForceQuiet(T newValue) {
            // Neither the device nor the hub is touched, and no equality check is made.
            State = newValue;
        }

        /// <summary>
        /// Update localy and notify WebUI hub
        /// </summary>
        /// <param name="newValue">New state of the config</param>
        private async void DoUpdate(T newValue) {
            // State is set before the send, so the hub always receives the new value even if
            // sending fails.
            State = newValue;
            //Sending can throw exceptions if the hub is not connected
            try {
                // The payload is a one-entry map from the model name to the value, e.g. {"X":
                // value} for ModelId X.
                await notifyClient.Send("UpdateConfiguration", new Dictionary<string, T>()
                {
                    { ModelId.ToString(), State }
                });
            } catch (Exception) {
            }
        }
    }
}
