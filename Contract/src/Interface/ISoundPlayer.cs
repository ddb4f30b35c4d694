namespace Contract.Interface
{
    /// <summary>
    /// Contract for playing sound files, mostly on numbered channels that Stop addresses.
    /// </summary>
    public interface ISoundPlayer
    {
        void PlayRepeat(string fileName, int channel, double duration);
        /// <summary>
        /// Like PlayRepeat, but with an extra period given in milliseconds.
        /// </summary>
        void PlayCyclic(string fileName, int channel, double duration, int periodMSec);
        void Stop(int channel);
        void PlayOnce(string fileName);
    }
}
