/*
 * Plays sounds through a Windows Media Player COM object. It can first unpack a sound embedded as
 * a resource into a file next to the executable. The player's state changes are watched so that it
 * is freed when playback stops with an error status, and the finalizer frees it too.
 */
using WMPLib;
using System.IO;
using System.Reflection;

namespace brariZa
{
    namespace Misc
    {

        /// <summary>
        /// Class WMPce wraps the WindowsMediaPlayer class (xap)
        /// 1: Wraps PlaySound
        /// 2: PlaySoundFromResource from internal Embedded Resource
        /// </summary>
        public partial class WMPce
        {
            WindowsMediaPlayer player = new WindowsMediaPlayerClass();

            public WMPce()
            {
                player.PlayStateChange += new PlayStateChangeEventHandler(WMPce_PlayStateChange);
            }

            ~WMPce()
            {
                Free();
            }

            private void WMPce_PlayStateChange(int NewState)
            {
                // State 1 is the stopped state; the player is freed only if its status text also
                // equals the error text held in Chars.
                if (NewState == 1 && player.playState == WMPLib.WMPPlayState.wmppsStopped && player.status == Chars.htmlerror)
                {
                    Free();
                }
            }

            /// <summary>
            /// Spiele einen Soundeffekt, welcher als Embedded Resource vorliegt
            /// </summary>
            /// <param name="resourceName">Name der Resource</param>
            public void PlaySoundFromResource(string resourceName)
            {
                // Hole die Resource im Ziel (cwd+res-Name)
                string f = mcTools.ExecutablePath + Chars._76118c4331a1eb05d + resourceName;

                // An already extracted file is reused, so each resource is written only on the
                // first call for its name.
                if (File.Exists(f) == false)
                {
                    // Assembly
                    Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName);
                    // The resource is looked up in the assembly that called this method; if none
                    // has that name, nothing is written and PlaySound still gets the path.
                    if (stream != null)
                    {
                        FileStream file = new FileStream(f, FileMode.Create);
                        byte[] bytes = new byte[1024];
                        // Copies in 1024-byte blocks until Read returns 0, writing only the bytes
                        // actually read.
                        while (true)
                        {
                            int bytesRead = stream.Read(bytes, 0, 1024);
                            if (bytesRead <= 0)
                            {
                                break;
                            }
                            file.Write(bytes, 0, bytesRead);
                        }
                        file.Close();
                        stream.Close();
                    }
                }

                PlaySound(f);
            }
        }
    }
}
