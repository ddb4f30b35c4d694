/*
 * Checks three platform-facing pieces on a fresh phone from Phone.Reset: the Repository's storage
 * of a network and a two-loco consist, the IWifiService2 implementation's view of the radio's
 * networks and its connection, and the IFileService implementation's listing and reading of
 * Downloads. Each test calls Phone.Reset first, so its HOME, database and Wi-Fi list start new.
 * The services come from DependencyService.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Contract;
using Contract.Enums;
using Contract.Interface;
using Contract.ServiceModel;
using DataAccess;
using Xamarin.Forms;
using Xunit;

namespace LocoOperator.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void RepositoryStoresANetworkAndAConsistOfTwoLocos()
        {
            Phone.Reset();
            var repository = new Repository();
            // Subnet3, Subnet2 and Subnet1 give 127.0.0, and the host range runs from 2 to 6, so
            // both loco addresses below (.2 and .3) fall inside it.
            repository.InsertNewLocoControllerNets(new[] { new ControllerNetVM { DisplayName = "HomeNet", SSID = "HomeNet", NetType = NetworkType.InfrastructureAP, Subnet3 = 127, Subnet2 = 0, Subnet1 = 0, StartIP = 2, EndIP = 6, Password = "secret" } });
            repository.UpdateLocoControllers(new[]
            {
                new CapabilityVM { DisplayName = "Loco1", Capability = "21", IPAddress = "127.0.0.2", MacAddress = "02", APSSID = "HomeNet" },
                new CapabilityVM { DisplayName = "Loco2", Capability = "21", IPAddress = "127.0.0.3", MacAddress = "03", APSSID = "HomeNet" }
            });
            // The test relies on Loco1 coming back first, because locos[0] gets SequenceNumber 1
            // and Forward, and the last assertion expects Loco1 in that place.
            var locos = repository.GetLocoControllers("HomeNet").ToList();
            repository.CreateConsist(new ConsistVM { DisplayName = "Freight" });
            var consist = repository.GetConsists().Single();
            for (int i = 0; i < 2; i++)
            {
                // SequenceNumber runs 1, then 2, and only i == 0 is Forward, so the stored members
                // should read (Loco1, true) and then (Loco2, false).
                repository.AddConsistMember(new ConsistMemberVM { ConsistId = consist.DrivableId, DrivableId = locos[i].DrivableId, SequenceNumber = i + 1, Coupled = true, Forward = i == 0 });
            }

            // New Repository instances read the data back, so the values come through instances
            // other than the one that wrote them.
            var network = Assert.Single(new Repository().GetLocoControllerNets());
            var stored = (ConsistVM)new Repository().GetConsistById(consist.DrivableId);

            Assert.Equal(("HomeNet", 127, 2, 6, "secret"), (network.SSID, network.Subnet3, network.StartIP, network.EndIP, network.Password));
            Assert.Equal("Freight", stored.DisplayName);
            // Ordering by SequenceNumber keeps the check independent of the order in which the
            // consist's Locos come back.
            Assert.Equal(new[] { ("Loco1", "127.0.0.2", true), ("Loco2", "127.0.0.3", false) }, stored.Locos.OrderBy(l => l.SequenceNumber).Select(l => (l.DisplayName, l.IPAddress, l.Forward)));
        }

        [Fact]
        public void WifiServiceListsTheRadiosNetworksAndConnects()
        {
            // The radio's list names the two networks the assertion below expects to see: HomeNet
            // and ESP_01.
            Phone.Reset("HomeNet=secret,ESP_01");
            var wifi = DependencyService.Get<IWifiService2>();
            IEnumerable<NetworkInfo> networks = null;

            // The SSIDs arrive through a callback, and the assertion reads networks after this
            // call returns.
            wifi.GetNetworkSSIDs(n => networks = n);
            wifi.Connect("ESP_01");

            // Sorting the SSIDs makes the check independent of the order in which the radio
            // reports them.
            Assert.Equal(new[] { "ESP_01", "HomeNet" }, networks.Select(n => n.Ssid).OrderBy(s => s));
            Assert.Equal("ESP_01", wifi.ConnectedSsid());
            Assert.Equal("127.0.0.1", wifi.ConnectedIpSubnet(1));
        }

        [Fact]
        public void FileServiceListsAndReadsASoundPackInDownloads()
        {
            Phone.Reset();
            // Only the .ssp file should match GetFiles("ssp"); notes.txt is there to show that
            // other extensions are left out.
            File.WriteAllText(Path.Combine(Phone.Downloads, "steam.ssp"), "<ProjectFileM />");
            File.WriteAllText(Path.Combine(Phone.Downloads, "notes.txt"), "x");
            var files = DependencyService.Get<IFileService>();

            // Assert.Single fails on zero or several matches. The name comes back without its
            // Downloads directory, and Read then takes that bare name.
            Assert.Equal("steam.ssp", Assert.Single(files.GetFiles("ssp")));
            Assert.Equal("<ProjectFileM />", files.Read("steam.ssp"));
        }
    }
}
