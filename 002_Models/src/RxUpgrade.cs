/*
 * Describes an upgrade request for one receiver: the model, type, version, file path and a
 * validation override flag.
 */
namespace Models
{
    public class RxUpgrade
    {
        public string RxIdentifier { get; set; }
        public RXMODEL UpgradeModel { get; set; }
        public UPTYPE UpgradeType { get; set; }
        public string UpgradeVersion { get; set; }
        public string UpgradePathname { get; set; }
        public bool ValidationOverride { get; set; }

        /// <summary>
        /// Leaves every property at its default: null strings, a false override and zero-valued
        /// enums.
        /// </summary>
        public RxUpgrade() { }
        public RxUpgrade(string id, RXMODEL model, UPTYPE type, string version, string path, bool validationOverride)
        {
            this.RxIdentifier = id;
            this.UpgradeModel = model;
            this.UpgradeType = type;
            this.UpgradeVersion = version;
            this.UpgradePathname = path;
            this.ValidationOverride = validationOverride;
        }
    }
}
