/*
 * Describes an upgrade request for one RxIdentifier: model, upgrade type, version, file path and a
 * validation override flag. The empty constructor leaves every field at its default so the setters
 * can fill it; it is not an IMessage.
 */
namespace MessageQueue.Messages
{
    public class RxUpgrade
    {

        public string RxIdentifier { get; set; }
        public Models.RXMODEL UpgradeModel { get; set; }
        public Models.UPTYPE UpgradeType { get; set; }
        public string UpgradeVersion { get; set; }
        public string UpgradePathname { get; set; }
        public bool ValidationOverride { get; set; }

        public RxUpgrade() { }

        public RxUpgrade(string id, Models.RXMODEL model, Models.UPTYPE type, string version, string path, bool validationOverride)
        {
            RxIdentifier = id;
            UpgradeModel = model;
            UpgradeType = type;
            UpgradeVersion = version;
            UpgradePathname = path;
            ValidationOverride = validationOverride;
        }
    }
}
