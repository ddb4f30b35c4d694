/*
 * An observable list of sound capabilities for binding.
 */
namespace Contract
{
    public class SoundCapabilityListVM : System.Collections.ObjectModel.ObservableCollection<Contract.Model.SoundCapabilityVM> { }
}
