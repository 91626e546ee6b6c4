/*
 * Holds a load-progress record, an RxIdentifier, an RXMODEL, an UPTYPE and a Progress string, all
 * set by its one constructor; it does not implement IMessage.
 */
namespace MessageQueue.Messages
{
    public class RxSoftLoadProgress
    {
        public string RxIdentifier { get; set; }
        public Models.RXMODEL UpgradeModel { get; set; }
        public Models.UPTYPE UpgradeType { get; set; }
        public string Progress { get; set; }

        public RxSoftLoadProgress(string id, Models.RXMODEL model, Models.UPTYPE type, string progress)
        {
            RxIdentifier = id;
            UpgradeModel = model;
            UpgradeType = type;
            Progress = progress;
        }
    }
}
