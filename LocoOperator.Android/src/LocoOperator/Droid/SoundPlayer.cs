/*
 * Plays sound files from the public Downloads folder through Android's MediaPlayer, either once
 * with no channel or on a numbered channel that holds at most one player. PlayRepeat and
 * PlayCyclic both go through PlayOnChannel. It leaves a channel alone if the channel already plays
 * the same file with the same period; otherwise it stops the channel and starts the new sound. A
 * cyclic channel also has a Timer that acts on its player every period. Stop disposes that timer,
 * releases the player and frees the channel, and every change to the channel dictionary happens
 * under a lock on it.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Media;
using Android.OS;
using Contract.Interface;
using LocoOperator.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(SoundPlayer))]
namespace LocoOperator.Droid
{
    /// <summary>
    /// Plays a sound pack's files from the Downloads folder, where the packs are. Each channel has
    /// one player; asking a channel for the sound it already plays leaves it playing.
    /// </summary>
    public class SoundPlayer : ISoundPlayer
    {
        private class ChannelPlayer
        {
            public string FileName;
            public int PeriodMSec;
            public MediaPlayer Player;
            public Timer Timer;
        }

        /// <summary>
        /// Keyed by channel number; an entry lasts from PlayOnChannel until Stop removes it.
        /// </summary>
        private Dictionary<int, ChannelPlayer> _channels = new Dictionary<int, ChannelPlayer>();

        private string FolderPath => Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads).AbsolutePath;

        private MediaPlayer Play(string fileName, bool looping)
        {
            var player = new MediaPlayer();
            player.SetDataSource(Path.Combine(FolderPath, fileName));
            player.Looping = looping;
            // Prepare loads synchronously, so the calling thread waits until the player can start.
            player.Prepare();
            player.Start();
            return player;
        }

        public void PlayOnce(string fileName)
        {
            var player = Play(fileName, false);
            // This player belongs to no channel, so Stop cannot end it. It is released only when
            // playback completes.
            player.Completion += (sender, e) => player.Release();
        }

        // Loops the file for as long as the channel is asked for it.
        public void PlayRepeat(string fileName, int channel, double duration) => PlayOnChannel(fileName, channel, 0);

        // Restarts the file every period, e.g. one cycle of chuffs.
        public void PlayCyclic(string fileName, int channel, double duration, int periodMSec) => PlayOnChannel(fileName, channel, periodMSec);

        private void PlayOnChannel(string fileName, int channel, int periodMSec)
        {
            lock (_channels)
            {
                // The same file and period means the request repeats what is already playing, so
                // the sound continues without a restart.
                if (_channels.TryGetValue(channel, out ChannelPlayer playing) && playing.FileName == fileName && playing.PeriodMSec == periodMSec)
                {
                    return;
                }
                // Stop takes the same lock again; C# locks are re-entrant, so this works inside
                // the lock.
                Stop(channel);
                // A period of 0 makes MediaPlayer loop the file itself; a positive period plays
                // the file once and leaves the rest to the timer.
                var channelPlayer = new ChannelPlayer { FileName = fileName, PeriodMSec = periodMSec, Player = Play(fileName, periodMSec == 0) };
                if (periodMSec > 0)
                {
                    // Fires first after one period and then every period, on a thread-pool thread,
                    // outside the lock.
                    channelPlayer.Timer = new Timer(state =>
                    {
                        channelPlayer.Player.Stop();
                        channelPlayer.Player.Start();
                    }, null, periodMSec, periodMSec);
                }
                _channels[channel] = channelPlayer;
            }
        }

        public void Stop(int channel)
        {
            lock (_channels)
            {
                if (_channels.TryGetValue(channel, out ChannelPlayer playing))
                {
                    // Disposing the timer first stops further ticks for this channel before its
                    // player is released.
                    playing.Timer?.Dispose();
                    playing.Player.Release();
                    _channels.Remove(channel);
                }
            }
        }
    }
}
