/*
 * An observable list of layout capability categories for binding.
 */
namespace Contract
{
    public class LayoutCapabilityCategoryListVM : System.Collections.ObjectModel.ObservableCollection<Contract.Model.LayoutCapabilityCategoryM> { }
}
