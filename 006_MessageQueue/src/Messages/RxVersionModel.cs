/*
 * Holds version details keyed by RxIdentifier: model, version and Lua version strings. The id-only
 * constructor leaves the three details null, and the empty one leaves all four null.
 */
namespace MessageQueue.Messages
{
    public class RxVersionModel
    {
        public string RxIdentifier { get; set; }
        public string RxModel { get; set; }
        public string RxVersion { get; set; }
        public string RxLuaVersion { get; set; }

        public RxVersionModel() { }

        public RxVersionModel(string id)
        {
            RxIdentifier = id;
        }

        public RxVersionModel(string id, string model, string version, string luaVersion)
        {
            RxIdentifier = id;
            RxModel = model;
            RxVersion = version;
            RxLuaVersion = luaVersion;
        }
    }
}
