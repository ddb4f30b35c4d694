/*
 * Holds the list of known controller networks and the chosen home network, and notifies listeners
 * only when the home network changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Contract
{
    public class InstallVM: INotifyPropertyChanged
    {
        private List<ControllerNetVM> _controllerNets;
        private ControllerNetVM _homeNet;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<ControllerNetVM> ControllerNets
        {
            get
            {
                return _controllerNets;
            }
            // Replacing the list raises no PropertyChanged, unlike HomeNet.
            set
            {
                _controllerNets = value;
            }
        }

        public ControllerNetVM HomeNet
        {
            get
            {
                return _homeNet;
            }
            set
            {
                _homeNet = value;
                // The event fires on every assignment, even when the same value is set again.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HomeNet)));
            }
        }
    }
}
