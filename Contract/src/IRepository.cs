/*
 * Declares the storage contract for the app's data: loco controllers and their nets, settings,
 * consists and their members, layout and sound capabilities with their categories, types,
 * attributes and attribute states, manual scheduled sounds, and the installation version. Reads
 * return view models or models, and writes take collections or single items. Several lookups are
 * scoped by a network access point SSID, so callers pass the SSID of the network they operate on.
 * DeleteConsistMember is overloaded, taking either member view-model kind.
 */
using Contract;
using Contract.Model;
using System.Collections.Generic;

namespace Contract
{
    public interface IRepository
    {

        IEnumerable<CapabilityVM> GetLocoControllers(string networkAPSSID);
        /// <summary>
        /// Scoped by both a network SSID and a consist id, unlike GetLocoControllers, which takes
        /// only the SSID.
        /// </summary>
        IEnumerable<CapabilityVM> GetConsistAvailableLocoControllers(string operatingNetworkSSID, int consistId);

        IEnumerable<SettingVM> GetSettings();

        void UpdateLocoControllers(IEnumerable<CapabilityVM> locoControllers);

        void UpdateSettings(IEnumerable<SettingVM> settings);
        CapabilityVM GetControllerByIPAddress(string ipAddress);
        CapabilityVM GetControllerByDisplayName(string displayName);
        SettingVM GetSettingByDisplayName(string displayName);


        IEnumerable<ControllerNetVM> GetLocoControllerNets();

        IEnumerable<ConsistVM> GetConsists();
        void CreateConsist(ConsistVM consistVM);

        IEnumerable<ConsistMemberLocoVM> GetConsistMembersByConsistId(int consistId);
        void AddConsistMember(ConsistMemberVM consistMember);

        void DeleteConsist(ConsistVM selectedConsist);

        void DeleteConsistMember(ConsistMemberVM consistMemberVM);
        void UpdateLocoControllerNets(IEnumerable<ControllerNetVM> controllerNets);

        void DeleteConsistMember(ConsistMemberLocoVM consistMemberLocoVM);

        void UpdateConsist(ConsistVM selectedConsist);

        void UpdateConsistMember(ConsistMemberLocoVM consistMemberLocoVM);
        ConsistVM GetConsistById(int id);
        /// <summary>
        /// Finds one member by its sequence number within the given consist, not across all
        /// consists.
        /// </summary>
        ConsistMemberLocoVM GetConsistMemberBySequence(int consistId, int sequenceNumber);
        void DeleteLocoControllerById(int drivableId);
        void InsertNewLocoControllerNets(IEnumerable<ControllerNetVM> controllerNets);
        CapabilityVM GetControllerById(int id);
        void UpdateDrivable(DrivableVM drivable);
        void UpdateDrivableSoundSchedule(DrivableVM drivable);
        /// <summary>
        /// Writes the version as a plain int, while GetInstallationVersion returns int?, so readers
        /// must handle a missing value.
        /// </summary>
        void UpdateInstallationVersion(int currentDBVersion);
        void CreateCapabilityCategories(IEnumerable<Model.LayoutCapabilityCategoryM> capabilityCategories);
        void CreateCapabilityTypes(IEnumerable<LayoutCapabilityTypeM> capabilitiesTypes);
        void CreateCapabilityTypeAttributes(IEnumerable<LayoutCapabilityTypeAttributeM> capabilityTypeAttributes);
        void UpdateLayoutControllers(IEnumerable<Model.LayoutControllerM> newLayoutControllers);
        /// <summary>
        /// Takes an array of online view models, while most other update methods take an
        /// IEnumerable.
        /// </summary>
        void UpdateLayoutCapabilities(Model.OnlineLayoutCapabilityVM[] newLayoutCapabilities);
        IEnumerable<Model.LayoutCapabilityVM> GetLayoutCapabilities(string networkAPSSID);
        IEnumerable<LayoutCapabilityTypeAttributeVM> GetLayoutCapabilityAttributes(int capabilityTypeId);
        /// <summary>
        /// Returns a concrete List of stored models, keyed by one capability type attribute id.
        /// </summary>
        List<LayoutCapabilityTypeAttributeStateM> GetLayoutCapabilityAttributeStates(int capabilityTypeAttributeId);
        void CreateCapabilityTypeAttributeStates(LayoutCapabilityTypeAttributeStateM[] standardCapabilityTypeAttributeStates);
        int? GetInstallationVersion();
        void SaveLayoutCapability(Model.ControllableLayoutCapabilityVM editCapability);
        void ClearLayoutControllers();
        List<Model.LayoutCapabilityCategoryM> GetCapabilityCategories();
        void UpdateSoundControllers(IEnumerable<Model.SoundControllerM> newSoundControllers);
        void UpdateSoundCapabilities(Model.OnlineSoundCapabilityVM[] newSoundCapabilities);
        IEnumerable<Model.SoundCapabilityVM> GetSoundCapabilities(string networkAPSSID);
        SoundCapabilityVM GetSoundCapability(int soundCapabilityId);
        /// <summary>
        /// Takes DeviceScheduledSoundVM items, although GetManualScheduledSounds returns
        /// ManualScheduledSoundVM items.
        /// </summary>
        void UpdateManualScheduledSounds(List<Model.DeviceScheduledSoundVM> manualScheduledSounds);
        IEnumerable<Model.ManualScheduledSoundVM> GetManualScheduledSounds(string networkAPSSID);
        void ClearLocoControllers();
    }
}
