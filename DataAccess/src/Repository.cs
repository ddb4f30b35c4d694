/*
 * Gives the app's screens one concrete class for reading and writing locomotive controllers,
 * networks, settings, consists, layout and sound capabilities, and the installation version. It
 * fetches an IRepository implementation from Xamarin.Forms DependencyService and passes nearly
 * every call straight through to it. GetConsists and GetConsistById do more: they fetch consist
 * rows and their member rows in separate calls, then join them by adding member copies to each
 * consist's Locos collection. Every method uses the injected field, so a platform project must
 * register an IRepository implementation before any method is called.
 */
using Contract;
using Contract.Model;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DataAccess
{
    /// <summary>
    /// A thin facade, so callers need no reference to DependencyService or to the platform's
    /// storage code.
    /// </summary>
    public class Repository
    {
        /// <summary>
        /// Set only in the constructor and never replaced, so all calls on one instance go to the
        /// same implementation.
        /// </summary>
        private IRepository _repository;

        /// <summary>
        /// Looks up the implementation on each construction. If DependencyService has none
        /// registered, the field stays empty and the first method call fails rather than this
        /// constructor.
        /// </summary>
        public Repository()
        {
            if (_repository == null) _repository = DependencyService.Get<IRepository>();
        }
        /// <summary>
        /// Returns the controllers the implementation ties to the given network name; how that name
        /// is matched is decided by the implementation.
        /// </summary>
        public IEnumerable<CapabilityVM> GetLocoControllers(string networkAPSSID)
        {
            return _repository.GetLocoControllers(networkAPSSID);
        }
        /// <summary>
        /// Takes both the network name and a consist id, so the implementation can narrow
        /// controllers by network and by their relation to that consist.
        /// </summary>
        public IEnumerable<CapabilityVM> GetConsistAvailableLocoControllers(string operatingNetworkSSID,int consistId)
        {
            return _repository.GetConsistAvailableLocoControllers(operatingNetworkSSID,consistId);
        }
        public void UpdateLocoControllers(IEnumerable<CapabilityVM> locoControllers)
        {
            _repository.UpdateLocoControllers(locoControllers);
        }
        public IEnumerable<ControllerNetVM> GetLocoControllerNets()
        {
            return _repository.GetLocoControllerNets();
        }
        public void UpdateLocoControllerNets(IEnumerable<ControllerNetVM> controllerNets)
        {
            _repository.UpdateLocoControllerNets(controllerNets);
        }
        public IEnumerable<SettingVM> GetSettings()
        {
            return _repository.GetSettings();
        }
        public void UpdateSettings(IEnumerable<SettingVM> settings)
        {
            _repository.UpdateSettings(settings);
        }
        public CapabilityVM GetControllerByIPAddress(string ipAddress)
        {
            return _repository.GetControllerByIPAddress(ipAddress);
        }
        public CapabilityVM GetControllerByDisplayName(string displayName)
        {
            return _repository.GetControllerByDisplayName(displayName);
        }
        public CapabilityVM GetControllerById(int id)
        {
            return _repository.GetControllerById(id);
        }
        public SettingVM GetSettingByDisplayName(string displayName)
        {
            return _repository.GetSettingByDisplayName(displayName);
        }
        public IEnumerable<ConsistVM> GetConsists()
        {
            // Fetches the consist headers first; their members come from a second query for each
            // consist in the loop below.
            var consists = _repository.GetConsists();
            foreach (ConsistVM consist in consists)
            {
                // Each consist's member lookup uses its DrivableId, so a consist with DrivableId 7
                // is joined to the members returned for consist id 7.
                var locos = _repository.GetConsistMembersByConsistId(consist.DrivableId);
                // Members are added in the order the query returns them. They are appended to
                // whatever Locos already holds, not replacing it.
                foreach (ConsistMemberLocoVM loco in locos)
                {
                    // The same drive fields as GetConsistById copies.
                    consist.Locos.Add(new ConsistMemberLocoVM
                    {
                        DrivableId = loco.DrivableId,
                        DisplayName = loco.DisplayName,
                        IPAddress = loco.IPAddress,
                        MacAddress = loco.MacAddress,
                        Coupled = loco.Coupled,
                        SequenceNumber = loco.SequenceNumber,
                        Range1DeltaSpeed = loco.Range1DeltaSpeed,
                        Range2DeltaSpeed = loco.Range2DeltaSpeed,
                        Range3DeltaSpeed = loco.Range3DeltaSpeed,
                        Range4DeltaSpeed = loco.Range4DeltaSpeed,
                        Range5DeltaSpeed = loco.Range5DeltaSpeed,
                        Forward = loco.Forward,
                        Channel = loco.Channel
                    });
                }
            }
            // Returns the same sequence it looped over; the members live on the consist objects
            // that sequence yields.
            return consists;
        }
        public void CreateConsist(ConsistVM consistVM)
        {
            _repository.CreateConsist(consistVM);
        }
        public IEnumerable<ConsistMemberLocoVM> GetConsistMembersByConsistId(int consistId)
        {
            return _repository.GetConsistMembersByConsistId(consistId);
        }
        public void AddConsistMember(ConsistMemberVM consistMember)
        {
            _repository.AddConsistMember(consistMember);
        }
        public void DeleteConsist(ConsistVM selectedConsist)
        {
            _repository.DeleteConsist(selectedConsist);
        }
        public void DeleteConsistMember(ConsistMemberVM consistMemberVM)
        {
            _repository.DeleteConsistMember(consistMemberVM);
        }
        /// <summary>
        /// This overload takes the loco-shaped member type. Which overload runs follows the
        /// argument's compile-time type, and both go to the same-named call on the implementation.
        /// </summary>
        public void DeleteConsistMember(ConsistMemberLocoVM consistMemberLocoVM)
        {
            _repository.DeleteConsistMember(consistMemberLocoVM);
        }
        public void UpdateConsist(ConsistVM selectedConsist)
        {
            _repository.UpdateConsist(selectedConsist);
        }
        public void UpdateConsistMember(ConsistMemberLocoVM consistMemberLocoVM)
        {
            _repository.UpdateConsistMember(consistMemberLocoVM);
        }
        /// <summary>
        /// Declared to return DrivableVM, though the object built here carries a Locos list of
        /// consist members.
        /// </summary>
        public DrivableVM GetConsistById(int id)
        {
            // If no consist matches the id and this returns null, the next line throws
            // NullReferenceException when it reads DrivableId.
            var consist = _repository.GetConsistById(id);
            // Members are looked up by the returned consist's DrivableId rather than by the id
            // argument.
            var locos = _repository.GetConsistMembersByConsistId(consist.DrivableId);
            foreach (ConsistMemberLocoVM loco in locos)
            {
                // Copies the same fields, in the same order, as the copy in GetConsists. A field
                // added to the member type must be added to both copies, or one of the two read
                // paths will drop it.
                consist.Locos.Add(new ConsistMemberLocoVM
                {
                    DrivableId = loco.DrivableId,
                    DisplayName = loco.DisplayName,
                    IPAddress = loco.IPAddress,
                    MacAddress = loco.MacAddress,
                    Coupled = loco.Coupled,
                    SequenceNumber = loco.SequenceNumber,
                    Range1DeltaSpeed = loco.Range1DeltaSpeed,
                    Range2DeltaSpeed = loco.Range2DeltaSpeed,
                    Range3DeltaSpeed = loco.Range3DeltaSpeed,
                    Range4DeltaSpeed = loco.Range4DeltaSpeed,
                    Range5DeltaSpeed = loco.Range5DeltaSpeed,
                    Forward = loco.Forward,
                    Channel = loco.Channel
                });
            }
            return consist;
        }
        /// <summary>
        /// Finds one member of a consist by its position number. The id and the position are passed
        /// unchanged to the implementation.
        /// </summary>
        public ConsistMemberLocoVM GetConsistMemberBySequence(int consistId, int sequenceNumber)
        {
            return _repository.GetConsistMemberBySequence(consistId, sequenceNumber);
        }

        public void DeleteLocoControllerById(int drivableId)
        {
            _repository.DeleteLocoControllerById(drivableId);
        }
        /// <summary>
        /// Unlike DeleteLocoControllerById, takes no filter; the scope of the clear is set by the
        /// implementation.
        /// </summary>
        public void ClearLocoControllers()
        {
            _repository.ClearLocoControllers();
        }
        /// <summary>
        /// Kept separate from UpdateLocoControllerNets; how insert and update differ is up to the
        /// implementation.
        /// </summary>
        public void InsertNewLocoControllerNets(IEnumerable<ControllerNetVM> controllerNets)
        {
            _repository.InsertNewLocoControllerNets(controllerNets);
        }
        public void UpdateDrivable(DrivableVM drivable)
        {
            _repository.UpdateDrivable(drivable);
        }
        /// <summary>
        /// A separate entry point from UpdateDrivable, taking the same DrivableVM type, so
        /// sound-schedule changes can be saved on their own.
        /// </summary>
        public void UpdateDrivableSoundSchedule(DrivableVM drivable)
        {
            _repository.UpdateDrivableSoundSchedule(drivable);
        }

        /// <summary>
        /// Nullable, so the implementation can report that no version has been stored yet, as
        /// distinct from any stored number.
        /// </summary>
        public int? GetInstallationVersion()
        {
            return _repository.GetInstallationVersion();
        }
        /// <summary>
        /// Stores the number the caller passes; it does not read or compare against
        /// GetInstallationVersion.
        /// </summary>
        public void UpdateInstallationVersion(int currentDBVersion)
        {
            _repository.UpdateInstallationVersion(currentDBVersion);
        }

        /// <summary>
        /// Together with the next three methods, writes capability categories, types, type
        /// attributes and attribute states, each through its own call.
        /// </summary>
        public void CreateCapabilityCategories(IEnumerable<LayoutCapabilityCategoryM> capabilityCategories)
        {
            _repository.CreateCapabilityCategories(capabilityCategories);
        }

        public void CreateCapabilityTypes(IEnumerable<LayoutCapabilityTypeM> capabilitiesTypes)
        {
             _repository.CreateCapabilityTypes(capabilitiesTypes);
        }

        public void CreateCapabilityTypeAttributes(IEnumerable<LayoutCapabilityTypeAttributeM> capabilityTypeAttributes)
        {
            _repository.CreateCapabilityTypeAttributes(capabilityTypeAttributes);
        }

        /// <summary>
        /// Takes an array where its sibling methods take IEnumerable, so callers must build an
        /// array first.
        /// </summary>
        public void CreateCapabilityTypeAttributeStates(LayoutCapabilityTypeAttributeStateM[] standardCapabilityTypeAttributeStates)
        {
            _repository.CreateCapabilityTypeAttributeStates(standardCapabilityTypeAttributeStates);
        }

        public void UpdateLayoutControllers(IEnumerable<LayoutControllerM> newLayoutControllers)
        {
            _repository.UpdateLayoutControllers(newLayoutControllers);
        }

        /// <summary>
        /// Takes the online capability view type as an array, while GetLayoutCapabilities returns a
        /// different type.
        /// </summary>
        public void UpdateLayoutCapabilities(OnlineLayoutCapabilityVM[] newLayoutCapabilities)
        {
            _repository.UpdateLayoutCapabilities(newLayoutCapabilities);
        }

        public IEnumerable<LayoutCapabilityVM> GetLayoutCapabilities(string networkAPSSID)
        {
            return _repository.GetLayoutCapabilities(networkAPSSID);
        }

        public IEnumerable<LayoutCapabilityTypeAttributeVM> GetLayoutCapabilityAttributes(int capabilityTypeId)
        {
            return _repository.GetLayoutCapabilityAttributes(capabilityTypeId);
        }

        /// <summary>
        /// Returns a List rather than an IEnumerable, so callers get Count and indexing without
        /// copying.
        /// </summary>
        public List<LayoutCapabilityTypeAttributeStateM> GetLayoutCapabilityAttributeStates(int capabilityTypeAttributeId)
        {
            return _repository.GetLayoutCapabilityAttributeStates(capabilityTypeAttributeId);
        }

        /// <summary>
        /// Saves a single edited capability, in contrast to the bulk array update above.
        /// </summary>
        public void SaveLayoutCapability(ControllableLayoutCapabilityVM editCapability)
        {
            _repository.SaveLayoutCapability(editCapability);
        }

        public void ClearLayoutControllers()
        {
            _repository.ClearLayoutControllers();
        }

        public List<LayoutCapabilityCategoryM> GetCapabilityCategories()
        {
            return _repository.GetCapabilityCategories();
        }

        public void UpdateSoundControllers(IEnumerable<SoundControllerM> newSoundControllers)
        {
            _repository.UpdateSoundControllers(newSoundControllers);
        }

        public void UpdateSoundCapabilities(OnlineSoundCapabilityVM[] newSoundCapabilities)
        {
            _repository.UpdateSoundCapabilities(newSoundCapabilities);
        }

        /// <summary>
        /// Filters sound capabilities by network name, the same way layout capabilities and
        /// controllers are filtered.
        /// </summary>
        public IEnumerable<SoundCapabilityVM> GetSoundCapabilities(string networkAPSSID)
        {
            return _repository.GetSoundCapabilities(networkAPSSID);
        }

        public SoundCapabilityVM GetSoundCapability(int soundCapabilityId)
        {
            return _repository.GetSoundCapability(soundCapabilityId);
        }

        /// <summary>
        /// Accepts DeviceScheduledSoundVM items, while GetManualScheduledSounds below returns
        /// ManualScheduledSoundVM, so this save and that read use different types.
        /// </summary>
        public void UpdateManualScheduledSounds(List<DeviceScheduledSoundVM> manualScheduledSounds)
        {
            _repository.UpdateManualScheduledSounds(manualScheduledSounds);
        }

        /// <summary>
        /// Reads the manual scheduled sounds for one network name and returns the implementation's
        /// sequence unchanged.
        /// </summary>
        public IEnumerable<ManualScheduledSoundVM> GetManualScheduledSounds(string networkAPSSID)
        {
            return _repository.GetManualScheduledSounds(networkAPSSID);
        }
    }
}
