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
    public class ConfigMultiState<T, K> where T : IEquatable<T> {
        /// <summary>
        /// Derives the identity of an item; items sharing a key are treated as the same entry, and
        /// only the first match is ever found.
        /// </summary>
        private readonly Func<T, K> GetKey;
        private readonly Func<T, T, Task<CommandResponse>> OnUpdate;
        private readonly IHubClient notifyClient;

        /// <summary>
        /// The initial items are copied into a new list, so later changes to the caller's
        /// collection do not affect State.
        /// </summary>
        public ConfigMultiState(IEnumerable<T> initial, ModelId model, Func<T, K> getKey, Func<T, T, Task<CommandResponse>> onUpdate, IHubClient notifyHubClient) {
            State = new List<T>(initial);
            ModelId = model;
            OnUpdate = onUpdate;
            notifyClient = notifyHubClient;
            GetKey = getKey;
        }
        public async Task<CommandResponse> Update(T newValue) {
            // Values are matched to existing entries by key; Update never adds a new entry.
            int index = GetIndex(GetKey(newValue));
            if (index == -1) return CommandResponse.Failed("Can not match value with any current state");
            //Nothing to do if the value is the same
            if (State[index].Equals(newValue)) return CommandResponse.UpToDate();

            // The callback receives the new item first and the old item with the same key second.
            var resp = await OnUpdate(newValue, State[index]);
            if(resp.Success) {
                State[index] = newValue;
                // The whole list is pushed to the hub, not just the changed entry.
                SendUpdate();
            }
            return resp;
        }
        /// <summary>
        /// Same as Update but the hub is not notified.
        /// </summary>
        public async Task<CommandResponse> UpdateQuiet(T newValue) {
            int index = GetIndex(GetKey(newValue));
            if (index == -1) return CommandResponse.Failed("Can not match value with any current state");
            //Nothing to do if the value is the same
            if (State[index].Equals(newValue)) return CommandResponse.UpToDate();

            var resp = await OnUpdate(newValue, State[index]);
            if(resp.Success) {
                State[index] = newValue;
            }
            return resp;
        }

        /// <summary>
        /// Directly sets the state of this model in the WebUI. Unknown values are added;
        /// the hub is only updated when the state changes
        /// </summary>
        /// <param name="newValue">Value to set</param>
        public void Force(T newValue) {
            // Force never calls OnUpdate, so the device is not touched.
            int index = GetIndex(GetKey(newValue));
            if(index == -1) {
                State.Add(newValue);
                SendUpdate();
                return;
            }
            //Nothing to do if the value is the same
            if (State[index].Equals(newValue)) return;

            State[index] = newValue;
            SendUpdate();
        }

        /// <summary>
        /// Replaces the whole list; order matters, so the same items in a different order count as
        /// a change and trigger a push.
        /// </summary>
        public void Force(IEnumerable<T> newValues) {
            //Nothing to do if the list is the same
            if(State.SequenceEqual(newValues)) return;
            // newValues is enumerated twice, once by SequenceEqual and once here, so it should be
            // a collection that yields the same items each time.
            State.Clear();
            State.AddRange(newValues);
            SendUpdate();
        }

        public bool Contains(K key) {
            return GetIndex(key) != -1;
        }
        /// <summary>
        /// The Model this refers to
        /// </summary>
        public ModelId ModelId { get; private set; }
        /// <summary>
        /// Returned list is the live state; callers that modify it bypass change detection and hub
        /// notification.
        /// </summary>
        public List<T> State { get; private set; }

        public T Get(K key) {
            int index = GetIndex(key);
            // Throws rather than returning default when the key is absent; check with Contains
            // first.
            if(index == -1) throw new KeyNotFoundException("Could not find "+key.ToString());
            return State[index];
        }

        private int GetIndex(K key) {
            // Linear scan, so lookups cost O(n) per call.
            return State.FindIndex(item => EqualityComparer<K>.Default.Equals(GetKey(item), key));
        }
        /// <summary>
        /// Notify WebUI hub of the current state
        /// </summary>
        private async void SendUpdate() {
            //Sending can throw exceptions if the hub is not connected
            try {
                // The live list is sent as the payload, so the whole state is sent on every
                // change.
                await notifyClient.Send("UpdateConfiguration", new Dictionary<string, List<T>>()
                {
                    { ModelId.ToString(), State }
                });
            } catch (Exception) {
            }
        }
    }
}
