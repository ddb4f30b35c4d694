/*
 * Wraps a stored CapabilityVM for a live device list and adds an availability state, a choice of
 * DCC configurations and property-change notification. No setter raises the event itself, so
 * callers invoke FirePropertyChanged with the name of whatever they changed. Assigning DccConfig
 * keeps the inherited DccConfigGuid in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Contract.Enums;

namespace Contract
{
    public class OnlineCapabilityVM : CapabilityVM, INotifyPropertyChanged
    {
        private DccConfigM _dccConfig;

        /// <summary>
        /// Copies only the fields listed here. APNetType, DrivingMode, IsDCC, IsWifiDC, IsNCEBus
        /// and IsNonDrivable keep their defaults. Availability starts as Unknown.
        /// </summary>
        public OnlineCapabilityVM(CapabilityVM capabilityVM)
        {
            Capability = capabilityVM.Capability;
            Product = capabilityVM.Product;
            DisplayName = capabilityVM.DisplayName;
            Channel = capabilityVM.Channel;
            DccAddr = capabilityVM.DccAddr;
            Forward = capabilityVM.Forward;
            FLights = capabilityVM.FLights;
            RLights = capabilityVM.RLights;
            DrivableId = capabilityVM.DrivableId;
            IPAddress = capabilityVM.IPAddress;
            MacAddress = capabilityVM.MacAddress;
            SSid = capabilityVM.SSid;
            APSSID = capabilityVM.APSSID;
            SoundCapabilityId = capabilityVM.SoundCapabilityId;
            // Copying only the Guid leaves DccConfig null until it is assigned, even when this
            // Guid is set.
            DccConfigGuid = capabilityVM.DccConfigGuid;
            SoundScheduleUId = capabilityVM.SoundScheduleUId;
            Availability = ControllerAvailability.Unknown;
        }

        /// <summary>
        /// Changing this raises no event on its own, and AvailabilityString is derived from it on
        /// each read.
        /// </summary>
        public Contract.Enums.ControllerAvailability Availability { get; set; }
        public string AvailabilityString => Availability.ToString();

        public event PropertyChangedEventHandler PropertyChanged;

        public void FirePropertyChanged(string propertyName)
        {
            // With no subscribers the call does nothing. The name is passed through unchecked.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public IEnumerable<DccConfigM> AvailDccConfigs { get; set; }
        public DccConfigM DccConfig
        {
            get
            {
                return _dccConfig;
            }
            set
            {
                _dccConfig = value;
                // Null clears the Guid to Guid.Empty. A non-null config reads
                // DccConfigM.DccConfigGuid, which parses its uuid string and throws if that string
                // is null or malformed.
                DccConfigGuid = _dccConfig?.DccConfigGuid ?? Guid.Empty;
            }
        }

        public string DccAddrStr
        {
            get
            {
                // D2 pads to at least two digits, so 3 gives "DCC Adr 03" and 123 gives "DCC Adr
                // 123". The width of 1 never adds padding.
                return String.Format("DCC Adr {0,1:D2}", DccAddr);
            }
        }
    }
}
