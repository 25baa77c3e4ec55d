using System;
using System.Drawing;

namespace brariZa
{
    /// <summary>
    /// One word or tag of the HTMLPanel's text, with where and how it is drawn.
    /// </summary>
    public class Token : IDisposable
    {
        private string text;
        private string tag;
        private string attribute;
        private Font font;
        private Brush textBrush;
        private bool isInLink;
        private bool underlined;
        private Rectangle clientRectangle = Rectangle.Empty;
        private Bitmap image;

        public string Text { get { return text; } set { text = value; } }
        public string Tag { get { return tag; } set { tag = value; } }
        /// <summary>The address of a link or image tag.</summary>
        public string Attribute { get { return attribute; } set { attribute = value; } }
        public Font Font { get { return font; } set { font = value; } }
        public Brush TextBrush { get { return textBrush; } set { textBrush = value; } }
        public bool IsInLink { get { return isInLink; } set { isInLink = value; } }
        public bool Underlined { get { return underlined; } set { underlined = value; } }
        /// <summary>Where the token is drawn on the page.</summary>
        public Rectangle ClientRectangle { get { return clientRectangle; } set { clientRectangle = value; } }
        public Bitmap Image { get { return image; } set { image = value; } }

        public void Dispose()
        {
            if (font != null)
                font.Dispose();
            if (image != null)
                image.Dispose();
        }
    }
}
