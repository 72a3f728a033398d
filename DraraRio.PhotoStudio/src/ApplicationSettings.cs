/*
 * Holds three user settings and stores them in the phone's isolated-storage application settings
 * under fixed keys. The first instance constructed becomes the shared S. App constructs one at
 * startup and calls Load on it, then calls Save through S when the app is deactivated or closed.
 * Any later instance runs its constructor but leaves S pointing at the first one.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;

namespace DraraRio.PhotoStudio
{
    public class ApplicationSettings
    {
        private bool settingAutoLevel;
        private bool settingAutoSave;
        private int pSN;
        public bool SettingAutoLevel
        {
            get { return settingAutoLevel; }
            set { settingAutoLevel = value; Verify(); }
        }
        public bool SettingAutoSave
        {
            get { return settingAutoSave; }
            set { settingAutoSave = value; Verify(); }
        }
        public int PSN
        {
            get { return pSN; }
            set { pSN = value; Verify(); }
        }
        public void Load()
        {
            try
            {
                IsolatedStorageSettings isf = IsolatedStorageSettings.ApplicationSettings;
                // A missing key falls back to a default: auto-level and auto-save on, and PSN set
                // to 1. If a cast throws, the properties not yet assigned keep their current
                // values.
                this.SettingAutoLevel = isf.Contains("AUTOLEVEL") ? (bool)isf["AUTOLEVEL"] : true;
                this.SettingAutoSave = isf.Contains("AUTOSAVE") ? (bool)isf["AUTOSAVE"] : true;
                this.PSN = isf.Contains("PICTURESERIALNUMBER") ? (int)isf["PICTURESERIALNUMBER"] : 1;
            }
            catch
            { }
        }
        public void Save()
        {
            try
            {
                IsolatedStorageSettings isf = IsolatedStorageSettings.ApplicationSettings;
                isf["AUTOLEVEL"] = this.SettingAutoLevel;
                isf["AUTOSAVE"] = this.SettingAutoSave;
                isf["PICTURESERIALNUMBER"] = this.PSN;
                // Assigning through the indexer only changes the in-memory dictionary, so this
                // call is what writes it to storage.
                isf.Save();
            }
            catch
            { }
        }
        private void Verify()
        {

        }
        public static ApplicationSettings S;// singleton pattern ...
        public ApplicationSettings()
        {
            if (S != null)
                return;
            S = this;
        }
        /// <summary>
        /// Clears S only when the instance finalized is S itself, not one that never became S.
        /// </summary>
        ~ApplicationSettings()
        {
            if (S == this)
                S = null;
        }
    }
}
