/*
 * Pairs a model identifier with an untyped value under the SetState message type.
 */
using System;
using Models;

namespace MessageQueue.Messages
{
    public struct SetState : IMessage
    {
        public MessageType Type => MessageType.SetState;

        public ModelId Id { get; set; }

        public object Value { get; set; }
    }
}
