/*
 * Static tables describe the device capabilities the app works with: three categories, seven
 * capability types, thirteen attributes belonging to those types, and the discrete states each
 * attribute can take. Entries refer to each other by integer id rather than by object reference. A
 * type cites its category, an attribute cites its type, and a state cites both its attribute and
 * its type. Each state also names a next state, so the states of one attribute form chains ending
 * in loops that a caller can walk to find the state after the current one. AttributeRawValue
 * stores each state's value as a string beside its two display labels.
 */
using Contract.Enum;
using Contract.Util;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;

namespace Contract.Model
{
    /// <summary>
    /// The tables are static fields, so every DeviceTypesVM instance and all other code share the
    /// same array objects. Replacing an array slot, or assigning a new array to one of these
    /// fields, is seen by every reader. The two instance properties are the only state that differs
    /// between instances.
    /// </summary>
    public class DeviceTypesVM
    {
        /// <summary>
        /// This is a static field, not a const, so readers get its value at run time rather than a
        /// copy compiled into their own code. Any code can also assign it a new value.
        /// </summary>
        public static int CurrentDBVersion = 38;

        /// <summary>
        /// The private setter means only DeviceTypesVM's own members can assign this sequence;
        /// other code can read and enumerate it but not replace it. Its element type is the same as
        /// that of StandardCapabilitiesTypes.
        /// </summary>
        public IEnumerable<LayoutCapabilityTypeM> CababilityTypes { get; private set; }

        /// <summary>
        /// Same access rule as CababilityTypes: only code inside DeviceTypesVM can assign it. Its
        /// elements have the type used in StandardCapabilityTypeAttributes, whose CapabilityTypeId
        /// values point into the type list.
        /// </summary>
        public IEnumerable<LayoutCapabilityTypeAttributeM> CababilityTypeAttributes { get; private set; }


        /// <summary>
        /// Category ids here are the literals 1 to 3, while each capability type below picks its
        /// category by casting a CapabilityCategoryTypeEnum member to int. The two agree only if
        /// Switch, Power and Light convert to 1, 2 and 3 respectively. Changing either side alone
        /// leaves types pointing at the wrong category or at none.
        /// </summary>
        public static LayoutCapabilityCategoryM[] StandardCapabilityCategories =
        {
            new LayoutCapabilityCategoryM()
            {
                // CapabilityCategoryId is the key that LayoutCapabilityTypeM.CapabilityCategoryId
                // refers to; CapabilityCategoryName is the text label for the category.
                CapabilityCategoryId = 1,
                CapabilityCategoryName = "Switch"
            },
            new LayoutCapabilityCategoryM()
            {
                CapabilityCategoryId = 2,
                CapabilityCategoryName = "Power"
            },
            new LayoutCapabilityCategoryM()
            {
                CapabilityCategoryId = 3,
                CapabilityCategoryName = "Light"
            }
        };

