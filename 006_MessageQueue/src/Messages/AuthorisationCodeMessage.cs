/*
 * Carries an authorisation code string as a queue message with a fixed Type, built either from a
 * code or by parsing a JSON body.
 */
using System;
using RabbitMQ.Client;
using MessageQueue;
using System.Text.Json;

namespace MessageQueue.Messages {
    public struct AuthorisationCodeMessage : IMessage {
        public MessageType Type => MessageType.AuthorisationCode;
        public string AuthorisationCode { get; set; }

        /// <summary>
        /// Deserializes into a temporary copy and keeps only AuthorisationCode.
        /// </summary>
        public AuthorisationCodeMessage(byte[] message) {
            AuthorisationCodeMessage temp = JsonSerializer.Deserialize<AuthorisationCodeMessage>(MessageQueue.TextEncoding.GetString(message));
            this.AuthorisationCode = temp.AuthorisationCode;
        }

        public AuthorisationCodeMessage(string code) {
            AuthorisationCode = code;
        }
    }
}
