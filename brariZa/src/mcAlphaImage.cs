#region

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using PlatformAPI;

#endregion

namespace brariZa
{
    /// <summary>
    /// This class encapsulates the GDI+ drawing API and provides an common method
    /// of drawing regardless of the platform. You can create an image from any number 
    /// of sources. 
    /// </summary>
    public class mcAlphaImage : IDisposable
    {
        private IImage image;
        private Bitmap bitmap;
        private Bitmap overlay;
        private uint alpha;
        private int width;
        private int height;

        /// <summary>
        /// Gets or sets the IImage object to draw with. 
        /// </summary>
        public IImage Image
        {
            get
            {
                return this.image;
            }

            set
            {
                // Same reference means nothing changes, so the cached overlay is kept.
                if (this.image == value)
                {
                    return;
                }

                this.image = value;
                // The overlay is a cached copy sized for the old image; it is disposed and dropped,
                // so Draw makes a new one.
                if (this.overlay != null)
                {
                    this.overlay.Dispose();
                    this.overlay = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Bitmap object to draw with.
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                return this.bitmap;
            }

            set
            {
                if (this.bitmap == value)
                {
                    return;
                }

                this.bitmap = value;
            }
        }

        /// <summary>
        /// Gets or sets the alpha value to use when drawing.
        /// </summary>
        public uint Alpha
        {
            get
            {
                return alpha;
            }

            set
            {
                this.alpha = value;
            }
        }

        /// <summary>
        /// Creates a mcAlphaImage from a file 
        /// </summary>
        /// <param name="imageFileName">
        /// The full path to the file containing the image as a string
        /// </param>
        /// <returns>
        /// Returns an mcAlphaImage object from the image specified
        /// </returns>
        public static mcAlphaImage CreateFromFile(string imageFileName)
        {
            mcAlphaImage image = new mcAlphaImage();
            // Mobile devices load through the COM imaging factory into image; the desktop loads a
            // GDI+ Bitmap. Only one of the two fields is ever set, and Draw reads the one matching
            // the platform.
            if (mcTools.IsMobileDevice)
            {
                IImagingFactory imageFactory = CreateImagingFactory();
                imageFactory.CreateImageFromFile(imageFileName, out image.image);
            }
            else
            {
                image.bitmap = new Bitmap(imageFileName);
            }

            // Width and Height stay 0 when nothing was loaded.
            image.GetSize();
            return image;
        }

        /// <summary>
        /// Gets the width of the image.
        /// </summary>
        public int Width
        {
            get
            {
                return this.width;
            }

            set
            {
                this.width = value;
            }
        }

        /// <summary>
        /// Gets the height of the image.
        /// </summary>
        public int Height
        {
            get
            {
                return this.height;
            }

            set
            {
                this.height = value;
            }
        }

        private void GetSize()
        {
            if (mcTools.IsMobileDevice)
            {
                // Either field may be null after loading from a null stream; the size then stays 0
                // by 0.
                if (image != null)
                {
                    ImageInfo imageInfo;
                    this.image.GetImageInfo(out imageInfo);
                    this.width = (int)imageInfo.Width;
                    this.height = (int)imageInfo.Height;
                }
            }
            else
            {
                if (bitmap != null)
                {
                    this.width = bitmap.Width;
                    this.height = bitmap.Height;
                }
            }
        }

        /// <summary>
        /// Creates a mcAlphaImage from a resource 
        /// </summary>
        /// <param name="imageResourceName">
        /// The full path to the resource containing the image as a string
        /// </param>
        /// <returns>
        /// Returns an mcAlphaImage object from the image specified
        /// </returns>
        public static mcAlphaImage CreateFromResource(string imageResourceName)
        {
            // GetCallingAssembly finds the resource in the assembly that called this method, so
            // calls that pass through another assembly look in that assembly instead.
            System.IO.Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(imageResourceName);
            return CreateFromStream(stream);
        }

        /// <summary>
        /// Creates a mcAlphaImage from a byte stream 
        /// </summary>
        /// <param name="stream">
        /// The stream image source returned from Assembly.GetManifestResourceStream
        /// or a similar method
        /// </param>
        /// <returns>
        /// Returns an mcAlphaImage object from the image specified
        /// </returns>
        public static mcAlphaImage CreateFromStream(Stream stream)
        {
            mcAlphaImage image = new mcAlphaImage();
            if (mcTools.IsMobileDevice)
            {
                // A null stream, as GetManifestResourceStream returns for an unknown name, yields
                // an empty image with no underlying image.
                if (stream != null)
                {
                    IImagingFactory imageFactory = CreateImagingFactory();
                    byte[] imageData = new byte[stream.Length];
                    // Assumes one Read call fills the whole buffer and that the stream is seekable
                    // so Length is known.
                    stream.Read(imageData, 0, (int)stream.Length);
                    // BufferDisposalFlagNone leaves the byte array owned by managed code.
                    imageFactory.CreateImageFromBuffer(
                        imageData,
                        (uint)stream.Length,
                        BufferDisposalFlag.BufferDisposalFlagNone,
                        out image.image);
                }
            }
            else
            {
                if (stream != null)
                {
                    image.bitmap = new Bitmap(stream);
                }
            }

            image.GetSize();
            return image;
        }

        private static IImagingFactory CreateImagingFactory()
        {
            // Create the Imaging Factory
            IImagingFactory imageFactory =
                (IImagingFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E")));
            return imageFactory;
        }

        /// <summary>
        /// Performs any release memory the object may be using. 
        /// </summary>
        public void Dispose()
        {
            // The COM image (set on the device only) is released, the GDI+ objects disposed.
            if (this.image != null)
            {
                Marshal.ReleaseComObject(this.image);
            }

            if (this.bitmap != null)
            {
                this.bitmap.Dispose();
            }

            if (this.overlay != null)
            {
                this.overlay.Dispose();
            }

            this.overlay = null;
            this.bitmap = null;
            this.image = null;
        }

        /// <summary>
        /// Drawn the image at the current location with the specified 
        /// dimensions
        /// </summary>
        /// <param name="gx">The graphics surface to draw on</param>
        /// <param name="destination">The destination rectangle within which the image will be drawn.</param>
        public void Draw(Graphics gx, Rectangle destination)
        {
            try
            {
                if (mcTools.IsMobileDevice)
                {
                    // Alpha 0 is treated as "no blending": the image is drawn straight to the
                    // screen DC rather than drawn fully transparent.
                    if (this.alpha == 0)
                    {
                        IntPtr dc = gx.GetHdc();

                        try
                        {
                            // This native Draw takes a rectangle as left, top, right, bottom, so
                            // Width and Height carry the right and bottom edges. For X=10, Y=5, 40
                            // by 20 the struct holds 10, 5, 50, 25.
                            Rectangle dest = new Rectangle(destination.X, destination.Y, destination.Width + destination.X, destination.Height + destination.Y);

                            this.image.Draw(dc, ref dest, IntPtr.Zero);
                        }
                        finally
                        {
                            gx.ReleaseHdc(dc);
                        }
                    }
                    else
                    {
                        // The overlay is sized to the image, not to the destination, and is reused
                        // across draws.
                        if (overlay == null)
                        {
                            overlay = new Bitmap(width, height, PixelFormat.Format32bppRgb);
                        }

                        using (Graphics offGx = Graphics.FromImage(overlay))
                        {
                            IntPtr dcOffscren = offGx.GetHdc();
                            IntPtr dcScreen = gx.GetHdc();
                            try
                            {
                                // Copies the screen pixels under the destination into the overlay
                                // first, so the image is drawn over the real background and the
                                // blend then mixes with what was already there.
                                GDIWrapper.BitBlt(dcOffscren, 0, 0, width, height, dcScreen, destination.X, destination.Y, GDIWrapper.TernaryRasterOperations.SRCCOPY);
                                Rectangle dest = new Rectangle(0, 0, width, height);

                                this.image.Draw(dcOffscren, ref dest, IntPtr.Zero);
                                BlendFunction blendFunc = new BlendFunction();
                                blendFunc.BlendOp = 0;//AC_SRC_OVER
                                blendFunc.BlendFlags = 0;
                                // Alpha is cut to one byte, so only 0 to 255 is meaningful; 256
                                // wraps to 0.
                                blendFunc.SourceConstantAlpha = (byte)alpha;
                                blendFunc.AlphaFormat = 0;

                                // The overlay is stretched from the image size to the destination
                                // size while blending.
                                GDIWrapper.AlphaBlend(dcScreen, destination.X, destination.Y, destination.Width, destination.Height, dcOffscren, 0, 0, width, height, blendFunc);
                            }
                            finally
                            {
                                // Both DCs must be released before the Graphics objects are used
                                // again or disposed.
                                gx.ReleaseHdc(dcScreen);
                                if (offGx != null)
                                {
                                    offGx.ReleaseHdc(dcOffscren);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (bitmap != null)
                    {
                        gx.DrawImage(bitmap, destination, new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Write("Draw Error: {0}", e.Message);
            }
        }
    }
}
