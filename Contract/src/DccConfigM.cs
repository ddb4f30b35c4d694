/*
 * Describes a DCC configuration by numeric id, uuid string, vendor and product names, and the
 * DccFunctionM entries it offers. The uuid is stored as text, and DccConfigGuid converts to and
 * from a Guid on each access. DisplayName is built from the two names.
 */
using System;

namespace Contract
{
    public class DccConfigM
    {
        private int _dccConfigId;
        private string _dccConfigUuid;
        private string _productName;
        private string _vendorName;

        public int DccConfigId
        {
            get
            {
                return _dccConfigId;
            }
            set
            {
                _dccConfigId = value;
            }
        }
        /// <summary>
        /// A read-only alias that returns the same backing field as DccConfigId.
        /// </summary>
        public int ConfigId
        {
            get
            {
                return _dccConfigId;
            }
        }

        public string DccConfigUuid
        {
            get
            {
                return _dccConfigUuid;
            }
            set
            {
                _dccConfigUuid = value;
            }
        }

        /// <summary>
        /// The getter parses the stored string on every read, so a null uuid throws
        /// ArgumentNullException and a malformed one throws FormatException.
        /// </summary>
        public Guid DccConfigGuid
        {
            get
            {
                return new Guid(_dccConfigUuid);
            }
            set
            {
                // Stores the value as 32 uppercase hex digits with no hyphens. For example,
                // 12345678-90ab-cdef-1234-567890abcdef becomes 1234567890ABCDEF1234567890ABCDEF.
                _dccConfigUuid = value.ToString().Replace("-", "").Replace("{", "").Replace("}", "").ToUpper();
            }
        }

        public string ProductName
        {
            get
            {
                return _productName;
            }
            set
            {
                _productName = value;
            }
        }

        public string VendorName
        {
            get
            {
                return _vendorName;
            }
            set
            {
                _vendorName = value;
            }
        }

        public DccFunctionM[] Functions { get; set; }

        public string DisplayName
        {
            get
            {
                // The hyphen appears only when both names are non-empty. Vendor "V" with product
                // "P" gives "V-P", and a null vendor with "P" gives "P".
                var del=string.IsNullOrEmpty(VendorName) || string.IsNullOrEmpty(ProductName)? string.Empty : "-";
                return (VendorName ?? string.Empty) + del + (ProductName ?? string.Empty);
            }
        }
    }

    /// <summary>
    /// One function of a DCC configuration, with its number, labels and latching flags, and no
    /// logic of its own.
    /// </summary>
    public class DccFunctionM
    {
        private string _displayName;
        private string _description;
        private int _dccFunction;
        private bool _latching;
        private bool _displayLatched;
        private bool _isSpecial;
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }        
        public int DccFunction
        {
            get
            {
                return _dccFunction;
            }
            set
            {
                _dccFunction = value;
            }
        }

        public bool Latching
        {
            get
            {
                return _latching;
            }
            set
            {
                _latching = value;
            }
        }

        public bool DisplayLatched
        {
            get
            {
                return _displayLatched;
            }
            set
            {
                _displayLatched = value;
            }
        }

        public bool IsSpecial
        {
            get
            {
                return _isSpecial;
            }
            set
            {
                _isSpecial = value;
            }
        }
    }
}
