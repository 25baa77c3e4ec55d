// STAND-IN for WMPLib, the Windows Media Player COM library, which Linux lacks.
// It holds only what brariZa's WMPce calls. There is no sound device behind it: setting URL
// "plays" the file at once, so the state goes to playing and then to stopped, and a file that
// cannot be read ends in the "error" status.
using System.IO;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPlaying = 3
    }

    public delegate void PlayStateChangeEventHandler(int NewState);

    public interface WindowsMediaPlayer
    {
        event PlayStateChangeEventHandler PlayStateChange;
        string URL { get; set; }
        WMPPlayState playState { get; }
        string status { get; }
        void close();
    }

    public class WindowsMediaPlayerClass : WindowsMediaPlayer
    {
        private string url = string.Empty;
        private WMPPlayState state = WMPPlayState.wmppsUndefined;
        private string playerStatus = string.Empty;

        public event PlayStateChangeEventHandler PlayStateChange;

        public string URL
        {
            get { return url; }
            set
            {
                url = value;
                if (File.Exists(value))
                {
                    playerStatus = "Playing";
                    SetState(WMPPlayState.wmppsPlaying);
                    playerStatus = "Stopped";
                }
                else
                {
                    playerStatus = "error";
                }
                SetState(WMPPlayState.wmppsStopped);
            }
        }

        public WMPPlayState playState
        {
            get { return state; }
        }

        public string status
        {
            get { return playerStatus; }
        }

        public void close()
        {
            url = string.Empty;
            playerStatus = string.Empty;
            state = WMPPlayState.wmppsUndefined;
        }

        private void SetState(WMPPlayState newState)
        {
            state = newState;
            if (PlayStateChange != null)
                PlayStateChange((int)newState);
        }
    }
}
