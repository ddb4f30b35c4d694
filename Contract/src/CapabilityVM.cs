/*
 * Describes one networked device that can be driven, with its network identity, channel and DCC
 * address, and maps it to the CapabilityVM table.
 */
using System.Collections.Generic;
using SQLite;

namespace Contract
{
    [Table("CapabilityVM")]
    public class CapabilityVM: DrivableVM
    {
        public string Capability { get; set; }
        public string Product { get; set; }
        public string IPAddress { get; set; }
        public string MacAddress { get; set; }
        public string SSid { get; set; }
        public string APSSID { get; set; }
        public Contract.Enums.NetworkType APNetType { get; set; }

        public int Channel { get; set; }
        public int DccAddr { get; set; }

        /// <summary>
        /// These single-letter members are write-only and set Channel, DccAddr, Capability and
        /// DisplayName. They have no getters, so values are read back through the full names.
        /// </summary>
        public int C { set { Channel = value; } }
        public int A { set { DccAddr = value; } }
        public string c { set { Capability = value; } }
        public string N { set { DisplayName = value; } }


        /// <summary>
        /// Always yields exactly one element, even when IPAddress is null.
        /// </summary>
        public override IEnumerable<string> IPAddresses => new[] { IPAddress };
    }
}
