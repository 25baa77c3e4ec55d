using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace brariZa
{
    public static class GDIWrapper
    {
        /// <summary>
        /// Indexes into the TRIVERTEX array, naming the upper-left and lower-right corners of one
        /// gradient rectangle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]public struct GRADIENT_RECT
        {
            public uint UpperLeft;
            public uint LowerRight;
            public GRADIENT_RECT(uint ul, uint lr)
            {
                UpperLeft = ul;
                LowerRight = lr;
            }
        } ;
        /// <summary>
        /// These values are passed unchanged as the GradientFill mode: 0 fills horizontally and 1
        /// vertically. They must keep these numbers.
        /// </summary>
        public enum FillDirection
        {
            LeftToRight = 0,
            TopToBottom = 1
        } ;
        
        /// <summary>
        /// The field order and sizes must match the native vertex layout, because arrays of this
        /// struct are marshalled directly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]public struct TRIVERTEX
        {
			public int x;
			public int y;
			public ushort Red;
			public ushort Green;
			public ushort Blue;
			public ushort Alpha;

            public TRIVERTEX(int x, int y, Color color) : this(x, y, color.R, color.G, color.B, color.A) { }

            public TRIVERTEX(int x, int y, ushort red, ushort green, ushort blue, ushort alpha)
			{
				this.x = x;
				this.y = y;
				// GDI vertex colours use 16 bits per channel, so each 8-bit value is moved into
				// the high byte. Example: 0xFF becomes 0xFF00.
				this.Red = (ushort)(red << 8);
				this.Green = (ushort)(green << 8);
				this.Blue = (ushort)(blue << 8);
				this.Alpha = (ushort)(alpha << 8);
			}
        } ;

        #region Windows CE api
        [DllImport("coredll.dll", EntryPoint = "GetDC", SetLastError = true)]
        static extern IntPtr GetDCCE(IntPtr hwnd);
        [DllImport("coredll.dll", EntryPoint = "ReleaseDC")]
        static extern int ReleaseDCCE(IntPtr hwnd, IntPtr hdc);
        [DllImport("coredll", EntryPoint = "RoundRect")]
        static extern bool RoundRectCE(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight);

        [DllImport("coredll", EntryPoint = "CreateSolidBrush")]
        static extern IntPtr CreateSolidBrushCE(int crColor);

        [DllImport("coredll", EntryPoint = "SelectObject")]
        static extern IntPtr SelectObjectCE(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("coredll", EntryPoint = "DeleteObject")]
        static extern bool DeleteObjectCE(IntPtr hObject);

        [DllImport("coredll", EntryPoint = "GetStockObject")]
        static extern IntPtr GetStockObjectCE(int fnObject); 

        [DllImport("coredll", EntryPoint = "CreatePen")]
        static extern IntPtr CreatePenCE(int fnPenStyle, int nWidth, int crColor); 

        [DllImport("coredll.dll", EntryPoint = "Ellipse", SetLastError = true)]
        static extern int EllipseCE(IntPtr hDC, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

        [DllImport("coredll.dll", EntryPoint = "GradientFill", SetLastError = true)]
        static extern bool GradientFillCE(
            IntPtr hdc,
            TRIVERTEX[] pVertex,
            uint dwNumVertex,
            GRADIENT_RECT[] pMesh,
            uint dwNumMesh,
            uint dwMode
            );

		#endregion
		[DllImport("coredll.dll", EntryPoint = "BitBlt", SetLastError = true)]
		public static extern bool BitBltCE(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight,
								IntPtr hdcSrc, int nXSrc, int nYSrc, TernaryRasterOperations dwRop); 

		[DllImport("coredll.dll", EntryPoint = "AlphaBlend", SetLastError = true)]
		public static extern int AlphaBlendCE(IntPtr hdcDest, // handle to destination DC 
												int xDest,   // x-coord of upper-left corner of dest. rect. 
												int yDest,   // y-coord of upper-left corner of dest. rect. 
												int cxDest,  // destination width 
												int cyDest,  // destination height 
												IntPtr hdcSrc,  // handle to source DC 
												int xSrc,    // x-coord of upper-left corner of source rect. 
												int ySrc,    // y-coord of upper-left corner of source rect. 
												int cxSrc,   // source width 
												int cySrc,   // source height 
                                                PlatformAPI.BlendFunction blendFunction);    // alpha-blending function 


        #region windows api
        [DllImport("user32.dll", EntryPoint = "GetDC")]
        static extern IntPtr GetDCWin(IntPtr hwnd);
        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        static extern int ReleaseDCWin(IntPtr hwnd, IntPtr hdc);

        [DllImport("gdi32", EntryPoint = "RoundRect")]
        static extern bool RoundRectWin(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight);

        [DllImport("gdi32", EntryPoint = "CreateSolidBrush")]
        static extern IntPtr CreateSolidBrushWin(int crColor);

        [DllImport("gdi32", EntryPoint = "SelectObject")]
        static extern IntPtr SelectObjectWin(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32", EntryPoint = "DeleteObject")]
        static extern bool DeleteObjectWin(IntPtr hObject);

        [DllImport("gdi32", EntryPoint = "GetStockObject")]
        static extern IntPtr GetStockObjectWin(int fnObject);

        [DllImport("gdi32", EntryPoint = "CreatePen")]
        static extern IntPtr CreatePenWin(int fnPenStyle, int nWidth, int crColor);

        [DllImport("gdi32.dll", EntryPoint = "Ellipse", SetLastError = true)]
        static extern int EllipseWin(IntPtr hDC, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

        [DllImport("Msimg32.dll", EntryPoint = "GradientFill", SetLastError = true)]
        static extern bool GradientFillWin(
            IntPtr hdc,
            TRIVERTEX[] pVertex,
            uint dwNumVertex,
            GRADIENT_RECT[] pMesh,
            uint dwNumMesh,
            uint dwMode
            );

		#endregion
		[DllImport("gdi32.dll", EntryPoint = "BitBlt")]
		public static extern bool BitBltWin(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight,
								IntPtr hdcSrc, int nXSrc, int nYSrc, TernaryRasterOperations dwRop); 

		/// <summary>
		/// On the desktop the blend function is exported from gdi32 under the name GdiAlphaBlend.
		/// </summary>
		[DllImport("gdi32.dll", EntryPoint = "GdiAlphaBlend")]
		public static extern int AlphaBlendWin(IntPtr hdcDest, // handle to destination DC 
												int xDest,   // x-coord of upper-left corner of dest. rect. 
												int yDest,   // y-coord of upper-left corner of dest. rect. 
												int cxDest,  // destination width 
												int cyDest,  // destination height 
												IntPtr hdcSrc,  // handle to source DC 
												int xSrc,    // x-coord of upper-left corner of source rect. 
												int ySrc,    // y-coord of upper-left corner of source rect. 
												int cxSrc,   // source width 
												int cySrc,   // source height 
                                                PlatformAPI.BlendFunction blendFunction);    // alpha-blending function 

        #region methods
        /// <summary>
        /// Builds a Win32 COLORREF laid out as 0x00BBGGRR, with red in the low byte. Example: pure
        /// red (255,0,0) gives 0x0000FF. Alpha is dropped.
        /// </summary>
        public static int ColorToWin32(Color color) { return color.R | color.G << 8 | color.B << 16; }

        /// <summary>
        /// round is used for both the width and the height of the corner ellipse. The brush and pen
        /// are created for this call only, selected out again and deleted before it returns.
        /// </summary>
        public static bool RoundRect(Graphics gr, Rectangle rect, int round, Color fillColor, Color borderColor)
        {
            bool res = false;
            IntPtr hdc = gr.GetHdc();
            IntPtr brush = CreateSolidBrush( ColorToWin32(fillColor));
            IntPtr hpen = CreatePen(0, 1, ColorToWin32(borderColor));
            IntPtr oldBrush = SelectObject(hdc, brush);
            IntPtr oldPen = SelectObject(hdc, hpen);
            // Each wrapper picks the Windows CE library (coredll) or the desktop libraries every
            // time it is called, based on the running platform.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                res = RoundRectCE(hdc, rect.Left, rect.Top, rect.Right, rect.Bottom, round, round); 
            else // Win32
                res = RoundRectWin(hdc, rect.Left, rect.Top, rect.Right, rect.Bottom, round, round); 
            
            // An object still selected into a DC can't be deleted.
            SelectObject(hdc, oldBrush);
            SelectObject(hdc, oldPen);
            DeleteObject(brush);
            DeleteObject(hpen);
            gr.ReleaseHdc(hdc);
            return res;
        }
        public static bool RoundRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight) 
        {         
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return RoundRectCE(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect, nWidth, nHeight);
            else // Win32
                return RoundRectWin(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect, nWidth, nHeight);
        }


        public static IntPtr CreateSolidBrush(int crColor) 
        { 
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return CreateSolidBrushCE(crColor);
            else // Win32
                return CreateSolidBrushWin(crColor);
        }

        public static IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return SelectObjectCE(hdc, hgdiobj);
            else // Win32
                return SelectObjectWin(hdc, hgdiobj);
        }
        public static bool DeleteObject(IntPtr hObject) 
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return DeleteObjectCE(hObject);
            else // Win32
                return DeleteObjectWin(hObject);
        }
        public static IntPtr GetStockObject(int fnObject) 
        { 
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return GetStockObjectCE(fnObject);
            else // Win32
                return GetStockObjectWin(fnObject);
        }

        public static IntPtr CreatePen(int fnPenStyle, int nWidth, int crColor) 
        { 
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return CreatePenCE(fnPenStyle, nWidth, crColor);
            else // Win32
                return CreatePenWin(fnPenStyle, nWidth, crColor);
        }

        public static int Ellipse(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return EllipseCE(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect);
            else 
                return EllipseWin(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect); 
        }

        /// <summary>
        /// x and y give the centre, and w and h are halved with integer division. Example: w = 5
        /// gives x-2 to x+2, so odd sizes lose one pixel.
        /// </summary>
        public static int Ellipse(Graphics gr, int x, int y, int w, int h, Color fillColor, Color borderColor)
        {
            int res = 0;
            IntPtr hdc = gr.GetHdc();
            IntPtr brush = CreateSolidBrush(ColorToWin32(fillColor));
            // Pen style 0 with width 1 draws a solid one-pixel border in borderColor.
            IntPtr hpen = CreatePen(0, 1, ColorToWin32(borderColor));
            IntPtr oldBrush = SelectObject(hdc, brush);
            IntPtr oldPen = SelectObject(hdc, hpen);
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                res = EllipseCE(hdc, x - w / 2, y - h / 2, x + w / 2, y + h / 2); 
            }
            else // Win32
            {
                res = EllipseWin(hdc, x - w / 2, y - h / 2, x + w / 2, y + h / 2);
            }
            SelectObject(hdc, oldBrush);
            SelectObject(hdc, oldPen);
            DeleteObject(brush);
            DeleteObject(hpen);
            gr.ReleaseHdc(hdc);
            return res;
        }


        public static bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex, GRADIENT_RECT[]	pMesh, uint dwNumMesh, uint dwMode)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return GradientFillCE(hdc, pVertex, dwNumVertex, pMesh, dwNumMesh, dwMode);
            else 
                return GradientFillWin(hdc, pVertex, dwNumVertex, pMesh, dwNumMesh, dwMode);
        }

        /// <summary>
        /// Fills the rectangle from startColor at its top-left corner to endColor at its
        /// bottom-right corner. The single GRADIENT_RECT (0,1) refers to those two vertices by
        /// index.
        /// </summary>
        public static bool GradientFill(Graphics gr, Rectangle rc, Color startColor, Color endColor, FillDirection fillDir)
        {
			TRIVERTEX[] tvtx = new TRIVERTEX[2];
			tvtx[0] = new TRIVERTEX(rc.X, rc.Y, startColor);
			tvtx[1] = new TRIVERTEX(rc.Right, rc.Bottom, endColor);
			GRADIENT_RECT[] grect;
			grect = new GRADIENT_RECT[] { new GRADIENT_RECT(0, 1) };

			// The Graphics must not be drawn on between GetHdc and ReleaseHdc. Every GetHdc here
			// is paired with a ReleaseHdc before returning.
			IntPtr hdc = gr.GetHdc();
			bool result = GradientFill(hdc, tvtx, (uint)tvtx.Length, grect, (uint)grect.Length, (uint)fillDir);
			gr.ReleaseHdc(hdc);
			return result;
        }
		/// <summary>
		/// Copies a bitmap from source device context into the destination device context. 
		/// </summary>
		/// <param name="hdcDest">Handle to the destination device context. </param>
		/// <param name="nXDest">Specifies the logical x-coordinate of the upper-left corner of the destination rectangle.</param>
		/// <param name="nYDest">Specifies the logical y-coordinate of the upper-left corner of the destination rectangle.</param>
		/// <param name="nWidth">Specifies the width, in logical units, of the source and destination rectangles.</param>
		/// <param name="nHeight">Specifies the height, in logical units, of the source and the destination rectangles.</param>
		/// <param name="hdcSrc">Handle to the source device context.</param>
		/// <param name="nXSrc">Specifies the logical x-coordinate of the upper-left corner of the source rectangle.</param>
		/// <param name="nYSrc">Specifies the logical y-coordinate of the upper-left corner of the source rectangle.</param>
		/// <param name="dwRop">Specifies a raster-operation code. These codes define how the color data for the source rectangle is to be combined with the color data for the destination rectangle to achieve the final color.  </param>
		/// <returns>
		/// If the function succeeds, the return value is nonzero.
		/// If the function fails, the return value is zero. To get extended error information, call GetLastError.
		/// </returns>
		public static bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight,
								IntPtr hdcSrc, int nXSrc, int nYSrc, TernaryRasterOperations dwRop)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return BitBltCE( hdcDest, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc,  dwRop);
			else
				return BitBltWin(hdcDest, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, dwRop);
		
		}
		/// <summary>
		/// The GdiAlphaBlend function displays bitmaps that have transparent (alpha) pixels. 
		/// </summary>
		/// <param name="hdcDest">Handle to the destination device context. </param>
		/// <param name="xDest">Specifies the x-coordinate, in logical units, of the upper-left corner of the destination rectangle. </param>
		/// <param name="yDest">Specifies the y-coordinate, in logical units, of the upper-left corner of the destination rectangle. </param>
		/// <param name="cxDest">Specifies the width, in logical units, of the source and destination rectangles. </param>
		/// <param name="cyDest">Specifies the height, in logical units, of the source and destination rectangles.</param>
		/// <param name="hdcSrc">Handle to the source device context.</param>
		/// <param name="xSrc">Specifies the x-coordinate, in logical units, of the upper-left corner of the source rectangle.</param>
		/// <param name="ySrc">Specifies the y-coordinate, in logical units, of the upper-left corner of the source rectangle. </param>
		/// <param name="cxSrc">Specifies the width, in logical units, of the source rectangle.</param>
		/// <param name="cySrc">Specifies the height, in logical units, of the source rectangle.</param>
		/// <param name="blendFunction">Specifies the alpha-blending function to use. The source and destination bitmaps must have the same bit depth. Currently, the only blend operation that is supported is AC_SRC_OVER. The BlendFunction structure is documented in the Platform SDK.</param>
		public static int AlphaBlend ( IntPtr hdcDest, // handle to destination DC 
																int xDest,   // x-coord of upper-left corner of dest. rect. 
																int yDest,   // y-coord of upper-left corner of dest. rect. 
																int cxDest,  // destination width 
																int cyDest,  // destination height 
																IntPtr hdcSrc,  // handle to source DC 
																int xSrc,    // x-coord of upper-left corner of source rect. 
																int ySrc,    // y-coord of upper-left corner of source rect. 
																int cxSrc,   // source width 
																int cySrc,   // source height 
                                                                PlatformAPI.BlendFunction blendFunction    // alpha-blending function 
			)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return AlphaBlendCE( hdcDest, xDest, yDest, cxDest, cyDest, hdcSrc, xSrc, ySrc, cxSrc, cySrc, blendFunction);
			else
				return AlphaBlendWin(hdcDest, xDest, yDest, cxDest, cyDest, hdcSrc, xSrc, ySrc, cxSrc, cySrc, blendFunction);
		}
		/// <summary>
		/// The GetDC function retrieves a handle to a display device context (DC) for the client area of a specified window or for the entire screen. You can use the returned handle in subsequent GDI functions to draw in the DC. The device context is an opaque data structure, whose values are used internally by GDI.
		/// </summary>
		/// <param name="hwnd">Handle to the window whose DC is to be retrieved. If this value is NULL, GetDC retrieves the DC for the entire screen.</param>
		/// <returns>If the function succeeds, the return value is a handle to the DC for the specified window's client area.
		/// If the function fails, the return value is NULL.</returns>
		public static IntPtr GetDC(IntPtr hwnd)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return GetDCCE(hwnd);
			else
				return GetDCWin(hwnd);
		}
		/// <summary>
		/// The ReleaseDC function gives back a device context that GetDC retrieved for the same window.
		/// </summary>
		public static int ReleaseDC(IntPtr hwnd, IntPtr hdc)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return ReleaseDCCE(hwnd, hdc);
			else
				return ReleaseDCWin(hwnd, hdc);
		}

        /// <summary>
        /// Applies a 3x3 weighted average (weights 1-2-1 / 2-4-2 / 1-2-1, total 16) to the byte at
        /// p. Neighbours are read 4 bytes apart, one 4-byte pixel, and width is the row length in
        /// bytes. p must have a full pixel on every side, so it cannot sit on an edge row or
        /// column. Example: nine bytes of 100 give 1600 / 16 = 100. The largest sum, 255 * 16 =
        /// 4080, fits in an int.
        /// </summary>
        private unsafe static byte SampleWeightedAverage(byte* p, int width)
        {
            // ignore the fact that we're ARGB and it has RGBs all jumbled.  Just make sure to get the value by 3's
            byte pixel = (byte)((p[-width - 4] + 2 * p[-width] + p[-width + 4] + 2 * p[-4] + 4 * p[0] + 2 * p[4] + p[width - 4] + 2 * p[width] + p[width + 4]) / 16);
            return pixel;
        }
        public static Bitmap Snapshot(Rectangle rectangle)
        {
            // Passing IntPtr.Zero to GetDC returns the DC of the whole screen, so the rectangle is
            // in screen coordinates.
            return Snapshot(IntPtr.Zero, rectangle);
        }
        
        /// <summary>
        /// The bitmap is created before the try block, so a zero or negative width or height throws
        /// from the Bitmap constructor to the caller. Any failure after that is only written to the
        /// console, and the bitmap is returned without the copied pixels. The Graphics objects and
        /// the screen DC are given back either way.
        /// </summary>
        public static Bitmap Snapshot(IntPtr hdc, Rectangle rectangle)
        {
            // Captured pixels are stored at 16 bits per pixel with 5 bits per channel, so colours
            // lose precision compared with the screen.
            Bitmap image = new Bitmap(rectangle.Width, rectangle.Height, System.Drawing.Imaging.PixelFormat.Format16bppRgb555);
            IntPtr screenDC = IntPtr.Zero;
            try
            {
                screenDC = GDIWrapper.GetDC(hdc);
                using (Graphics screenGraphics = Graphics.FromHdc(screenDC))
                using (Graphics imageGraphics = Graphics.FromImage(image))
                {
                    // The rectangle's Left and Top pick the source area. The copy always lands at
                    // 0,0 of the new bitmap.
                    GDIWrapper.BitBlt(imageGraphics.GetHdc(),
                        0, 0, rectangle.Width, rectangle.Height, screenGraphics.GetHdc(), rectangle.Left, rectangle.Top,
                        GDIWrapper.TernaryRasterOperations.SRCCOPY);
                    screenGraphics.ReleaseHdc(screenDC);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            finally
            {
                GDIWrapper.ReleaseDC(hdc, screenDC);
            }
            return image;
        }
        /// <summary>
        /// These values go straight to BitBlt as raster-operation codes, so they must match the GDI
        /// values exactly.
        /// </summary>
        public enum TernaryRasterOperations : uint
        {
            SRCCOPY = 0x00CC0020,
            SRCPAINT = 0x00EE0086,
            SRCAND = 0x008800C6,
            SRCINVERT = 0x00660046,
            SRCERASE = 0x00440328,
            NOTSRCCOPY = 0x00330008,
            NOTSRCERASE = 0x001100A6,
            MERGECOPY = 0x00C000CA,
            MERGEPAINT = 0x00BB0226,
            PATCOPY = 0x00F00021,
            PATPAINT = 0x00FB0A09,
            PATINVERT = 0x005A0049,
            DSTINVERT = 0x00550009,
            BLACKNESS = 0x00000042,
            WHITENESS = 0x00FF0062
        }
        /// <summary>
        /// Field order matches the blue, green, red byte order of a 24-bit pixel, giving a 3-byte
        /// struct with no padding.
        /// </summary>
        public struct PixelData
        {
            public byte Blue;
            public byte Green;
            public byte Red;
        }

        /// <summary>
        /// Returns a brightened or darkened copy and leaves the input bitmap untouched. Percent is
        /// a percentage: 150 scales each channel by 1.5 and 50 halves it. Results above 255 are
        /// capped at 255. Nothing caps results below 0, so a negative Percent makes the
        /// decimal-to-byte cast throw OverflowException.
        /// </summary>
        public static unsafe Bitmap AdjustBrightness(Bitmap Bitmap, decimal Percent)
        {
            Percent = Percent / 100;
            Bitmap result = (Bitmap)Bitmap.Clone();
            Rectangle rectangle = new Rectangle(0, 0, Bitmap.Width, Bitmap.Height);
            // Locking as Format24bppRgb gives 3 bytes per pixel in the order blue, green, red,
            // whatever format the clone holds. PixelData relies on that order.
            System.Drawing.Imaging.BitmapData bitmapData = result.LockBits(rectangle, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            byte* pixelData = (byte*)bitmapData.Scan0.ToPointer();
            // Rows in the locked buffer are padded to a multiple of 4 bytes. Example: width 5
            // gives 15 bytes, rounded up to 16. This stride assumes that padding rather than
            // reading bitmapData.Stride.
            int widthInBytes = rectangle.Width * 3;
            if (widthInBytes % 4 != 0)
                widthInBytes += 4 - (widthInBytes % 4);
            // The inner bound stops after exactly Width pixels in each row, so the padding bytes
            // at the end of a row are never written.
            for (int row = 0; row < rectangle.Height; row++)
            for (int byteOffset = row * widthInBytes; byteOffset + 3 <= row * widthInBytes + rectangle.Width * 3; byteOffset += 3)
            {
                PixelData* data = (PixelData*)(pixelData + byteOffset);
                // Math.Min caps the scaled value before rounding so the byte cast cannot overflow
                // upward. Example: 200 * 1.5 = 300 is capped to 255.
                data->Red = (byte)Math.Round(Math.Min((decimal)data->Red * Percent, 255));
                data->Green = (byte)Math.Round(Math.Min((decimal)data->Green * Percent, 255));
                data->Blue = (byte)Math.Round(Math.Min((decimal)data->Blue * Percent, 255));
            }
            result.UnlockBits(bitmapData);
            return result;
        }
        #endregion
    }
}
