/*
 * The attribute definition that the LayoutCapabilityAttributeVM constructor copies field by field
 * into a live attribute.
 */
using System;

namespace Contract
{
    public class LayoutCapabilityTypeAttributeVM
    {
        public int CapabilityTypeAttributeId { get; set; }
        public int CapabilityTypeId { get; set; }
        public string AttributeName { get; set; }
        public Contract.Enum.CapabilityAttributeType AttributeType { get; set; }
        public string Command { get; set; }

    }
}
