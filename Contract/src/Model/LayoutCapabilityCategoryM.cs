namespace Contract.Model
{
    /// <summary>
    /// Model pairing a capability category id with its name; IRepository both creates and lists
    /// these.
    /// </summary>
    public class LayoutCapabilityCategoryM
    {
        public int CapabilityCategoryId { get; set; }
        public string CapabilityCategoryName { get; set; }
    }
}
