/*
 * An observable list of online capability entries that raises collection-change notifications.
 */
namespace Contract
{
    public class CababilityListVM : System.Collections.ObjectModel.ObservableCollection<OnlineCapabilityVM> { }
}
