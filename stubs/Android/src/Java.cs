// Stands in for the Java.Lang, Java.IO, Java.Util and Java.Net types of Mono.Android that the Android head uses.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Thread : Object
    {
        private readonly string _name;

        public Thread(string threadName)
        {
            _name = threadName;
        }

        public string Name => _name;

        /// <summary>
        /// Starts a new background thread on each call, so it never keeps the process alive,
        /// whereas Java throws when a thread is started a second time.
        /// </summary>
        public virtual void Start()
        {
            var thread = new System.Threading.Thread(Run) { IsBackground = true, Name = _name };
            thread.Start();
        }

        public virtual void Run()
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = path;
        }

        public string AbsolutePath { get; }

        public string Path => AbsolutePath;

        public override string ToString() => AbsolutePath;
    }
}

namespace Java.Util
{
    public class BitSet : Java.Lang.Object
    {
        private System.Collections.Generic.HashSet<int> _bits = new System.Collections.Generic.HashSet<int>();

        public void Set(int bitIndex) => _bits.Add(bitIndex);

        public void Clear(int bitIndex) => _bits.Remove(bitIndex);

        public bool Get(int bitIndex) => _bits.Contains(bitIndex);
    }
}

namespace Java.Net
{
    /// <summary>
    /// The phone's network adapters. Wired adapters are named by the setting LOCO_WIRED_ADAPTERS,
    /// e.g. "eth0,eth1"; unset means the phone has none.
    /// </summary>
    public class NetworkInterface : Java.Lang.Object
    {
        public string Name { get; private set; }

        public bool IsUp => true;

        public static System.Collections.Generic.IEnumerable<NetworkInterface> GetNetworkInterfaces()
        {
            string adapters = System.Environment.GetEnvironmentVariable("LOCO_WIRED_ADAPTERS") ?? string.Empty;
            foreach (string name in adapters.Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries))
            {
                yield return new NetworkInterface { Name = name };
            }
        }
    }
}
