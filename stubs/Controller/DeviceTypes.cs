// Stands in for the Wi-Fi controller devices: small records of what a device offers and receives.
namespace Controller
{
    /// <summary>
    /// One capability entry of a device's discover reply. Type 21 = loco, 50 = sound, 10, 11, 12,
    /// 20, 30, 31, 34 = layout capability types.
    /// </summary>
    public class DeviceCapability
    {
        public DeviceCapability(int type, int channel, string name = null)
        {
            Type = type;
            Channel = channel;
            Name = name;
        }

        public int Type { get; }
        public int Channel { get; }
        public string Name { get; }
    }

    /// <summary>
    /// One ssdState selection received by a sound controller.
    /// </summary>
    public class SoundSelection
    {
        public int Address { get; set; }
        public string Name { get; set; }
        public int Value { get; set; }

        public override string ToString() => $"{Address}:{Name}={Value}";
    }

    /// <summary>
    /// A manual scheduled sound a sound controller reports on GET /sndSched. SignalUuid (32
    /// upper-case hex) is the name the app sends back in ssdState.
    /// </summary>
    public class ScheduledSound
    {
        public string Name { get; set; }
        public string SignalUuid { get; set; }
        public string ButtonUuid { get; set; }
        public int ItrFlags { get; set; }
    }

    /// <summary>
    /// One request as it reached a device.
    /// </summary>
    public class DeviceRequest
    {
        public string Address { get; set; }
        public string Method { get; set; }
        public string Path { get; set; }
        public string Body { get; set; }

        public override string ToString() => $"{Address} {Method} {Path} {Body}".TrimEnd();
    }
}
