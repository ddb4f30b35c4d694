/*
 * Wraps a layout capability for a view that tracks and edits its controller's availability. The
 * constructor copies the source capability's identity, address and command values, sets
 * availability to Unknown and starts with an empty attribute list. Property setters raise no
 * change events themselves, so code that updates Availability or another shown value must then
 * call FirePropertyChanged with that property's name. The object also holds the Xamarin.Forms
 * entry and label controls used while editing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Contract.Enums;

namespace Contract.Model
{
    public class ControllableLayoutCapabilityVM
        : LayoutCapabilityVM, INotifyPropertyChanged
    {
        public List<LayoutCapabilityAttributeVM> Attributes { get; set; }

        /// <summary>
        /// Availability is not copied from capabilityVM; it starts as Unknown whatever the source
        /// held.
        /// </summary>
        public ControllableLayoutCapabilityVM(LayoutCapabilityVM capabilityVM)
        {
            CapabilityId = capabilityVM.CapabilityId;
            ControllerId = capabilityVM.ControllerId;
            ControllerChannel = capabilityVM.ControllerChannel;
            CapabilityCategoryId = capabilityVM.CapabilityCategoryId;
            CapabilityTypeId = capabilityVM.CapabilityTypeId;
            Availability = ControllerAvailability.Unknown;
            DisplayName = capabilityVM.DisplayName;
            CapabilityName = capabilityVM.CapabilityName;
            TypeDisplayName = capabilityVM.TypeDisplayName;
            Product = capabilityVM.Product;
            IPAddress = capabilityVM.IPAddress;
            MacAddress = capabilityVM.MacAddress;
            DccAddr = capabilityVM.DccAddr;
            SSid = capabilityVM.SSid;
            APSSID = capabilityVM.APSSID;
            Command = capabilityVM.Command;
            SettingsCommand = capabilityVM.SettingsCommand;
            Attributes = new List<LayoutCapabilityAttributeVM>();
        }

        public string CapabilityTypeName { get; set; }
        public ControllerAvailability Availability { get; set; }

        /// <summary>
        /// Worked out from Availability on each read, so after Availability changes this name needs
        /// its own PropertyChanged call before a binding shows the new text.
        /// </summary>
        public string AvailabilityString { get { return Availability.ToString(); } }

        public bool Reversed { get; set; }

        public object EditEntry { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public Label EditLabel { get; set; }

        public bool Waiting { get; set; }

        public int FailCount { get; set; }

        public Entry EditDccAddrEntry { get; set; }

        public Label EditDccAddrLabel { get; set; }


        public void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
