using Contract.Model;

namespace Contract.Model
{
    /// <summary>
    /// Sound counterpart of OnlineLayoutCapabilityVM: it builds a sound capability view model from
    /// a CapabilityVM, starts availability as Unknown, and notifies only through
    /// FirePropertyChanged.
    /// </summary>
    public class OnlineSoundCapabilityVM : SoundCapabilityVM, System.ComponentModel.INotifyPropertyChanged
    {
        public OnlineSoundCapabilityVM(CapabilityVM capabilityVM)
        {
            // Both ids come from DrivableId, so CapabilityId equals ControllerId for every
            // instance built here.
            CapabilityId = capabilityVM.DrivableId;
            ControllerId = capabilityVM.DrivableId;
            ControllerChannel = capabilityVM.Channel;
            // Unlike the layout version, no numeric type id is parsed from this text and no DCC
            // address is copied.
            CapabilityTypeName = capabilityVM.Capability;
            Availability = Contract.Enums.ControllerAvailability.Unknown;
            DisplayName = capabilityVM.DisplayName;
            Product = capabilityVM.Product;
            IPAddress = capabilityVM.IPAddress;
            MacAddress = capabilityVM.MacAddress;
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
