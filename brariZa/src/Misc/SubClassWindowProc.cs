/*
 * Replaces a window's procedure to turn mouse input and three registered window messages into
 * pinch-zoom events. SubclassHWnd writes the program's name and executable path under a
 * machine-wide registry key. It also registers the zoom messages by name and installs
 * doMyOwnWndProc, keeping the old procedure for chaining. On full Windows, right-button presses
 * step through a start, zoom-begin and zoom-end sequence. Mouse moves during a zoom report the
 * current point. The registered messages carry both finger points packed into wParam and lParam.
 * The zoom handlers keep the start distance that GetZoomDelta measures against.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Drawing;

namespace brariZa.Misc
{
    /// <summary>
    /// Subklasse für Fensterhandles, zur Overrideratur der einzelnden WndProc - Ereignisse
    /// </summary>
    public class SubclassWindowProc
    {
        #region Declarations

        /// <summary>
        /// Previous window procedure returned by SetWindowLong; every message is handed on to it
        /// after processing.
        /// </summary>
        private IntPtr AppWndProc = IntPtr.Zero; // IntPtr zum registrierten WndProc
        /// <summary>
        /// Kept in a field so the delegate stays alive as long as native code holds its function
        /// pointer; a collected delegate would leave the window calling into freed code.
        /// </summary>
        private NativeMethods.Win32WndProc mc_WndProc; // WndProc-Klasse

        #endregion

        #region Ereignisse

        /// <summary>
        /// Ereignis: Zoomen beginnt
        /// </summary>
        /// <param name="sender"></param>
        public delegate void ZoomBeginEventHandler(object sender, Point finger1, Point finger2);

        /// <summary>
        /// Ereignis: Zoomen endet
        /// </summary>
        /// <param name="sender"></param>
        public delegate void ZoomEndEventHandler(object sender, Point finger1, Point finger2);

        /// <summary>
        /// Ereignis: Zoomen aktiv
        /// </summary>
        /// <param name="sender"></param>
        public delegate void ZoomingEventHandler(object sender, Point finger1, Point finger2);
        /// <summary>
        /// Backing delegates for the events; the Synchronized accessors below lock the instance
        /// while handlers are added or removed.
        /// </summary>
        private ZoomBeginEventHandler ZoomBeginEvent;
        private ZoomEndEventHandler ZoomEndEvent;
        private ZoomingEventHandler ZoomingEvent;

        public event ZoomBeginEventHandler ZoomBegin
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                ZoomBeginEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                ZoomBeginEvent -= value;
            }
        }

        public event ZoomEndEventHandler ZoomEnd
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                ZoomEndEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                ZoomEndEvent -= value;
            }
        }

        public event ZoomingEventHandler Zooming
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                ZoomingEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                ZoomingEvent -= value;
            }
        }

        #endregion

        /// <summary>
        /// Starte die Subklassifizierung eines Fensterhandles
        /// </summary>
        /// <param name="hWnd">IntPtr</param>
        public void SubclassHWnd(IntPtr hWnd)
        {
            string appname = System.IO.Path.GetFileNameWithoutExtension(mcTools.ExecutableName);
            string asmname = Assembly.GetExecutingAssembly().GetName().Name;

            // RegisterWindowMessage returns the same ID for the same name in every process, so
            // other programs can send these zoom messages; the IDs exist only at run time, hence
            // fields rather than constants.
            WM_START_ZOOMING = NativeMethods.RegisterWindowMessage(Chars.htmlWM_START_ZOOMING);
            WM_STOP_ZOOMING = NativeMethods.RegisterWindowMessage(Chars.htmlWM_STOP_ZOOMING);
            WM_IS_ZOOMING = NativeMethods.RegisterWindowMessage(Chars.htmlWM_IS_ZOOMING);

            // Registriere das Programm in der HKEY_LOCAL_MACHINE
            RegistryKey Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Chars.htmlSOFTWARE, true);
            // If the base key can't be opened, the registry entry is skipped and subclassing still
            // goes ahead.
            if (Key != null)
            {
                // Every key opened or created here is closed again.
                Key.CreateSubKey(appname).Close();
                Key.Close();
                // The base key is reopened with the application name appended, to write the two
                // values into the subkey just created.
                Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Chars.htmlSOFTWARE + appname, true);
                if (Key != null)
                {
                    Key.SetValue(Chars.htmlApplicationKey, asmname);
                    Key.SetValue(Chars.htmlApplicationFilename, mcTools.ExecutableName);
                    Key.Close();
                }
            }

            mc_WndProc = new NativeMethods.Win32WndProc(doMyOwnWndProc);
            // From here on the window calls doMyOwnWndProc, and AppWndProc holds the procedure it
            // replaced.
            AppWndProc = NativeMethods.SetWindowLong(hWnd, NativeMethods.GWL_WNDPROC, mc_WndProc);
        }

        #region Pinch Zooming

        /// <summary>
        /// Windows right-button-down message; its lParam packs the cursor's client coordinates.
        /// </summary>
        private const int WM_RBUTTONDOWN = 0x0204;

        private int WM_START_ZOOMING;
        private int WM_STOP_ZOOMING;
        private int WM_IS_ZOOMING;

        private Point Finger1 = Point.Empty;
        private Point Finger2 = Point.Empty;
        /// <summary>
        /// Finger distance at zoom start; GetZoomDelta subtracts it, and it is 0 outside a zoom.
        /// </summary>
        private double lastWZ;

        /// <summary>
        /// Right-press state: 0 idle, 1 start point stored, 2 zooming; the third press returns it
        /// to 0.
        /// </summary>
        private int last_multiple_touch;
        private Point TheStart = Point.Empty;

        /// <summary>
        /// Ermittle die Zoomrichtung
        /// </summary>
        /// <param name="finger1"></param>
        /// <param name="finger2"></param>
        /// <returns></returns>
        public int ZoomDirection(Point finger1, Point finger2)
        {
            int retVal = 0;
            return retVal;
        }

        private double Pitagoras(Point Finger1, Point Finger2)
        {
            // Euclidean distance, e.g. (0,0) to (3,4) gives sqrt(9 + 16) = 5.
            double a = Math.Pow((Finger2.X - Finger1.X), 2);
            double b = Math.Pow((Finger2.Y - Finger1.Y), 2);
            return Math.Sqrt(a + b);
        }

        /// <summary>
        /// Ermittle die absolute Zoom-Änderung
        /// </summary>
        /// <param name="finger1"></param>
        /// <param name="finger2"></param>
        /// <returns></returns>
        public double GetZoomDelta(Point finger1, Point finger2)
        {
            double a = Math.Pow((finger2.X - finger1.X), 2);
            double b = Math.Pow((finger2.Y - finger1.Y), 2);
            // Positive when the fingers spread, negative when they close: a start distance of 100
            // and a current one of 150 give 50.
            return Math.Sqrt(a + b) - lastWZ;
        }

        /// <summary>
        /// Ermittle die prozentuale Zoom-Änderung
        /// </summary>
        /// <param name="finger1"></param>
        /// <param name="finger2"></param>
        /// <returns></returns>
        public double GetZoomDeltaPercentual(Point finger1, Point finger2, Rectangle ClientRectangle)
        {
            double Percentual;
            double Delta;

            Delta = GetZoomDelta(finger1, finger2);
            // The rectangle's position-to-size diagonal is the reference for the percentage.
            Percentual = Pitagoras(new Point(ClientRectangle.X, ClientRectangle.Y), new Point(ClientRectangle.Width, ClientRectangle.Height));
            // Example: a client rectangle at (0,0) sized 300 by 400 has a reference of 500, so a
            // delta of 50 is 10 percent; a reference of 0 gives an infinite or NaN double.
            return Delta / Percentual * 100;
        }

        private void OnWM_START_ZOOMING(Point start, Point end)
        {
            Finger1 = start;
            Finger2 = end;
            // The start distance is stored before handlers run, so a ZoomBegin handler can already
            // call GetZoomDelta.
            lastWZ = Pitagoras(Finger1, Finger2);

            if (ZoomBeginEvent != null)
            {
                ZoomBeginEvent(this, start, end);
            }
        }

        private void OnWM_STOP_ZOOMING(Point start, Point end)
        {
            if (ZoomEndEvent != null)
            {
                ZoomEndEvent(this, start, end);
            }

            // Reset only after the ZoomEnd handlers ran, so they still measure against the start
            // distance.
            Finger1 = Point.Empty;
            Finger2 = Point.Empty;
            lastWZ = 0;
        }

        private void OnWM_IS_ZOOMING(Point start, Point end)
        {
            if (ZoomingEvent != null)
            {
                ZoomingEvent(this, start, end);
            }
        }
        #endregion

        #region WindowsMessages

        #region doMyOwnWndProc
        /// <summary>
        /// Überladene Funktion doMyOwnWndProc
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="uMsg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        private int doMyOwnWndProc(IntPtr hWnd, int uMsg, int wParam, int lParam)
        
        {
            // The right-button sequence is interpreted only off Windows CE; the registered
            // messages below are handled on every platform.
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                // Trace: a press at A stores A; a press at B raises ZoomBegin(A, B); moves raise
                // Zooming(A, current); a third press at C raises ZoomEnd(A, C).
                if (uMsg == WM_RBUTTONDOWN && last_multiple_touch == 0)
                {
                    TheStart = ConvertInt(lParam);
                    last_multiple_touch = 1;
                }
                else if (uMsg == WM_RBUTTONDOWN && last_multiple_touch == 1)
                {
                    last_multiple_touch = 2;
                    OnWM_START_ZOOMING(TheStart, ConvertInt(lParam));
                }
                else if (uMsg == WM_RBUTTONDOWN && last_multiple_touch == 2)
                {
                    OnWM_STOP_ZOOMING(TheStart, ConvertInt(lParam));
                    last_multiple_touch = 0;
                }

                if (uMsg == NativeMethods.WM_MOUSEMOVE && last_multiple_touch == 2)
                { // zooming
                    OnWM_IS_ZOOMING(TheStart, ConvertInt(lParam));
                }
            }

            // Registered zoom messages carry the first finger in wParam and the second in lParam,
            // each as low word X and high word Y.
            if (uMsg == WM_START_ZOOMING)
            { // start zooming
                OnWM_START_ZOOMING( ConvertInt(wParam), ConvertInt(lParam) );
            }
            else if (uMsg == WM_STOP_ZOOMING )
            { // stop zooming
                OnWM_STOP_ZOOMING(ConvertInt(wParam), ConvertInt(lParam));
            }
            else if (uMsg == WM_IS_ZOOMING )
            { // zooming
                OnWM_IS_ZOOMING(ConvertInt(wParam), ConvertInt(lParam));
            }
            // Every message, zoom-related or not, still reaches the original procedure, so the
            // window keeps its normal behaviour.
            return NativeMethods.CallWindowProc(AppWndProc, hWnd, uMsg, wParam, lParam);
        }
        #endregion
        #region ConvertInt
        static Point ConvertInt(Int32 value)
        {
            // Example: 0x00C80064 gives X = 0x64 = 100 and Y = 0xC8 = 200.
            return new Point(LoWord(value), HiWord(value));
        }

        internal static int HiWord(int i)
        {
            // The mask yields 0 to 65535, so a negative coordinate such as -1 comes back as 65535.
            return ((i >> 16) & 0xFFFF);
        }

        internal static int LoWord(int i)
        {
            return (i & 0xFFFF);
        }
        #endregion

        #endregion
    }
}
