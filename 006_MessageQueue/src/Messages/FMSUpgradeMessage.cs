/*
 * Carries an upgrade-related queue message: a MessageType plus one payload, which is an upgrade
 * list, a version model or a soft-load progress record. Each constructor sets the kind and at most
 * one payload. SetMessage decodes ASCII JSON bytes into a temporary instance and copies only the
 * payload matching the given kind. GetType then reports the stored kind.
 */
using Models;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace MessageQueue.Messages
{
    public class FMSUpgradeMessage : IMessage
    {
        public MessageType Type { get; set; }
        public List<RxUpgrade> UpgradeList { get; set; }
        public RxVersionModel RxVrsnModel { get; set; }
        public RxSoftLoadProgress RxSlProgress { get; set; }
        /// <summary>
        /// No constructor sets Command or Commands, and SetMessage never copies them.
        /// </summary>
        public string Command { get; set; }
        public List<string> Commands { get; set; }

        /// <summary>
        /// JsonSerializer in SetMessage builds its temporary instance through this parameterless
        /// constructor.
        /// </summary>
        public FMSUpgradeMessage()
        {
        }
        public FMSUpgradeMessage(MessageType type)
        {
            this.Type = type;
        }

        public FMSUpgradeMessage(MessageType type, List<RxUpgrade> list)
        {
            this.Type = type;
            UpgradeList = list;
        }

        public FMSUpgradeMessage(MessageType type, RxVersionModel rvm)
        {
            this.Type = type;
            RxVrsnModel = rvm;
        }

        public FMSUpgradeMessage(MessageType type, RxSoftLoadProgress rsp)
        {
            this.Type = type;
            RxSlProgress = rsp;
        }

        public void SetMessage(MessageType type, byte[] message)
        {
            Type = type;
            // Bytes above 127 decode as '?' under ASCII, so non-ASCII text in the JSON is altered
            // before parsing.
            var fmsUpgradeMessage = (FMSUpgradeMessage)JsonSerializer.Deserialize(Encoding.ASCII.GetString(message),typeof(FMSUpgradeMessage));
            
            // The type argument, not the JSON's Type, picks what is kept: UpgradeList, RxVrsnModel
            // or RxSlProgress. Other kinds leave every payload field unset.
            switch (type)
            {
                case MessageType.FMSUpgradeRequest:
                    UpgradeList = fmsUpgradeMessage.UpgradeList; break;
                case MessageType.FMSVersionResponse:
                    RxVrsnModel = fmsUpgradeMessage.RxVrsnModel; break;
                case MessageType.FMSUpgradeProgress:
                    RxSlProgress = fmsUpgradeMessage.RxSlProgress; break;
            }
        }

        /// <summary>
        /// The byte argument is ignored, so this returns whatever a constructor or SetMessage last
        /// stored.
        /// </summary>
        public MessageType GetType(byte[] message)
        {
            return this.Type;
        }

    }
}
