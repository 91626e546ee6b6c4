/*
 * Reads the model code as one byte and exposes it as a named enum value.
 */
using System;
using System.ComponentModel;

namespace CalraNo.Messages
{
    public class GetModelMessage : PCADLMessageBase
    {
        public GetModelMessage():base(Command.GetModel, 1)
        {

        }

        /// <summary>
        /// The values are the model codes found in the reply byte. Two codes, 0x07 and 0x0D, share
        /// the same description.
        /// </summary>
        public enum PcadlModelType
        {
            [Description("ADLF (Foundation)")]
            ADLF = 0x07,
            [Description("ADLF (Vantage)")]
            ADLV = 0x09,
            [Description("ADLF (Sentry).")]
            ADLS = 0x0A,
            [Description("ADLF (Vantage Pro)")]
            ADLP = 0x0B,
            [Description("ADLF (Foundation)")]	//VARIANT
            ADLF2 = 0X0D,
            [Description("ADLF (RXO)")]
            ADLO = 0x0E,
            [Description("ADLF (Micro)")]
            ADLM = 0x40,
        };

        public PcadlModelType Model { get; private set; }

        protected override IO.ManagerCommandResponse ParseResponse(ReadOnlySpan<byte> response)
        {
            // The cast does not validate the byte, so an unlisted code becomes an unnamed enum
            // value and still reports success.
            Model = (PcadlModelType)response[0];
            return new IO.ManagerCommandResponse(true, "");
        }
    }
}
