using Contract.Model;

namespace Contract.Model
{
    /// <summary>
    /// Layout capability view model built from a CapabilityVM, adding live availability and change
    /// notification. The constructor copies identity and network fields and starts availability as
    /// Unknown. The property setters do not notify, so callers must call FirePropertyChanged
    /// themselves after a change.
    /// </summary>
    public class OnlineLayoutCapabilityVM : LayoutCapabilityVM, System.ComponentModel.INotifyPropertyChanged
    {
        public OnlineLayoutCapabilityVM(CapabilityVM capabilityVM)
        {
            // CapabilityId and ControllerId both take DrivableId, so the two ids are equal for
            // every instance built here.
            CapabilityId = capabilityVM.DrivableId;
            ControllerId = capabilityVM.DrivableId;
            ControllerChannel = capabilityVM.Channel;
            CapabilityTypeName = capabilityVM.Capability;
            int capabilityTypeId;
            // CapabilityTypeId is set only when Capability parses as an int; for example "3" gives
            // 3, and otherwise it stays 0 while CapabilityTypeName keeps the raw text.
            if (int.TryParse(capabilityVM.Capability, out capabilityTypeId))
            {
                CapabilityTypeId = capabilityTypeId;
            }
            Availability = Contract.Enums.ControllerAvailability.Unknown;
            DisplayName = capabilityVM.DisplayName;
            Product = capabilityVM.Product;
            IPAddress = capabilityVM.IPAddress;
            MacAddress = capabilityVM.MacAddress;
            DccAddr = capabilityVM.DccAddr;
            SSid = capabilityVM.SSid;
            APSSID = capabilityVM.APSSID;
        }
        public string CapabilityTypeName { get; set; }
        public Contract.Enums.ControllerAvailability Availability { get; set; }
        public string AvailabilityString { get { return Availability.ToString(); } }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; otherwise the call does nothing.
        /// </summary>
        public void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
