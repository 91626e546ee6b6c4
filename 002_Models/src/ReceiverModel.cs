/*
 * Describes a receiver's identifier, model, version, Lua script, PSN and capability flags,
 * identified as the ReceiverModel model. A default constructor, a copy constructor and
 * field-by-field equality let callers snapshot one instance and compare it with another.
 */
using System;

namespace Models
{
    public class ReceiverModel : IModel, IEquatable<ReceiverModel>
    {
        public ModelId Id => ModelId.ReceiverModel;

        public string RxIdentifier { get; set; }
        public string RxModel { get; set; }
        public string RxVersion { get; set; }
        public string RxLuaScript { get; set; }
        public string RxPSN { get; set; }
        public bool SpanModel { get; set; }
        public bool LbandOnly { get; set; }
        public bool HeadingModel { get; set; }

        public ReceiverModel()
        {
            // Empty strings keep Equals from calling a method on null when this instance is
            // freshly built.
            RxIdentifier = string.Empty;
            RxModel = string.Empty;
            RxVersion = string.Empty;
            RxLuaScript = string.Empty;
            RxPSN = string.Empty;
            SpanModel = false;
            LbandOnly = false;
            HeadingModel = false;
        }

        /// <summary>
        /// Copies every field; strings are immutable, so the copy stays independent of the source.
        /// </summary>
        public ReceiverModel(ReceiverModel model)
        {
            RxIdentifier = model.RxIdentifier;
            RxModel = model.RxModel;
            RxVersion = model.RxVersion;
            RxLuaScript = model.RxLuaScript;
            RxPSN = model.RxPSN;
            SpanModel = model.SpanModel;
            LbandOnly = model.LbandOnly;
            HeadingModel = model.HeadingModel;
        }

        public bool Equals(ReceiverModel model)
        {
            if (model == null)
            {
                return false;
            }

            // string.Equals(string) compares ordinally and case-sensitively, so "abc" and "ABC"
            // differ; a null string on the argument's side just gives false.
            return RxIdentifier.Equals(model.RxIdentifier)
                && RxModel.Equals(model.RxModel)
                && RxVersion.Equals(model.RxVersion)
                && RxLuaScript.Equals(model.RxLuaScript)
                && RxPSN.Equals(model.RxPSN)
                && SpanModel.Equals(model.SpanModel)
                && LbandOnly.Equals(model.LbandOnly)
                && HeadingModel.Equals(model.HeadingModel);
        }
    }
}
