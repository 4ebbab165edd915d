/*
 * Plain data record holding a name, input and output folder paths and an output-settings GUID
 * string; Name returns the name field.
 */
namespace MelbeNor.Logic.Settings.Data
{
    public class Hotfolder
    {
        public string name;
        public string inputFolder;
        public string outputFolder;
        public string outputSettingsGuid;

        public virtual string Name
        {
            get
            {
                return name;
            }
        }
    }
}
