/*
 * The base record for anything drivable, with direction, lights, mode, protocol flags, a DCC
 * config Guid and a sound schedule id. Subclasses override IPAddresses to report their devices.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace Contract
{
    [Table("DrivableVM")]
    public class DrivableVM
    {
        public int DrivableId { get; set; }
        public string DisplayName { get; set; }
        public int Forward { get; set; }
        public int FLights { get; set; }
        public int RLights { get; set; }
        public int DrivingMode { get; set; }
        public int SoundCapabilityId { get; set; }
        public bool IsDCC { get; set; } = false;
        public bool IsWifiDC { get; set; } = false;
        public bool IsNCEBus { get; set; } = false;
        /// <summary>
        /// A non-drivable flag cancels DCC drivability even when IsDCC is true.
        /// </summary>
        public bool IsDCCDrivable { get => IsDCC && !IsNonDrivable; }
        /// <summary>
        /// Non-drivable is checked first, so it wins over IsDCC.
        /// </summary>
        public string IsDCCText { get { return IsNonDrivable ? "Non-Drivable" : IsDCC ? "Wi-Fi/DCC" : "Wi-Fi Loco";  } }
        public bool IsNonDrivable { get; set; } = false;
        public Guid DccConfigGuid { get; set; }

        /// <summary>
        /// Normalized the same way as DccConfigM stores its uuid, as uppercase hex with no hyphens
        /// or braces.
        /// </summary>
        public string DccConfigUUid => DccConfigGuid.ToString().Replace("{", "").Replace("}", "").Replace("-", "").ToUpper();

        /// <summary>
        /// The base returns an empty sequence, and subclasses replace it.
        /// </summary>
        public virtual IEnumerable<string> IPAddresses => new string[] { };

        public string SoundScheduleUId { get; set; }
    }
}
