/*
 * Binds one attribute of a layout capability to its current raw value. Setting RawValue looks up
 * the matching state and sets ValueState to its display name, or to its reversed name when the
 * owning capability is reversed. ValueState then sets IsAvailable, so one assignment raises
 * IsAvailable, ValueState and RawValue events, in that order. States are matched only when
 * RawValue is assigned, so states added later take effect on the next assignment.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Contract.Enum;
using Contract.Model;

namespace Contract
{
    public class LayoutCapabilityAttributeVM : LayoutCapabilityTypeAttributeVM, INotifyPropertyChanged
    {
        private string _rawValue;
        private bool _isAvailable;
        public event PropertyChangedEventHandler PropertyChanged;

        public LayoutCapabilityAttributeVM(LayoutCapabilityTypeAttributeVM attribute, ControllableLayoutCapabilityVM layoutCapability)
        {
            // This must come before RawValue is set, because the RawValue setter reads
            // LayoutCapability.Reversed, and a null capability throws there.
            LayoutCapability = layoutCapability;
            CapabilityTypeAttributeId = attribute.CapabilityTypeAttributeId;
            CapabilityTypeId = attribute.CapabilityTypeId;
            AttributeName = attribute.AttributeName;
            AttributeType = attribute.AttributeType;
            // States is still null at this point, so the lookup gives "Unknown", and IsAvailable
            // starts false.
            RawValue = string.Empty;
            Command = attribute.Command;
            States = new List<LayoutCapabilityTypeAttributeStateM>();
        }
        public ControllableLayoutCapabilityVM LayoutCapability { get; set; }
        public List<LayoutCapabilityTypeAttributeStateM> States { get; set; }
        public string RawValue
        {
            get
            {
                return _rawValue;
            }
            set
            {
                _rawValue = value;
                if (!LayoutCapability.Reversed)
                {
                    // The first state whose raw value matches exactly is used. No match, or a
                    // match with a null display name, gives "Unknown".
                    ValueState = States?.FirstOrDefault(st => st.AttributeRawValue == _rawValue)?.StateDisplayName ?? "Unknown";
                }
                else
                {
                    ValueState = States?.FirstOrDefault(st => st.AttributeRawValue == _rawValue)?.StateReversedDisplayName ?? "Unknown";
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RawValue)));
            }
        }

        private string _valueState = "Unknown";
        public string ValueState
        {
            get
            {
                return _valueState;
            }
            set
            {
                _valueState = value;
                // Any value equal to "Unknown" counts as unavailable, including a state whose
                // display name is literally "Unknown".
                IsAvailable = _valueState != "Unknown";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueState)));
            }
        }
        public bool IsAvailable
        {
            get
            {
                return _isAvailable;
            }
            set
            {
                _isAvailable = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAvailable)));
            }
        }
    }
}
