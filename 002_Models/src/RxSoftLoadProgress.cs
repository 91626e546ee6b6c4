/*
 * Reports the progress of a software load for one receiver, with the upgrade model, the type and
 * the progress held as a string.
 */
using System;

namespace Models
{
    public class RxSoftLoadProgress
    {
        public string RxIdentifier { get; set; }
        public RXMODEL UpgradeModel { get; set; }
        public UPTYPE UpgradeType { get; set; }
        public string Progress { get; set; }
        /// <summary>
        /// Sets all four properties from the arguments unchanged.
        /// </summary>
        public RxSoftLoadProgress(string id, RXMODEL model, UPTYPE type, string progress)
        {
            this.RxIdentifier = id;
            this.UpgradeModel = model;
            this.UpgradeType = type;
            this.Progress = progress;
        }
    }
}
