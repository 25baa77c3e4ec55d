/*
 * Keeps application settings as key/value pairs in an XML file beside the executable. The file is
 * loaded on the first GetValue or SetValue call. After that all work is done on the in-memory
 * SettingsList, and everything is written back only when Save is called. SettingsList is the shape
 * XmlSerializer reads and writes: one Data element per SettingsData, with key and value
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace brariZa
{
    namespace Misc
     {
        /// <summary>
        /// Allgemeine Settings der Anwendung
        /// </summary>
        public static class Settings
        {
            #region Declarations

            /// <summary>
            /// Shared in-memory copy of all settings; Load replaces it, and Save writes it out
            /// whole.
            /// </summary>
            static SettingsList s = new SettingsList();
            /// <summary>
            /// Set after any Load that doesn't throw, even when no file exists, so a missing file
            /// isn't probed again; a failed read leaves it false and the next access tries again.
            /// </summary>
            static bool Loaded = false;
            /// <summary>
            /// Set by SetValue; Save neither checks nor clears it.
            /// </summary>
            static bool changed = false;
            static string LocalFilename = mcTools.ExecutablePath + Chars.htmlmcSettings_xml;

            #endregion

            #region Properties

            /// <summary>
            /// Einstellungen geändert
            /// </summary>
            public static bool Changed
            {
                get
                {
                    return changed;
                }
                set
                {
                    changed = value;
                }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Einstellungen aus der LocalFilename laden
            /// </summary>
            public static void Load()
            {
                // Without a file, the current list, empty at start, stays in use.
                if (File.Exists(LocalFilename) == true)
                {
                    XmlSerializer xmls = new XmlSerializer(typeof(SettingsList));
                    // Replaces the whole in-memory list, so unsaved changes are lost if Load is
                    // called again. The file is closed also when it can't be read.
                    using (TextReader tr = new StreamReader(LocalFilename))
                        s = (SettingsList)xmls.Deserialize(tr);
                }
                Loaded = true;
            }

            /// <summary>
            /// Einstellungen speichern
            /// </summary>
            public static void Save()
            {
                XmlSerializer xmls = new XmlSerializer(typeof(SettingsList));
                // The file is overwritten on each call, whether or not Changed is set.
                using (TextWriter tw = new StreamWriter(LocalFilename))
                    xmls.Serialize(tw, s);
            }

            /// <summary>
            /// Einen bestimmten Settings-Eintrag setzen
            /// </summary>
            /// <param name="key">Einstellungsschlüssel</param>
            /// <param name="value">Wert des Einstellungsschlüssels</param>
            public static void SetValue(string key, string value)
            {
                if (Loaded == false)
                {
                    Load();
                }

                bool exists = false;
                // Items returns a new array, but the SettingsData objects in it are shared with
                // the list, so changing dat.value updates the stored entry; every entry with the
                // key is changed, so duplicates read from the file stay equal.
                foreach (SettingsList.SettingsData dat in s.Items)
                {
                    if (dat.key == key)
                    {
                        dat.value = value;
                        exists = true;
                    }
                }

                if (exists == false)
                {
                    // A new key is appended at the end and exists only in memory until Save.
                    s.AddItem(new SettingsList.SettingsData(key, value));
                }

                changed = true;
            }

            /// <summary>
            /// Einen bestimmten Settings-Eintrag abfragen
            /// </summary>
            /// <param name="key">Einstellungsschlüssel</param>
            /// <param name="defaultValue">Standard-Wert, falls der Einstellungsschlüssel nicht gefunden wurde.</param>
            /// <returns></returns>
            public static string GetValue(string key, string defaultValue)
            {
                if (Loaded == false)
                {
                    Load();
                }

                string retVal = defaultValue;

                // The first entry with the key wins; a missing key returns defaultValue, e.g.
                // GetValue("x", "1") gives "1" until "x" is set.
                foreach (SettingsList.SettingsData dat in s.Items)
                {
                    if (dat.key == key)
                    {
                        retVal = dat.value;
                        break;
                    }
                }

                return retVal;
            }

            #endregion
        }

        /// <summary>
        /// Einstellungen
        /// </summary>
        [XmlRoot("Settings")]
        public class SettingsList
        {
            private List<SettingsData> _item = new List<SettingsData>();

            [XmlElement("Data")]
            public SettingsData[] Items
            {
                get
                {
                    // A copy of the list, so callers can't add or remove entries through it, only
                    // change the shared objects.
                    SettingsData[] p = new SettingsData[_item.Count];
                    _item.CopyTo(p);
                    return p;
                }
                set
                {
                    // A null array leaves the current entries as they are.
                    if (value == null)
                    {
                        return;
                    }
                    SettingsData[] p = (SettingsData[])value;
                    _item.Clear();
                    foreach (SettingsData item in p)
                    {
                        _item.Add(item);
                    }
                }
            }

            /// <summary>
            /// Zu den Einstellungen hinzufügen
            /// </summary>
            /// <param name="item"></param>
            public void AddItem(SettingsData item)
            {
                _item.Add(item);
            }

            /// <summary>
            /// Datenobjekt
            /// </summary>
            public class SettingsData
            {
                [XmlAttribute("key")]
                public string key;
                [XmlAttribute("value")]
                public string value;

                /// <summary>
                /// XmlSerializer needs this parameterless constructor to create entries while
                /// reading.
                /// </summary>
                public SettingsData()
                {
                }

                /// <summary>
                /// Erstellen eines Datenobjekts mit Initialisierung
                /// </summary>
                /// <param name="Key">key</param>
                /// <param name="Value">value</param>
                public SettingsData(string Key, string Value)
                {
                    key = Key;
                    value = Value;
                }

            }
        }
    }
}
