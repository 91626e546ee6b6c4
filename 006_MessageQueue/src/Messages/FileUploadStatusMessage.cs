/*
 * Message reporting an upload's FileUploadStatus together with a file size in a fixed Type. It is
 * built from both values or parsed from a JSON body through MessageQueue.Decode.
 */
using System;
using RabbitMQ.Client;
using MessageQueue;
using Models;
using System.Text.Json;

namespace MessageQueue.Messages {

    public struct FileUploadStatusMessage : IMessage {
        /// <summary>
        /// readonly lets the getter be called on a readonly instance of the struct without a
        /// defensive copy.
        /// </summary>
        public readonly MessageType Type => MessageType.FileUploadStatus;
        public FileUploadStatus FileUploadStatus { get; set; }
        public long FileSize { get; set; }

        public FileUploadStatusMessage(byte[] message) {
            FileUploadStatusMessage temp = MessageQueue.Decode<FileUploadStatusMessage>(message);
            this.FileUploadStatus = temp.FileUploadStatus;
            this.FileSize = temp.FileSize;
        }

        public FileUploadStatusMessage(FileUploadStatus status, long size) {
            FileUploadStatus = status;
            FileSize = size;
        }
    }
}
