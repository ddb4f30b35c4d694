/*
 * One possible state of an attribute. AttributeRawValue is what LayoutCapabilityAttributeVM
 * matches to choose the normal or reversed display name.
 */
namespace Contract
{
    public class LayoutCapabilityTypeAttributeStateM
    {
        public int CapabilityTypeAttributeStateId { get; set; }
        public int CapabilityTypeAttributeNextStateId { get; set; }
        public int CapabilityTypeAttributeId { get; set; }
        public int CapabilityTypeId { get; set; }
        public string StateDisplayName { get; set; }
        public string StateReversedDisplayName { get; set; }
        public string AttributeRawValue { get; set; }
    }
}
