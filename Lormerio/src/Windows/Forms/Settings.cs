/*
 * Stores named Setting objects in a Hashtable keyed by string, setting each Setting's Name to the
 * key it is stored under.
 */
using System.Collections;

namespace Lormerio.Windows.Forms
{
    public class Settings
    {
        private Hashtable settings;

        public Settings()
        {
            settings = new Hashtable();
        }

        public ICollection Keys
        {
            get { return settings.Keys; }
        }

        public Setting this[string key]
        {
            get
            {
                // A key never stored gives null.
                return (Setting)settings[key];
            }
            set
            {
                settings[key] = value;
                value.Name = key;
            }
        }

        public Setting GetSetting ( string key, object defaultvalue )
        {
            // Only the first call for a key uses defaultvalue; later calls return that same stored
            // Setting whatever default they pass.
            if (settings[key] == null)
            {
                settings[key] = new Setting(defaultvalue, null, null);
                (( Setting )settings[key]).Name = key;
            }
            return( Setting )settings[key];
        }
    }
}
