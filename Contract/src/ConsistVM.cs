/*
 * Models a consist of locomotives. ConsistVM holds the member list and the lead and tail locos.
 * ConsistMemberLocoVM adds display and live speed data for each member. ConsistMemberVM is the
 * stored row that keeps only the persisted member fields.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace Contract
{
    [Table("ConsistVM")]
    public class ConsistVM : DrivableVM
    {
        /// <summary>
        /// The list is created once per instance, and Locos returns this same list, so adding or
        /// removing through Locos changes what IPAddresses yields.
        /// </summary>
        private List<ConsistMemberLocoVM> _locos = new List<ConsistMemberLocoVM>();

        /// <summary>
        /// Evaluated lazily in list order with one entry per member, so null addresses and
        /// duplicates pass through unchanged.
        /// </summary>
        public override IEnumerable<string> IPAddresses => _locos.Select(l => l.IPAddress);

        public IList<ConsistMemberLocoVM> Locos => _locos;
        public CapabilityVM LeadLoco { get; set; }
        public CapabilityVM TailLoco { get; set; }
    }

    public class ConsistMemberLocoVM
    {
        public int ConsistId { get; set; }
        public int DrivableId { get; set; }
        public int SequenceNumber { get; set; }

        public string DisplayName { get; set; }
        public string IPAddress { get; set; }
        public int Channel { get; set; }
        public string MacAddress { get; set; }
        public bool Coupled { get; set; }
        /// <summary>
        /// Derived from Coupled on every read and never stored.
        /// </summary>
        public string CoupledText
        {
            get { return Coupled ? "Coupled" : "Uncoupled"; }
        }
        public bool Forward { get; set; }
        public string ForwardText
        {
            get { return Forward ? "Forward" : "Reverse"; }
        }
        public int Range1DeltaSpeed { get; set; }
        public int Range2DeltaSpeed { get; set; }
        public int Range3DeltaSpeed { get; set; }
        public int Range4DeltaSpeed { get; set; }
        public int Range5DeltaSpeed { get; set; }

        public int HeartbeatFailCount { get; set; }

        public int ScaleSpeed { get; set; }
        public int FilteredTarget { get; set; }
        public int FilteredTargetReturned { get; set; }
    }


    /// <summary>
    /// The row type for the ConsistMemberVM table, with no display text and no live speed or
    /// heartbeat fields.
    /// </summary>
    [Table("ConsistMemberVM")]
    public class ConsistMemberVM
    {
        public int ConsistId { get; set; }
        public int DrivableId { get; set; }
        public int SequenceNumber { get; set; }
        public bool Coupled { get; set; }
        public bool Forward { get; set; }
        public int Range1DeltaSpeed { get; set; }
        public int Range2DeltaSpeed { get; set; }
        public int Range3DeltaSpeed { get; set; }
        public int Range4DeltaSpeed { get; set; }
        public int Range5DeltaSpeed { get; set; }
    }


}
