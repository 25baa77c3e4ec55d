/*
 * Exposes four embedded images as static properties, each loaded by its full manifest name.
 */
using System.Drawing;
using brariZa;

namespace GReader.Properties
{
    /// <summary>
    /// The program's embedded images (Resources/*.png).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap rss_16_normal
        {
            // Each read builds a new Bitmap from the resource stream, so the caller owns it and
            // should dispose it; a missing resource gives null and a line in the log.
            get { return mcTools.LoadFromResource("GReader.Resources.rss_16_normal.png"); }
        }

        internal static Bitmap rss_16_read
        {
            get { return mcTools.LoadFromResource("GReader.Resources.rss_16_read.png"); }
        }

        internal static Bitmap rss_32_normal
        {
            get { return mcTools.LoadFromResource("GReader.Resources.rss_32_normal.png"); }
        }

        internal static Bitmap rss_32_read
        {
            get { return mcTools.LoadFromResource("GReader.Resources.rss_32_read.png"); }
        }
    }
}
