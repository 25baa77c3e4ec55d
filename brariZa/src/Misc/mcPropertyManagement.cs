using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;

namespace brariZa.Misc
{
    /// <summary>
    /// Reads a UTF-8 .properties file: one key=value a line, lines starting with # are comments.
    /// </summary>
    public class mcPropertyManagement
    {
        private Hashtable values = new Hashtable();
        private string filename = string.Empty;

        /// <summary>
        /// The file loaded last.
        /// </summary>
        public string Filename
        {
            get { return filename; }
        }

        /// <summary>
        /// Loads the file; the values of an earlier load are dropped.
        /// </summary>
        public void Load(string path)
        {
            values.Clear();
            filename = path;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                // Spaces before the key and the value are dropped, those after the value kept.
                string text = line.TrimStart();
                int separator = text.IndexOf('=');
                if (text.StartsWith("#") || separator <= 0)
                    continue;
                values[text.Substring(0, separator).Trim()] = text.Substring(separator + 1).TrimStart();
            }
        }

        /// <summary>
        /// The value of the key; an empty string when the file has no such key.
        /// </summary>
        public string GetValue(string key)
        {
            object value = values[key];
            return (value == null) ? string.Empty : (string)value;
        }

        /// <summary>
        /// A colour written "r,g,b" with each part 0 to 255, e.g. "255,128,0".
        /// </summary>
        public Color GetColor(string key)
        {
            string[] rgb = GetValue(key).Split(',');
            return Color.FromArgb(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2]));
        }
    }
}
