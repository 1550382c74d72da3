/*
 * Plays one beep sound through a single MediaPlayer that is opened once in the constructor. Both
 * beep methods play the same sound and ignore vibrate. When playback ends, the player is rewound
 * and stopped so the next Play starts from the beginning.
 */
using System;
using System.Windows.Media;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Wpf.Features.Infrastructure
{
    internal sealed class WpfBeepService : IBeepService
    {
        private readonly MediaPlayer _mediaPlayer;

        public WpfBeepService()
        {
            Uri mp3File = new Uri(@"./Resources/scanner_beep.mp3", UriKind.Relative);
            _mediaPlayer = new MediaPlayer();
            _mediaPlayer.Open(mp3File);
            _mediaPlayer.Volume = double.MaxValue;
            _mediaPlayer.MediaEnded += MediaPlayerOnMediaEnded;
        }

        /// <summary>
        /// Rewinding to zero before Stop lets the next Play start the beep from the beginning.
        /// </summary>
        private void MediaPlayerOnMediaEnded(object sender, EventArgs eventArgs)
        {
            try
            {
                _mediaPlayer.Position = TimeSpan.Zero;
                _mediaPlayer.Stop();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Any playback exception is swallowed, so a failed beep never reaches the caller.
        /// </summary>
        public void ScannerBeep(bool vibrate)
        {
            try
            {
                _mediaPlayer.Play();
            }
            catch (Exception)
            {
            }
        }

        public void ItemAddedBeep(bool vibrate)
        {
            try
            {
                _mediaPlayer.Play();
            }
            catch (Exception)
            {
            }
        }
    }
}