        /// <summary>
        /// The seven types are listed out of id order (10, 20, 30, 31, 34, 11, 12), so code must
        /// find a type by CapabilityTypeId, not by array position. Types 10 and 11 share
        /// DisplayName and Command and differ only in id and SettingsCommand ("settings" against
        /// "swSetngs"), so DisplayName cannot tell them apart. Types 30, 31 and 34 all use Command
        /// "powerBlock" with SettingsCommand "settings"; only 11 and 12 have settings strings of
        /// their own. Three types are in Switch (10, 11, 12), three in Power (30, 31, 34) and one,
        /// 20, in Light.
        /// </summary>
        public static LayoutCapabilityTypeM[] StandardCapabilitiesTypes =
        {

            new LayoutCapabilityTypeM()
            {
                // CapabilityTypeId is the key that attributes and states cite. Command and
                // SettingsCommand are strings stored per type; attribute 13 below is the only
                // attribute that also carries a Command of its own.
                CapabilityTypeId = 10,
                CapabilityCategoryId = (int)CapabilityCategoryTypeEnum.Switch,
                DisplayName = "Switch M/C Control",
                Command = "switch",
                SettingsCommand = "settings"
            },
            new LayoutCapabilityTypeM()
            {
                CapabilityTypeId = 20,
                CapabilityCategoryId = (int)CapabilityCategoryTypeEnum.Light,
                DisplayName = "General Purpose Current Control",
                Command = "discrete",
                SettingsCommand = "settings"
            },
            new LayoutCapabilityTypeM()
            {
                CapabilityTypeId = 30,
                CapabilityCategoryId = (int)CapabilityCategoryTypeEnum.Power,
                DisplayName = "Power District Control",
                Command = "powerBlock",
                SettingsCommand = "settings"
            },
            new LayoutCapabilityTypeM()
            {
                CapabilityTypeId = 31,
                CapabilityCategoryId = (int)CapabilityCategoryTypeEnum.Power,
                DisplayName = "Quad Drive Power District Control",
                Command = "powerBlock",
                SettingsCommand = "settings"
            },
            new LayoutCapabilityTypeM()
            {
                CapabilityTypeId = 34,
                CapabilityCategoryId = (int)CapabilityCategoryTypeEnum.Power,
                DisplayName = "Dual Drive Power District Control",
                Command = "powerBlock",
                SettingsCommand = "settings"
            },
            new LayoutCapabilityTypeM()
            {
                CapabilityTypeId = 11,
                CapabilityCategoryId = (int)CapabilityCategoryTypeEnum.Switch,
                DisplayName = "Switch M/C Control",
                Command = "switch",
                SettingsCommand = "swSetngs"
            },
            new LayoutCapabilityTypeM()
            {
                CapabilityTypeId = 12,
                CapabilityCategoryId = (int)CapabilityCategoryTypeEnum.Switch,
                DisplayName = "DCC Accessory Control",
                Command = "accsry",
                SettingsCommand = "acSetngs"
            }
        };

