// Stands in for Android.Media.MediaPlayer of Mono.Android: the phone's speaker. It prints what it
// would play, one line a call, e.g. "[speaker] play /home/u/Download/horn.wav (looping)".
using System;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        private string _source;

        public bool Looping { get; set; }

        public bool IsPlaying { get; private set; }

        public event EventHandler Completion;

        public void SetDataSource(string path)
        {
            _source = path;
        }

        public void Prepare()
        {
        }

        public void Start()
        {
            IsPlaying = true;
            Console.WriteLine("[speaker] play " + _source + (Looping ? " (looping)" : string.Empty));
        }

        public void Stop()
        {
            if (IsPlaying)
            {
                IsPlaying = false;
                Console.WriteLine("[speaker] stop " + _source);
            }
        }

        public void Reset()
        {
            Stop();
            _source = null;
        }

        public void Release()
        {
            Stop();
        }
    }
}
