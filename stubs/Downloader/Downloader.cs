/*
 * Stand-in for the Downloader library, which fetches the anti-malware definitions. Nothing calls a
 * download; only its event handler is set, and it is kept.
 */
namespace Downloader
{
    public class DownloaderControl
    {
        public delegate void DownloadEventHandler(string DisplayString, int PercentDone, int DebugLevel, bool Display);

        private DownloadEventHandler Handler;

        public void InitializeEventHandler(DownloadEventHandler handler)
        {
            Handler = handler;
        }
    }
}
