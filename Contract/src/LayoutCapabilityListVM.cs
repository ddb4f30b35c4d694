/*
 * An observable list of controllable layout capabilities for binding.
 */
namespace Contract
{    
    public class LayoutCapabilityListVM : System.Collections.ObjectModel.ObservableCollection<Contract.Model.ControllableLayoutCapabilityVM> { }
}
