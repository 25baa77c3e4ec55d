using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace brariZa
{
    /// <summary>
    /// Helpers shared by the controls and the programs that use them. Device calls go to coredll
    /// on Windows CE and to the Win32 libraries on the desktop, the way GDIWrapper does.
    /// </summary>
    public static class mcTools
    {
        #region Windows CE api
        [DllImport("coredll.dll", EntryPoint = "SipShowIM")]
        static extern bool SipShowIMCE(int flags);

        [DllImport("coredll.dll", EntryPoint = "SipGetInfo")]
        static extern bool SipGetInfoCE(ref SIPINFO info);

        [DllImport("coredll.dll", EntryPoint = "ShowWindow")]
        static extern bool ShowWindowCE(IntPtr hWnd, ShowWindowCommands command);

        [DllImport("coredll.dll", EntryPoint = "NLedSetDevice")]
        static extern bool NLedSetDeviceCE(int deviceId, ref NLED_SETTINGS_INFO info);
        #endregion

        #region windows api
        [DllImport("user32.dll", EntryPoint = "MessageBeep")]
        static extern bool MessageBeepWin(int type);
        #endregion

        [StructLayout(LayoutKind.Sequential)]
        struct SIPINFO
        {
            public int cbSize;
            public int fdwFlags;
            public NativeMethods.RECT rcVisibleDesktop;
            public NativeMethods.RECT rcSipRect;
            public int dwImDataSize;
            public IntPtr pvImData;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct NLED_SETTINGS_INFO
        {
            public int LedNum;
            public int OffOnBlink;
            public int TotalCycleTime;
            public int OnTime;
            public int OffTime;
            public int MetaCycleOn;
            public int MetaCycleOff;
        }

        public delegate void SIPHandler(object sender, bool visible);

        /// <summary>
        /// Raised after the soft input panel was shown or hidden.
        /// </summary>
        public static event SIPHandler SIPVisibilityChanged;

        public enum ShowWindowCommands
        {
            Minimize = 6
        }

        static readonly object logLock = new object();

        /// <summary>
        /// True on a Windows CE device.
        /// </summary>
        public static bool IsMobileDevice
        {
            get { return Environment.OSVersion.Platform == PlatformID.WinCE; }
        }

        /// <summary>
        /// The file of the running program; the library's own file when no program assembly is
        /// known (a host that loads it).
        /// </summary>
        public static string ExecutableName
        {
            get
            {
                Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return new Uri(program.CodeBase).LocalPath;
            }
        }

        /// <summary>
        /// The folder of the running program, with its trailing separator: callers join a file
        /// name straight onto it.
        /// </summary>
        public static string ExecutablePath
        {
            get { return Path.GetDirectoryName(ExecutableName) + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// The name of the device's owner; on the desktop the user's name.
        /// </summary>
        public static string Owner
        {
            get
            {
                if (IsMobileDevice)
                {
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("ControlPanel\\Owner"))
                    {
                        object name = (key == null) ? null : key.GetValue("Name");
                        return (name == null) ? string.Empty : name.ToString();
                    }
                }
                return Environment.UserName;
            }
        }

        /// <summary>
        /// True when the host name of the reader service can be resolved.
        /// </summary>
        public static bool InternetAvailable
        {
            get
            {
                try
                {
                    return Dns.GetHostEntry("www.google.com").AddressList.Length > 0;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Appends a line to log.txt beside the program. Trace lines (debugOnly) are written by
        /// debug builds only; showMessage also shows the text to the user.
        /// </summary>
        public static void LogError(string message, bool debugOnly, bool showMessage)
        {
#if !DEBUG
            if (debugOnly)
                return;
#endif
            try
            {
                lock (logLock)
                {
                    File.AppendAllText(Path.Combine(ExecutablePath, "log.txt"),
                        string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}\r\n", DateTime.Now, message));
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            if (showMessage)
            {
                MessageBox.Show(message);
            }
        }

        /// <summary>
        /// Turns HTML character references (&amp;amp;, &amp;#252; ...) into their characters.
        /// </summary>
        public static string HTMLDecode(string text)
        {
            return WebUtility.HtmlDecode(text);
        }

        /// <summary>
        /// The MD5 hash of the UTF-8 text as 32 lower case hex digits.
        /// </summary>
        public static string HashMD5String(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder(32);
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// True when the text holds Chinese, Japanese or Korean characters.
        /// </summary>
        public static bool ContainsAssianCharacters(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            foreach (char c in text)
            {
                if ((c >= '\u2E80' && c <= '\u9FFF') || (c >= '\uAC00' && c <= '\uD7AF') ||
                    (c >= '\uF900' && c <= '\uFAFF') || (c >= '\uFF00' && c <= '\uFFEF'))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Loads an embedded image from any assembly of the program. The name is the full
        /// manifest name ("GReader.Resources.arrow32.png") or its last part ("list.check.gif").
        /// </summary>
        public static Bitmap LoadFromResource(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                foreach (string resource in assembly.GetManifestResourceNames())
                {
                    if (resource == name || resource.EndsWith("." + name))
                    {
                        using (Stream stream = assembly.GetManifestResourceStream(resource))
                        {
                            return new Bitmap(stream);
                        }
                    }
                }
            }
            LogError(string.Format("mcTools::LoadFromResource no resource {0}", name), false, false);
            return null;
        }

        /// <summary>
        /// Shows or hides the soft input panel. The desktop has none.
        /// </summary>
        public static void ShowSIP(bool show)
        {
            if (!IsMobileDevice)
                return;
            SipShowIMCE(show ? 1 : 0);
            if (SIPVisibilityChanged != null)
                SIPVisibilityChanged(null, show);
        }

        /// <summary>
        /// The screen area of the soft input panel; empty on the desktop.
        /// </summary>
        public static Rectangle GetSipRectangle()
        {
            if (!IsMobileDevice)
                return Rectangle.Empty;
            SIPINFO info = new SIPINFO();
            info.cbSize = Marshal.SizeOf(typeof(SIPINFO));
            SipGetInfoCE(ref info);
            return Rectangle.FromLTRB(info.rcSipRect.Left, info.rcSipRect.Top, info.rcSipRect.Right, info.rcSipRect.Bottom);
        }

        /// <summary>
        /// Shows the window as the command says; on the desktop the form of that handle is
        /// minimised through Windows Forms. True when the window was visible before.
        /// </summary>
        public static bool ShowWindow(IntPtr hWnd, ShowWindowCommands command)
        {
            if (IsMobileDevice)
                return ShowWindowCE(hWnd, command);
            Form form = Control.FromHandle(hWnd) as Form;
            if (form == null)
                return false;
            bool visible = form.Visible;
            form.WindowState = FormWindowState.Minimized;
            return visible;
        }

        /// <summary>
        /// The device's notification LEDs; LED 1 is the vibrator.
        /// </summary>
        public class LED
        {
            /// <summary>
            /// Vibrates for the given milliseconds; the desktop, which has no vibrator, beeps.
            /// </summary>
            public void Vibrate(int milliseconds)
            {
                if (!IsMobileDevice)
                {
                    MessageBeepWin(0);
                    return;
                }
                NLED_SETTINGS_INFO info = new NLED_SETTINGS_INFO();
                info.LedNum = 1;
                info.OffOnBlink = 1;
                NLedSetDeviceCE(2, ref info);
                Thread.Sleep(milliseconds);
                info.OffOnBlink = 0;
                NLedSetDeviceCE(2, ref info);
            }
        }
    }
}
