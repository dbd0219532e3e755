/*
 * Describes one mod and is serialized to and from Mod.config with Newtonsoft.Json. Fields marked
 * JsonIgnore exist only at runtime: they are filled in after loading and left out when the object
 * is written back.
 */
using Newtonsoft.Json;
using System;

namespace Fenratro.Mod {
    public class ModInfo {
        /// <summary>
        /// Starting Id for a new ModInfo. GetMods discards a deserialized config whose Id is null,
        /// so an explicit null in the JSON rejects the mod.
        /// </summary>
        public const string DefaultId = "J2";
        public const string FileName = "Mod.config";

        public ulong UID;
        public string Id = DefaultId;
        public string Name = GameConfig.DefaultModName;
        public string Version = string.Empty;
        public string Author = string.Empty;
        public string Description = string.Empty;
        [JsonIgnore]
        public string FolderPath = string.Empty;
        [JsonIgnore]
        public string RemoteVersion = string.Empty;
        [JsonIgnore]
        public ModState State;
        [JsonIgnore]
        public bool IsEditable = false;

        /// <summary>
        /// Meant for logs. Author, State and IsEditable are not included in the text.
        /// </summary>
        public override string ToString() {
            return string.Format("UID = {0}, Id = {1}, Name = {2}, Ver = {3}, RemoteVer = {4}, Desc = {5}, Folder = {6}", UID, Id, Name, Version, RemoteVersion, Description, FolderPath);
        }
    }

}