        /// <summary>
        /// The thirteen attributes are all of AttributeType Integer and are listed out of id order.
        /// Types 10, 11, 12 and 20 have one attribute each (1, 9, 14 and 3). The other types repeat
        /// names. Type 30 has two "up" attributes (2 and 12) plus "extInEn" (13). Type 31 has three
        /// "mode" attributes (10, 8, 11), and type 34 has three more (16, 15, 17). A lookup by
        /// CapabilityTypeId and AttributeName therefore matches several entries.
        /// CapabilityTypeAttributeId is what separates them, and it is the id each state cites.
        /// Only attribute 13 sets Command in its initializer.
        /// </summary>
        public static LayoutCapabilityTypeAttributeM[] StandardCapabilityTypeAttributes =
        {
            new LayoutCapabilityTypeAttributeM()
            {
                // Attribute 1 belongs to type 10, and its two states (ids 1 and 2) open the state
                // table. Attribute 9, next, is the matching "thrown" attribute for type 11.
                CapabilityTypeAttributeId = 1,
                CapabilityTypeId = 10,
                AttributeName = "thrown",
                AttributeType = CapabilityAttributeType.Integer
            }
            ,
            new LayoutCapabilityTypeAttributeM()
            {
                CapabilityTypeAttributeId = 9,
                CapabilityTypeId = 11,
                AttributeName = "thrown",
                AttributeType = CapabilityAttributeType.Integer
            }
            ,
            new LayoutCapabilityTypeAttributeM()
            {
                CapabilityTypeAttributeId = 2,
                CapabilityTypeId = 30,
                AttributeName = "up",
                AttributeType = CapabilityAttributeType.Integer
            }
            ,
            new LayoutCapabilityTypeAttributeM()
            {
                CapabilityTypeAttributeId = 12,
                CapabilityTypeId = 30,
                AttributeName = "up",
                AttributeType = CapabilityAttributeType.Integer
            }
            ,
            new LayoutCapabilityTypeAttributeM()
            {
                CapabilityTypeAttributeId = 13,
                CapabilityTypeId = 30,
                AttributeName = "extInEn",
                AttributeType = CapabilityAttributeType.Integer,
                Command = "settings"
            }
            ,
            new LayoutCapabilityTypeAttributeM()
            {
                CapabilityTypeAttributeId = 3,
                CapabilityTypeId = 20,
                AttributeName = "on",
                AttributeType = CapabilityAttributeType.Integer
            },
            new LayoutCapabilityTypeAttributeM()
            {
                CapabilityTypeAttributeId = 10,
                CapabilityTypeId = 31,
                AttributeName = "mode",
                AttributeType = CapabilityAttributeType.Integer
            },
            new LayoutCapabilityTypeAttributeM()
            {
                CapabilityTypeAttributeId = 8,
                CapabilityTypeId = 31,
                AttributeName = "mode",
                AttributeType = CapabilityAttributeType.Integer
            },
            new LayoutCapabilityTypeAttributeM()
            {
                CapabilityTypeAttributeId = 11,
                CapabilityTypeId = 31,
                AttributeName = "mode",
                AttributeType = CapabilityAttributeType.Integer
            },
            new LayoutCapabilityTypeAttributeM()
            {
                CapabilityTypeAttributeId = 14,
                CapabilityTypeId = 12,
                AttributeName = "thrown",
                AttributeType = CapabilityAttributeType.Integer
            },
            new LayoutCapabilityTypeAttributeM()
            {
                CapabilityTypeAttributeId = 16,
                CapabilityTypeId = 34,
                AttributeName = "mode",
                AttributeType = CapabilityAttributeType.Integer
            },
            new LayoutCapabilityTypeAttributeM()
            {
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                AttributeName = "mode",
                AttributeType = CapabilityAttributeType.Integer
            },
            new LayoutCapabilityTypeAttributeM()
            {
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                AttributeName = "mode",
                AttributeType = CapabilityAttributeType.Integer
            }
        };




        /// <summary>
        /// Every state repeats its attribute's CapabilityTypeId, and every
        /// CapabilityTypeAttributeNextStateId names a state of the same attribute, so walking next
        /// ids never leaves that attribute. State ids on their own repeat: 60, 61, 70, 71, 80 and
        /// 81 each appear under two attributes. For example, 60 is Closed under attribute 9 and Ext
        /// under attribute 16. A state is therefore identified by CapabilityTypeAttributeId and
        /// state id together. Attribute 15 has two four-step loops: 51, 52, 77, 78 (raw 5, 7, 9,
        /// 11) and 53, 54, 79, 80 (raw 6, 8, 10, 12). In attribute 10, states 17 and 18 lead into
        /// loops at 12 and 15.
        /// </summary>
        public static LayoutCapabilityTypeAttributeStateM[] StandardCapabilityTypeAttributeStates =
        {
            //Switch MC Control
            new LayoutCapabilityTypeAttributeStateM()
            {
                // On attributes whose states swap in pairs (1, 9, 14, 3, 11, 12, 17),
                // StateReversedDisplayName is the partner's label, as Closed here pairs with
                // Thrwn. On attributes 2, 8, 10, 13, 15 and 16, it equals StateDisplayName. Some
                // entries lead into a loop without being part of it. In attribute 8, raw 0 (state
                // 7) goes to 8, which names itself, and raw 22 and 23 go to Ch B (6) and Ch A (5).
                // In attribute 16, WiFi DC states with raw 7, 9 and 11 go to 60, and those with 8,
                // 10 and 12 go to 63.
                CapabilityTypeAttributeStateId = 1,
                CapabilityTypeAttributeNextStateId = 2,
                CapabilityTypeAttributeId = 1,
                CapabilityTypeId = 10,
                StateDisplayName = "Closed",
                StateReversedDisplayName = "Thrwn",
                AttributeRawValue = "1"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 2,
                CapabilityTypeAttributeNextStateId = 1,
                CapabilityTypeAttributeId = 1,
                CapabilityTypeId = 10,
                StateDisplayName = "Thrwn",
                StateReversedDisplayName = "Closed",
                AttributeRawValue = "2"
            },

            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 60,
                CapabilityTypeAttributeNextStateId = 61,
                CapabilityTypeAttributeId = 9,
                CapabilityTypeId = 11,
                StateDisplayName = "Closed",
                StateReversedDisplayName = "Thrwn",
                AttributeRawValue = "1"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 61,
                CapabilityTypeAttributeNextStateId = 60,
                CapabilityTypeAttributeId = 9,
                CapabilityTypeId = 11,
                StateDisplayName = "Thrwn",
                StateReversedDisplayName = "Closed",
                AttributeRawValue = "2"
            },

