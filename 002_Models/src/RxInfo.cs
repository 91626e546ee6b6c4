using System.Collections.Generic;
using System.Linq;

namespace Models
{
    /// <summary>
    /// Value model identified by ModelId.RxInfo; equality compares every field, including both
    /// lists element by element and in order.
    /// </summary>
    public class RxInfo : IModel, System.IEquatable<RxInfo>
    {
        public ModelId Id
        {
            get { return ModelId.RxInfo; }
        }

        public RxOperatingMode OpMode { get; set; }

        public uint SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the GNSS constellations supported by the receiver
        /// </summary>
        public List<Constellation> GNSSServices { get; set; }

        /// <summary>
        /// Gets or sets the GNSS constellations the receiver can subscribe to
        /// </summary>
        public List<string> Subscriptions { get; set; }

        /// <summary>
        /// Gets or sets whether it is a WelteRex Span model or not
        /// </summary>
        public bool SpanModel { get; set; }

        /// <summary>
        /// Gets or sets whether the model is L-Band only or not
        /// </summary>
        public bool LbandOnly { get; set; }

        /// <summary>
        /// Gets or sets whether the model supports GPS Heading or not
        /// </summary>
        public bool HeadingModel { get; set; }

        /// <summary>
        /// A fresh instance never has null lists, so Equals can compare two default-constructed
        /// objects directly.
        /// </summary>
        public RxInfo() : base()
        {
            SerialNumber = 0;
            OpMode = RxOperatingMode.UNASSIGNED;
            SpanModel = false;
            LbandOnly = false;
            HeadingModel = false;
            GNSSServices = new List<Constellation>();
            Subscriptions = new List<string>();
        }

        /// <summary>
        /// Copy constructor: the lists are copied into new List instances, so later edits to the
        /// copy do not change the source.
        /// </summary>
        public RxInfo(RxInfo other) : base()
        {
            OpMode = other.OpMode;
            SerialNumber = other.SerialNumber;
            SpanModel = other.SpanModel;
            LbandOnly = other.LbandOnly;
            HeadingModel = other.HeadingModel;
            // A null list in the source stays null here, and Equals would then throw in
            // SequenceEqual when compared against it.
            if (other.GNSSServices != null)
            {
                GNSSServices = new List<Constellation>(other.GNSSServices);
            }
            if (other.Subscriptions != null)
            {
                Subscriptions = new List<string>(other.Subscriptions);
            }
        }

        public bool Equals(RxInfo other)
        {
            if (other == null)
                return false;

            return (SerialNumber == other.SerialNumber)
              && (OpMode == other.OpMode)
              && (SpanModel == other.SpanModel)
              && (LbandOnly == other.LbandOnly)
              && (HeadingModel == other.HeadingModel)
              && (Enumerable.SequenceEqual(GNSSServices, other.GNSSServices))
              && (Enumerable.SequenceEqual(Subscriptions, other.Subscriptions));
        }
    }
}
