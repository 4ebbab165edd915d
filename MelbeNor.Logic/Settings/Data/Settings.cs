/*
 * Holds all user settings: the size and DPI catalogues, the hotfolders and the output profiles,
 * keyed by generated GUID strings. current loads one shared instance on first access, either from
 * encrypted user storage or as fresh defaults. Save writes it back as indented JSON with enums
 * written as names. A backup writes the same JSON to a plain file, and a restore copies every
 * section from such a file into this instance and then saves it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MelbeNor.Logic.Helpers;
using MelbeNor.Logic.Settings.Data.CustomizableValues;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MelbeNor.Logic.Settings.Data
{
    public class Settings
    {
        public PhotoDimensions photoDimensions = new PhotoDimensions();
        public PaperDimensions paperDimensions = new PaperDimensions();
        public MinPhotoDpis minPhotoDpis = new MinPhotoDpis();
        public TargetPhotoDpis targetPhotoDpis = new TargetPhotoDpis();

        public BindingList<Hotfolder> hotfolders = new BindingList<Hotfolder>();
        /// <summary>
        /// Every AddOutput call creates a new key, so two identical profiles still get separate
        /// entries.
        /// </summary>
        public Dictionary<string, Output> outputs = new Dictionary<string, Output>();

        private static Settings _current;

        public virtual string AddOutput(Output o)
        {
            string guid = Guid.NewGuid().ToString();
            outputs.Add(guid, o);
            return guid;
        }

        public virtual void RemoveOutput(string guid)
        {
            outputs.Remove(guid);
        }

        /// <summary>
        /// Matches by reference, because Output defines no equality; a profile that isn't stored
        /// yields null, the key of the default pair.
        /// </summary>
        public virtual string GetOuptutGuid(Output o)
        {
            return outputs.FirstOrDefault(x => x.Value == o).Key;
        }

        public static Settings current
        {
            get
            {
                if (_current == null) 
                {
                    _current = Load();
                }
                return _current;
            }
        }

        private string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented, new StringEnumConverter());
        }

        private static Settings Deserialize(string serialized)
        {
            return (Settings)JsonConvert.DeserializeObject(serialized, typeof(Settings));
        }

        private static Settings Load()
        {
            string fileContent = EncryptedUserStorage.LoadFile("settings");
            // When no file is stored, the field initialisers supply the defaults.
            if (fileContent != null)
            {
                return Deserialize(fileContent);
            }
            else
            {
                return new Settings();
            }
        }

        public virtual void Save()
        {
            string fileContent = Serialize();
            EncryptedUserStorage.SaveFile("settings", fileContent);
        }

        /// <summary>
        /// The file is read and parsed before any field is touched, so a missing or malformed file
        /// throws and leaves this instance as it was; on success every section is replaced and
        /// persisted at once.
        /// </summary>
        public virtual void UpdateFromBackup(string filePath)
        {
            Settings fromBackup = Deserialize(System.IO.File.ReadAllText(filePath));
            hotfolders = fromBackup.hotfolders;
            outputs = fromBackup.outputs;
            photoDimensions = fromBackup.photoDimensions;
            paperDimensions = fromBackup.paperDimensions;
            minPhotoDpis = fromBackup.minPhotoDpis;
            targetPhotoDpis = fromBackup.targetPhotoDpis;
            Save();
        }

        public virtual void SaveToBackup(string filePath)
        {
            string fileContent = Serialize();
            System.IO.File.WriteAllText(filePath, fileContent);
        }
    }
}
