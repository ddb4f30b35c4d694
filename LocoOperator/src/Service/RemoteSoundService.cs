/*
 * Sends sound-state values to a networked sound controller by wrapping each value in a
 * selectionObj payload and handing it to a ControllerService as a PostData task.
 * UpdateOperatingParameters and the Guid overload of ManualInitiate take the channel and address
 * from the SoundCapability property, and do nothing while it or its IPAddress is null. The other
 * ManualInitiate overload takes them from the sound passed in. All posts go to the
 * "/config?command=ssdState" path.
 */
using Common;
using Contract;
using Contract.Model;
using controllerService;
using DataAccess;
using DccConfigService;
using Newtonsoft.Json;
using SoundPackService;
using System;

namespace LocoOperator.Service
{
    public class RemoteSoundService
    {
        private ControllerService _controllerService;
        public SoundCapabilityVM SoundCapability { get; set; }

        public RemoteSoundService()
        {
            _controllerService = new ControllerService(null);
        }

        public void UpdateOperatingParameters(LocoOperatingParameters operatingParameters)
        {
            if (SoundCapability != null && SoundCapability.IPAddress != null)
            {
                var dataScaleSpeed = new { selectionObj = new { address = SoundCapability.ControllerChannel, name = StateVariables.ScaleSpeedKH_1, value = operatingParameters.ScaleSpeed } };
                PostData(SoundCapability.ControllerChannel, "1", dataScaleSpeed, SoundCapability.IPAddress);
                var dataDemandDeriv = new { selectionObj = new { address = SoundCapability.ControllerChannel, name = StateVariables.DemandDeriv_1, value = operatingParameters.DemandDeriv } };
                PostData(SoundCapability.ControllerChannel, "2", dataDemandDeriv, SoundCapability.IPAddress);
                // The disconnect countdown is always sent as 5000, whatever the operating
                // parameters hold.
                var dataDisCD = new { selectionObj = new { address = SoundCapability.ControllerChannel, name = StateVariables.DisconnectCountDownMS_1, value = 5000 } };
                PostData(SoundCapability.ControllerChannel, "3", dataDisCD, SoundCapability.IPAddress);
                PostData(SoundCapability.ControllerChannel, "2", dataDemandDeriv, SoundCapability.IPAddress);
                // DemandDeriv of 1000 gives mode 1 when moving and 0 when ScaleSpeed is 0.
                // Anything above 1000 gives 2, and anything below 1000 leaves 0. For example,
                // DemandDeriv 1200 gives 2.
                int dieselMode = 0;
                if (operatingParameters.DemandDeriv == 1000)
                    dieselMode = operatingParameters.ScaleSpeed > 0 ? 1 : 0;
                else if (operatingParameters.DemandDeriv > 1000)
                    dieselMode = 2;
                var dataDieselNotch08 = new { selectionObj = new { address = SoundCapability.ControllerChannel, name = StateVariables.DieselNotch08_1, value = dieselMode } };
                PostData(SoundCapability.ControllerChannel, "4", dataDieselNotch08, SoundCapability.IPAddress);
            }
        }

        internal void ManualInitiate(Guid guid, bool newState)
        {
            if (SoundCapability != null && SoundCapability.IPAddress != null)
            {
                // The signal name is the Guid's hex digits with hyphens and braces removed, in
                // upper case, so the name does not depend on how the Guid is formatted.
                var signalBase = guid.ToString().Replace("-", "").Replace("{", "").Replace("}", "").ToUpper();
                var data = new { selectionObj = new { address = SoundCapability.ControllerChannel, name = signalBase, value = (newState ? 1 : 0) } };
                PostData(SoundCapability.ControllerChannel, SoundCapability.DisplayName, data, SoundCapability.IPAddress);
            }
        }

        internal void ManualInitiate(ManualScheduledSoundVM manualScheduledSound, bool newState)
        {
            // No IPAddress check is made here. Channel, name and address all come from the passed
            // sound.
            var signalBase = manualScheduledSound.SignalUuid.ToString().Replace("-", "").Replace("{", "").Replace("}", "").ToUpper();
            var data = new { selectionObj = new { address = manualScheduledSound.ControllerChannel, name = signalBase, value = (newState ? 1 : 0) } };
            PostData(manualScheduledSound.ControllerChannel, manualScheduledSound.ManualSoundName, data, manualScheduledSound.IPAddress);
        }

        private void PostData(int channel, string name, object data, string ipAddress)
        {
            // Every post uses the same path; only channel, name, payload and address vary between
            // calls.
            ControllerService.CommTask task = new ControllerService.CommTask
            {
                Action = ControllerService.CommAction.PostData,
                Channel = channel,
                Path = "/config?command=ssdState",
                Name = name,
                Data = data,
                IPAddress = ipAddress
            };
            // The task is passed to QueueTask, and no result or error is returned to the callers.
            _controllerService.QueueTask(task);
        }
    }
}
