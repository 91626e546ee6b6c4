/*
 * Holds a receiver's identifier, model, version and Lua version, built empty, with just an id, or
 * with all four.
 */
namespace Models
{
    public class RxVersionModel
    {
        public string RxIdentifier { get; set; }
        public string RxModel { get; set; }
        public string RxVersion { get; set; }
        public string RxLuaVersion { get; set; }

        public RxVersionModel() { }
        /// <summary>
        /// The other three strings stay null until they are set.
        /// </summary>
        public RxVersionModel(string id)
        {
            this.RxIdentifier = id;
        }
        public RxVersionModel(string id, string model, string version, string luaVersion)
        {
            this.RxIdentifier = id;
            this.RxModel = model;
            this.RxVersion = version;
            this.RxLuaVersion = luaVersion;
        }
    }
}
