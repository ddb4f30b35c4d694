namespace Contract
{
    /// <summary>
    /// Observable list of manual scheduled sounds that raises change events on add and remove.
    /// </summary>
    public class ManualScheduledSoundListVM : System.Collections.ObjectModel.ObservableCollection<Contract.Model.ManualScheduledSoundVM> { }
}
