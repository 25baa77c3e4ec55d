using WMPLib;

namespace brariZa
{
    namespace Misc
    {
        /// <summary>
        /// The playing half of WMPce: plays a file through the media player and frees the player.
        /// </summary>
        public partial class WMPce
        {
            /// <summary>
            /// Plays the sound file; the player starts when its URL is set.
            /// </summary>
            public void PlaySound(string fileName)
            {
                player.URL = fileName;
            }

            /// <summary>
            /// Stops the player and releases its file.
            /// </summary>
            public void Free()
            {
                player.close();
            }
        }
    }
}
