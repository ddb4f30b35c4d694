/*
 * Describes one attribute of a layout capability type, with its name, type and command. It has no
 * logic.
 */
using System;

namespace Contract
{
    public class LayoutCapabilityTypeAttributeM
    {
        public int CapabilityTypeAttributeId { get; set; }
        public int CapabilityTypeId { get; set; }
        public string AttributeName { get; set; }
        public Contract.Enum.CapabilityAttributeType AttributeType { get; set; }
        public string Command { get; set; }
    }
}