            //DCC Accessory Decoder
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 80,
                CapabilityTypeAttributeNextStateId = 81,
                CapabilityTypeAttributeId = 14,
                CapabilityTypeId = 12,
                StateDisplayName = "Closed",
                StateReversedDisplayName = "Thrwn",
                AttributeRawValue = "2"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 81,
                CapabilityTypeAttributeNextStateId = 80,
                CapabilityTypeAttributeId = 14,
                CapabilityTypeId = 12,
                StateDisplayName = "Thrwn",
                StateReversedDisplayName = "Closed",
                AttributeRawValue = "4"
            },

            //General Purpose Discrete Control
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 70,
                CapabilityTypeAttributeNextStateId = 71,
                CapabilityTypeAttributeId = 3,
                CapabilityTypeId = 20,
                StateDisplayName = "Off",
                StateReversedDisplayName = "On",
                AttributeRawValue = "1"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 71,
                CapabilityTypeAttributeNextStateId = 70,
                CapabilityTypeAttributeId = 3,
                CapabilityTypeId = 20,
                StateDisplayName = "On",
                StateReversedDisplayName = "Off",
                AttributeRawValue = "2"
            },

            //Power Block
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 3,
                CapabilityTypeAttributeNextStateId = 4,
                CapabilityTypeAttributeId = 8,
                CapabilityTypeId = 31,
                StateDisplayName = "Ch A",
                StateReversedDisplayName = "Ch A",
                AttributeRawValue = "5"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 4,
                CapabilityTypeAttributeNextStateId = 3,
                CapabilityTypeAttributeId = 8,
                CapabilityTypeId = 31,
                StateDisplayName = "Ch B",
                StateReversedDisplayName = "Ch B",
                AttributeRawValue = "7"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 5,
                CapabilityTypeAttributeNextStateId = 6,
                CapabilityTypeAttributeId = 8,
                CapabilityTypeId = 31,
                StateDisplayName = "Ch A",
                StateReversedDisplayName = "Ch A",
                AttributeRawValue = "6"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 6,
                CapabilityTypeAttributeNextStateId = 5,
                CapabilityTypeAttributeId = 8,
                CapabilityTypeId = 31,
                StateDisplayName = "Ch B",
                StateReversedDisplayName = "Ch B",
                AttributeRawValue = "8"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 7,
                CapabilityTypeAttributeNextStateId = 8,
                CapabilityTypeAttributeId = 8,
                CapabilityTypeId = 31,
                StateDisplayName = "Off",
                StateReversedDisplayName = "Off",
                AttributeRawValue = "0"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 8,
                CapabilityTypeAttributeNextStateId = 8,
                CapabilityTypeAttributeId = 8,
                CapabilityTypeId = 31,
                StateDisplayName = "Off",
                StateReversedDisplayName = "Off",
                AttributeRawValue = "21"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 9,
                CapabilityTypeAttributeNextStateId = 6,
                CapabilityTypeAttributeId = 8,
                CapabilityTypeId = 31,
                StateDisplayName = "Off",
                StateReversedDisplayName = "Off",
                AttributeRawValue = "22"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 10,
                CapabilityTypeAttributeNextStateId = 5,
                CapabilityTypeAttributeId = 8,
                CapabilityTypeId = 31,
                StateDisplayName = "Off",
                StateReversedDisplayName = "Off",
                AttributeRawValue = "23"
            },

            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 11,
                CapabilityTypeAttributeNextStateId = 12,
                CapabilityTypeAttributeId = 10,
                CapabilityTypeId = 31,
                StateDisplayName = "WiFi DC",
                StateReversedDisplayName = "WiFi DC",
                AttributeRawValue = "5"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 12,
                CapabilityTypeAttributeNextStateId = 13,
                CapabilityTypeAttributeId = 10,
                CapabilityTypeId = 31,
                StateDisplayName = "Ext",
                StateReversedDisplayName = "Ext",
                AttributeRawValue = "3"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 13,
                CapabilityTypeAttributeNextStateId = 11,
                CapabilityTypeAttributeId = 10,
                CapabilityTypeId = 31,
                StateDisplayName = "WiFiTrx",
                StateReversedDisplayName = "WiFiTrx",
                AttributeRawValue = "1"
            },

            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 14,
                CapabilityTypeAttributeNextStateId = 15,
                CapabilityTypeAttributeId = 10,
                CapabilityTypeId = 31,
                StateDisplayName = "WiFi DC",
                StateReversedDisplayName = "WiFi DC",
                AttributeRawValue = "6"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 15,
                CapabilityTypeAttributeNextStateId = 16,
                CapabilityTypeAttributeId = 10,
                CapabilityTypeId = 31,
                StateDisplayName = "Ext",
                StateReversedDisplayName = "Ext",
                AttributeRawValue = "4"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 16,
                CapabilityTypeAttributeNextStateId = 14,
                CapabilityTypeAttributeId = 10,
                CapabilityTypeId = 31,
                StateDisplayName = "WiFiTrx",
                StateReversedDisplayName = "WiFiTrx",
                AttributeRawValue = "2"
            },

            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 17,
                CapabilityTypeAttributeNextStateId = 12,
                CapabilityTypeAttributeId = 10,
                CapabilityTypeId = 31,
                StateDisplayName = "WiFi DC",
                StateReversedDisplayName = "WiFi DC",
                AttributeRawValue = "7"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 18,
                CapabilityTypeAttributeNextStateId = 15,
                CapabilityTypeAttributeId = 10,
                CapabilityTypeId = 31,
                StateDisplayName = "WiFi DC",
                StateReversedDisplayName = "WiFi DC",
                AttributeRawValue = "8"
            },

            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 23,
                CapabilityTypeAttributeNextStateId = 24,
                CapabilityTypeAttributeId = 11,
                CapabilityTypeId = 31,
                StateDisplayName = "Up",
                StateReversedDisplayName = "Down",
                AttributeRawValue = "1"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 24,
                CapabilityTypeAttributeNextStateId = 23,
                CapabilityTypeAttributeId = 11,
                CapabilityTypeId = 31,
                StateDisplayName = "Down",
                StateReversedDisplayName = "Up",
                AttributeRawValue = "2"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 25,
                CapabilityTypeAttributeNextStateId = 26,
                CapabilityTypeAttributeId = 11,
                CapabilityTypeId = 31,
                StateDisplayName = "Up",
                StateReversedDisplayName = "Down",
                AttributeRawValue = "3"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 26,
                CapabilityTypeAttributeNextStateId = 25,
                CapabilityTypeAttributeId = 11,
                CapabilityTypeId = 31,
                StateDisplayName = "Down",
                StateReversedDisplayName = "Up",
                AttributeRawValue = "4"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 27,
                CapabilityTypeAttributeNextStateId = 28,
                CapabilityTypeAttributeId = 11,
                CapabilityTypeId = 31,
                StateDisplayName = "Up",
                StateReversedDisplayName = "Down",
                AttributeRawValue = "3"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 28,
                CapabilityTypeAttributeNextStateId = 27,
                CapabilityTypeAttributeId = 11,
                CapabilityTypeId = 31,
                StateDisplayName = "Down",
                StateReversedDisplayName = "Up",
                AttributeRawValue = "4"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 29,
                CapabilityTypeAttributeNextStateId = 30,
                CapabilityTypeAttributeId = 11,
                CapabilityTypeId = 31,
                StateDisplayName = "Up",
                StateReversedDisplayName = "Down",
                AttributeRawValue = "5"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 30,
                CapabilityTypeAttributeNextStateId = 29,
                CapabilityTypeAttributeId = 11,
                CapabilityTypeId = 31,
                StateDisplayName = "Down",
                StateReversedDisplayName = "Up",
                AttributeRawValue = "6"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 31,
                CapabilityTypeAttributeNextStateId = 32,
                CapabilityTypeAttributeId = 11,
                CapabilityTypeId = 31,
                StateDisplayName = "Up",
                StateReversedDisplayName = "Down",
                AttributeRawValue = "7"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 32,
                CapabilityTypeAttributeNextStateId = 31,
                CapabilityTypeAttributeId = 11,
                CapabilityTypeId = 31,
                StateDisplayName = "Down",
                StateReversedDisplayName = "Up",
                AttributeRawValue = "8"
            },


            //Power Controller
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 40,
                CapabilityTypeAttributeNextStateId = 41,
                CapabilityTypeAttributeId = 2,
                CapabilityTypeId = 30,
                StateDisplayName = "Off",
                StateReversedDisplayName = "Off",
                AttributeRawValue = "0"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 41,
                CapabilityTypeAttributeNextStateId = 40,
                CapabilityTypeAttributeId = 2,
                CapabilityTypeId = 30,
                StateDisplayName = "WiFiTrx",
                StateReversedDisplayName = "WiFiTrx",
                AttributeRawValue = "1"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 42,
                CapabilityTypeAttributeNextStateId = 40,
                CapabilityTypeAttributeId = 2,
                CapabilityTypeId = 30,
                StateDisplayName = "WiFiTrx",
                StateReversedDisplayName = "WiFiTrx",
                AttributeRawValue = "2"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 45,
                CapabilityTypeAttributeNextStateId = 46,
                CapabilityTypeAttributeId = 12,
                CapabilityTypeId = 30,
                StateDisplayName = "Up",
                StateReversedDisplayName = "Down",
                AttributeRawValue = "1"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 46,
                CapabilityTypeAttributeNextStateId = 45,
                CapabilityTypeAttributeId = 12,
                CapabilityTypeId = 30,
                StateDisplayName = "Down",
                StateReversedDisplayName = "Up",
                AttributeRawValue = "2"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 49,
                CapabilityTypeAttributeNextStateId = 50,
                CapabilityTypeAttributeId = 13,
                CapabilityTypeId = 30,
                StateDisplayName = "Int",
                StateReversedDisplayName = "Int",
                AttributeRawValue = "0"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 50,
                CapabilityTypeAttributeNextStateId = 49,
                CapabilityTypeAttributeId = 13,
                CapabilityTypeId = 30,
                StateDisplayName = "Ext",
                StateReversedDisplayName = "Ext",
                AttributeRawValue = "1"
            },

            //Dual H Bridge

            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 51,
                CapabilityTypeAttributeNextStateId = 52,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Ch A",
                StateReversedDisplayName = "Ch A",
                AttributeRawValue = "5"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 52,
                CapabilityTypeAttributeNextStateId = 77,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Ch B",
                StateReversedDisplayName = "Ch B",
                AttributeRawValue = "7"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 77,
                CapabilityTypeAttributeNextStateId = 78,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Ch C",
                StateReversedDisplayName = "Ch C",
                AttributeRawValue = "9"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 78,
                CapabilityTypeAttributeNextStateId = 51,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Ch D",
                StateReversedDisplayName = "Ch D",
                AttributeRawValue = "11"
            },

            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 53,
                CapabilityTypeAttributeNextStateId = 54,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Ch A",
                StateReversedDisplayName = "Ch A",
                AttributeRawValue = "6"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 54,
                CapabilityTypeAttributeNextStateId = 79,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Ch B",
                StateReversedDisplayName = "Ch B",
                AttributeRawValue = "8"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 79,
                CapabilityTypeAttributeNextStateId = 80,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Ch C",
                StateReversedDisplayName = "Ch C",
                AttributeRawValue = "10"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 80,
                CapabilityTypeAttributeNextStateId = 53,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Ch D",
                StateReversedDisplayName = "Ch D",
                AttributeRawValue = "12"
            },

            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 55,
                CapabilityTypeAttributeNextStateId = 56,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Off",
                StateReversedDisplayName = "Off",
                AttributeRawValue = "0"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 56,
                CapabilityTypeAttributeNextStateId = 56,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Off",
                StateReversedDisplayName = "Off",
                AttributeRawValue = "21"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 57,
                CapabilityTypeAttributeNextStateId = 54,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Off",
                StateReversedDisplayName = "Off",
                AttributeRawValue = "22"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 58,
                CapabilityTypeAttributeNextStateId = 53,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Off",
                StateReversedDisplayName = "Off",
                AttributeRawValue = "23"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 81,
                CapabilityTypeAttributeNextStateId = 53,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Off",
                StateReversedDisplayName = "Off",
                AttributeRawValue = "24"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 82,
                CapabilityTypeAttributeNextStateId = 53,
                CapabilityTypeAttributeId = 15,
                CapabilityTypeId = 34,
                StateDisplayName = "Off",
                StateReversedDisplayName = "Off",
                AttributeRawValue = "25"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 59,
                CapabilityTypeAttributeNextStateId = 60,
                CapabilityTypeAttributeId = 16,
                CapabilityTypeId = 34,
                StateDisplayName = "WiFi DC",
                StateReversedDisplayName = "WiFi DC",
                AttributeRawValue = "5"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 60,
                CapabilityTypeAttributeNextStateId = 61,
                CapabilityTypeAttributeId = 16,
                CapabilityTypeId = 34,
                StateDisplayName = "Ext",
                StateReversedDisplayName = "Ext",
                AttributeRawValue = "3"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 61,
                CapabilityTypeAttributeNextStateId = 59,
                CapabilityTypeAttributeId = 16,
                CapabilityTypeId = 34,
                StateDisplayName = "WiFiTrx",
                StateReversedDisplayName = "WiFiTrx",
                AttributeRawValue = "1"
            },

            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 62,
                CapabilityTypeAttributeNextStateId = 63,
                CapabilityTypeAttributeId = 16,
                CapabilityTypeId = 34,
                StateDisplayName = "WiFi DC",
                StateReversedDisplayName = "WiFi DC",
                AttributeRawValue = "6"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 63,
                CapabilityTypeAttributeNextStateId = 64,
                CapabilityTypeAttributeId = 16,
                CapabilityTypeId = 34,
                StateDisplayName = "Ext",
                StateReversedDisplayName = "Ext",
                AttributeRawValue = "4"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 64,
                CapabilityTypeAttributeNextStateId = 62,
                CapabilityTypeAttributeId = 16,
                CapabilityTypeId = 34,
                StateDisplayName = "WiFiTrx",
                StateReversedDisplayName = "WiFiTrx",
                AttributeRawValue = "2"
            },

            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 87,
                CapabilityTypeAttributeNextStateId = 60,
                CapabilityTypeAttributeId = 16,
                CapabilityTypeId = 34,
                StateDisplayName = "WiFi DC",
                StateReversedDisplayName = "WiFi DC",
                AttributeRawValue = "7"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 90,
                CapabilityTypeAttributeNextStateId = 63,
                CapabilityTypeAttributeId = 16,
                CapabilityTypeId = 34,
                StateDisplayName = "WiFi DC",
                StateReversedDisplayName = "WiFi DC",
                AttributeRawValue = "8"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 93,
                CapabilityTypeAttributeNextStateId = 60,
                CapabilityTypeAttributeId = 16,
                CapabilityTypeId = 34,
                StateDisplayName = "WiFi DC",
                StateReversedDisplayName = "WiFi DC",
                AttributeRawValue = "9"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 96,
                CapabilityTypeAttributeNextStateId = 63,
                CapabilityTypeAttributeId = 16,
                CapabilityTypeId = 34,
                StateDisplayName = "WiFi DC",
                StateReversedDisplayName = "WiFi DC",
                AttributeRawValue = "10"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 99,
                CapabilityTypeAttributeNextStateId = 60,
                CapabilityTypeAttributeId = 16,
                CapabilityTypeId = 34,
                StateDisplayName = "WiFi DC",
                StateReversedDisplayName = "WiFi DC",
                AttributeRawValue = "11"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 102,
                CapabilityTypeAttributeNextStateId = 63,
                CapabilityTypeAttributeId = 16,
                CapabilityTypeId = 34,
                StateDisplayName = "WiFi DC",
                StateReversedDisplayName = "WiFi DC",
                AttributeRawValue = "12"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 67,
                CapabilityTypeAttributeNextStateId = 68,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Up",
                StateReversedDisplayName = "Down",
                AttributeRawValue = "1"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 68,
                CapabilityTypeAttributeNextStateId = 67,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Down",
                StateReversedDisplayName = "Up",
                AttributeRawValue = "2"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 69,
                CapabilityTypeAttributeNextStateId = 70,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Up",
                StateReversedDisplayName = "Down",
                AttributeRawValue = "3"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 70,
                CapabilityTypeAttributeNextStateId = 69,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Down",
                StateReversedDisplayName = "Up",
                AttributeRawValue = "4"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 71,
                CapabilityTypeAttributeNextStateId = 72,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Up",
                StateReversedDisplayName = "Down",
                AttributeRawValue = "3"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 72,
                CapabilityTypeAttributeNextStateId = 71,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Down",
                StateReversedDisplayName = "Up",
                AttributeRawValue = "4"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 73,
                CapabilityTypeAttributeNextStateId = 74,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Up",
                StateReversedDisplayName = "Down",
                AttributeRawValue = "5"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 74,
                CapabilityTypeAttributeNextStateId = 73,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Down",
                StateReversedDisplayName = "Up",
                AttributeRawValue = "6"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 75,
                CapabilityTypeAttributeNextStateId = 76,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Up",
                StateReversedDisplayName = "Down",
                AttributeRawValue = "7"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 76,
                CapabilityTypeAttributeNextStateId = 75,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Down",
                StateReversedDisplayName = "Up",
                AttributeRawValue = "8"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 83,
                CapabilityTypeAttributeNextStateId = 84,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Up",
                StateReversedDisplayName = "Down",
                AttributeRawValue = "9"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 84,
                CapabilityTypeAttributeNextStateId = 83,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Down",
                StateReversedDisplayName = "Up",
                AttributeRawValue = "10"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 85,
                CapabilityTypeAttributeNextStateId = 86,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Up",
                StateReversedDisplayName = "Down",
                AttributeRawValue = "11"
            },
            new LayoutCapabilityTypeAttributeStateM()
            {
                CapabilityTypeAttributeStateId = 86,
                CapabilityTypeAttributeNextStateId = 85,
                CapabilityTypeAttributeId = 17,
                CapabilityTypeId = 34,
                StateDisplayName = "Down",
                StateReversedDisplayName = "Up",
                AttributeRawValue = "12"
            }
        };

    }
}
