/*
 * Loads a theme packaged as a zip file in the executable's theme folder. The archive is unpacked
 * into theme/current, its theme.properties fills the property store, and mipmap.png becomes the
 * MipMap bitmap. The unpacked folder is then deleted. GetThemes lists the archives that Load can
 * use.
 */
using System;
using System.IO;
using brariZa;
using brariZa.Misc;
using System.Drawing;
using System.Collections;
using ICSharpCode.SharpZipLib.Zip;

namespace GReader
{
    class Theme
    {
        private mcPropertyManagement _properties = new mcPropertyManagement();

        public mcPropertyManagement properties
        {
            get { return _properties; }
        }


        private Bitmap _mipmap = null;
        public Bitmap MipMap
        {
            get { return _mipmap; }
            set { _mipmap = value; }
        }

        private string _themeName;

        public string ThemeName
        {
            get { return _themeName; }
            set { _themeName = value; }
        }

        public void Load(string filename)
        {
            // The name is stored without ".zip", the same form that GetThemes returns.
            ThemeName = filename;
            Load();
        }
        
        public void Load()
        {
            //get images
            try
            {

                
                Directory.CreateDirectory(mcTools.ExecutablePath + "/theme/current");
                FastZip fZip = new FastZip();
                fZip.ExtractZip(mcTools.ExecutablePath+"/theme/"+ThemeName + ".zip", mcTools.ExecutablePath + "/theme/current/", "");
                _properties.Load(mcTools.ExecutablePath + "/theme/current/theme.properties");

                FileStream fStream;
                fStream = new FileStream(mcTools.ExecutablePath+"/theme/current/mipmap.png", FileMode.Open, FileAccess.Read);
                // The stream must be closed before the directory is deleted, so the mipmap is a copy
                // made while it is still open and needs no stream afterwards.
                using (Bitmap fromStream = new Bitmap(fStream))
                    MipMap = new Bitmap(fromStream);
                fStream.Close();

                // The recursive delete removes the extracted files, so only the loaded properties
                // and the bitmap copy remain in memory.
                Directory.Delete(mcTools.ExecutablePath + "/theme/current/", true);
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so callers get no exception, and MipMap
                // keeps its earlier value if the failure happens before it is set.
                mcTools.LogError(string.Format("Theme::Load thrown : {0}\r\n{1}",ex.Message,ex.StackTrace), false, false);
            }
 
        }

        public static string[] GetThemes()
        {
            ArrayList list = new ArrayList();

            // Directory.GetFiles throws if the theme folder does not exist.
            string[] files = System.IO.Directory.GetFiles(mcTools.ExecutablePath + "/theme/", "*.zip");
            
            
            foreach (string file in files)
            {
                // Names are returned without folder or extension, ready to pass to Load(string).
                list.Add(Path.GetFileNameWithoutExtension(file));
            }

            return (string[])list.ToArray(typeof(string));

        }
        
        /// <summary>
        /// Parses "r,g,b" decimal components: "255,128,0" gives Color.FromArgb(255, 128, 0).
        /// Components after the third are ignored, and fewer than three throw.
        /// </summary>
        private Color ColorFromString(string value)
        {
            string[] rgb = value.Split(',');
            return Color.FromArgb(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2]));
        }

       

    }
}
