/*
 * Stores loco controllers, consists, controller networks, settings, layout and sound controllers
 * with their capabilities, and scheduled sounds in one SQLite file through sqlite-net. Each
 * repository method opens its own connection with GetConnection, which creates any missing table,
 * runs its statements, and disposes the connection before returning, so no connection is held
 * between calls. Loco controllers and consists share the DrivableVM table and its DrivableId
 * numbering; CapabilityVM, ConsistVM and ConsistMemberVM rows point at it, and deletes remove
 * those dependent rows before the DrivableVM row. New drivable, controller, capability and
 * scheduled-sound ids are computed in code as the stored maximum plus one. The assembly attribute
 * registers the class with the Xamarin.Forms DependencyService.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System;
using System.IO;
using LocoOperator.Droid;
using Contract;
using Contract.Enums;
using Contract.Model;

[assembly: Xamarin.Forms.Dependency(typeof(SQLiteService))]
namespace LocoOperator.Droid
{
    /// <summary>
    /// Keeps no fields, so the result of each call depends only on the database file and the
    /// arguments.
    /// </summary>
    public class SQLiteService : IRepository
    {
        /// <summary>
        /// Opens LocoOperator.db in the documents folder (read-write, created if absent, shared
        /// cache) and makes sure every table exists before returning the connection; the caller
        /// owns it and must dispose it. The last constructor argument makes sqlite-net store
        /// DateTime values as ticks. Because every repository method calls this, the table checks
        /// run on each call; CreateTable on an existing table keeps its rows.
        /// </summary>
        public SQLiteConnection GetConnection()
        {
            var sqliteFilename = "LocoOperator.db";
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); // Documents folder
            var path = Path.Combine(documentsPath, sqliteFilename);
            var conn = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache, true);
            // Create the tables if they don't exist
            conn.CreateTable<DrivableVM>();
            // CapabilityVM and ConsistVM get hand-written DDL instead of CreateTable, so their
            // tables hold only the listed columns. Both model types also carry drivable fields
            // such as DisplayName and Forward, filled from DrivableVM by joins, which CreateTable
            // would turn into columns as well. The count over sqlite_master is 0 when the table is
            // missing.
            var capabilityTableExists = conn.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = '" + nameof(CapabilityVM) + "'");

            if (capabilityTableExists == 0)
            {
                // No primary key is declared, so distinct DrivableId values come only from the ids
                // the insert code assigns.
                conn.Execute("CREATE TABLE \"" + nameof(CapabilityVM) + "\"( \"Capability\" integer, \"IPAddress\" varchar, \"Product\" varchar , \"MacAddress\" varchar, \"DrivableId\" integer, \"SSid\" varchar, \"APSSID\" varchar, \"Channel\" integer, \"DccAddr\" integer, \"APNetType\" integer)");
            }

            int consistTableExists = conn.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = '" + nameof(ConsistVM) + "'");
            if (consistTableExists == 0)
            {
                // A consist row holds just its DrivableId; its name and driving state live in the
                // matching DrivableVM row.
                conn.Execute("CREATE TABLE \"" + nameof(ConsistVM) + "\"( \"DrivableId\" integer )");
            }

            // These tables follow their model classes; sqlite-net also adds any column that is new
            // in a model to an existing table.
            conn.CreateTable<SettingVM>();
            conn.CreateTable<ControllerNetVM>();
            conn.CreateTable<ConsistMemberVM>();
            conn.CreateTable<LayoutCapabilityCategoryM>();
            conn.CreateTable<LayoutCapabilityTypeM>();
            conn.CreateTable<LayoutCapabilityTypeAttributeM>();
            conn.CreateTable<LayoutCapabilityTypeAttributeStateM>();
            conn.CreateTable<LayoutControllerM>();
            conn.CreateTable<LayoutCapabilityM>();
            conn.CreateTable<SoundControllerM>();
            conn.CreateTable<SoundCapabilityM>();
            conn.CreateTable<InstallVersionM>();
            conn.CreateTable<ManualScheduledSoundM>();


            return conn;
        }

        /// <summary>
        /// Joins each capability row to its DrivableVM row so the result carries both controller
        /// fields and the display name. Returns null when no name matches; if several match, the
        /// first row SQLite yields is taken, with no ordering applied.
        /// </summary>
        public CapabilityVM GetControllerByDisplayName(string displayName)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var query = connection.Query<CapabilityVM>("select dr.*, ca.* from " + nameof(CapabilityVM) + " ca inner join DrivableVM dr on dr.DrivableId = ca.DrivableId where dr.DisplayName == ?", displayName);
                return query.FirstOrDefault();
            }
        }

        /// <summary>
        /// Find returns the first setting with that DisplayName, or null when there is none.
        /// </summary>
        public SettingVM GetSettingByDisplayName(string displayName)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                return connection.Find<SettingVM>(o => o.DisplayName == displayName);
            }
        }

        /// <summary>
        /// Same join as the lookup by name, keyed on the stored IP address; null when no controller
        /// has it.
        /// </summary>
        public CapabilityVM GetControllerByIPAddress(string ipAddress)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var query = connection.Query<CapabilityVM>("select dr.*, ca.* from " + nameof(CapabilityVM) + " ca inner join DrivableVM dr on dr.DrivableId = ca.DrivableId where ca.IPAddress == ?", ipAddress);
                return query.FirstOrDefault();
            }
        }
        /// <summary>
        /// Reads all DrivableVM columns but only a subset of capability columns; Capability and
        /// SSid aren't selected, so they keep the values a newly created CapabilityVM has. Null
        /// when the id isn't a loco controller.
        /// </summary>
        public CapabilityVM GetControllerById(int id)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var query = connection.Query<CapabilityVM>("select dr.*, ca.IPAddress, ca.MacAddress, ca.Channel, ca.Product, ca.DccAddr, ca.APSSID, ca.APNetType from " + nameof(CapabilityVM) + " ca inner join DrivableVM dr on dr.DrivableId = ca.DrivableId where ca.DrivableId == ?", id);
                return query.FirstOrDefault();
            }
        }
        /// <summary>
        /// Three cases by networkAPSSID: null returns every loco controller; the text "None"
        /// returns those whose APNetType is NetworkType.ControllerAP, whatever their SSID; any
        /// other value returns those stored with that APSSID, e.g. "Layout1" gives only rows with
        /// APSSID 'Layout1'. Query fills a list, so the result stays usable after the connection is
        /// disposed.
        /// </summary>
        public IEnumerable<CapabilityVM> GetLocoControllers(string networkAPSSID)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                if (networkAPSSID == null)
                {
                    return connection.Query<CapabilityVM>("select cp.*, dr.DisplayName, dr.* from " + nameof(CapabilityVM) + " cp inner join DrivableVM dr on dr.DrivableId = cp.DrivableId");
                }
                else if (networkAPSSID != "None")
                {
                    return connection.Query<CapabilityVM>("select cp.*, dr.DisplayName, dr.* from " + nameof(CapabilityVM) + " cp inner join DrivableVM dr on dr.DrivableId = cp.DrivableId where APSSID = ?", networkAPSSID);
                }
                else
                {
                    return connection.Query<CapabilityVM>("select cp.*, dr.DisplayName, dr.* from " + nameof(CapabilityVM) + " cp inner join DrivableVM dr on dr.DrivableId = cp.DrivableId where APNetType = ?", NetworkType.ControllerAP);
                }
            }
        }

        /// <summary>
        /// Lists controllers on a network that aren't yet in the given consist. The left join
        /// attaches a member row only when the controller belongs to consistId, and "cm.ConsistId
        /// is null" keeps the ones without. Example: consist 7 holds drivable 3, so drivable 3 gets
        /// a member row and drops out, while drivable 4 gets none and stays. Parameters bind in
        /// order: consistId for the join, then the SSID. SQLite table names are case-insensitive,
        /// so CONSISTMemberVM names ConsistMemberVM.
        /// </summary>
        public IEnumerable<CapabilityVM> GetConsistAvailableLocoControllers(string operatingNetworkSSID, int consistId)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                return connection.Query<CapabilityVM>("select cp.*, dr.DisplayName from "+nameof(CapabilityVM)+" cp inner join DrivableVM dr on dr.DrivableId = cp.DrivableId left join CONSISTMemberVM cm on cm.DrivableId = dr.DrivableId and cm.ConsistId = ? where cm.ConsistId is null and cp.APSSID = ?", consistId, operatingNetworkSSID);
            }
        }
        /// <summary>
        /// Table queries run lazily; ToArray reads every row while the connection is still open.
        /// </summary>
        public IEnumerable<ControllerNetVM> GetLocoControllerNets()
        {
            using (SQLiteConnection connection = GetConnection())
            {
                return connection.Table<ControllerNetVM>().ToArray();
            }
        }

        public IEnumerable<SettingVM> GetSettings()
        {
            using (SQLiteConnection connection = GetConnection())
            {
                return connection.Table<SettingVM>().ToArray();
            }
        }

        /// <summary>
        /// Merges scanned loco controllers into storage. A controller is identified by MacAddress,
        /// APSSID and Channel together: unmatched inputs become a new CapabilityVM row plus a
        /// DrivableVM row, and matched ones overwrite the stored values. Inserted inputs get their
        /// DrivableId set in place.
        /// </summary>
        public void UpdateLocoControllers(IEnumerable<CapabilityVM> locoControllers)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                // Ids continue after the largest DrivableId, which consists share. Example: stored
                // ids 1, 2 and 5 give 6, then 7. The Any check is needed because Max throws on an
                // empty sequence.
                var existingDrivables = connection.Query<DrivableVM>("select dr.* from DrivableVM dr");
                int drivableId = 1;
                if (existingDrivables.Any())
                {
                    drivableId = (existingDrivables.Max(ec => ec.DrivableId)) + 1;
                }

                // Snapshot taken before any insert; both filters below test against it, so a
                // controller inserted in this call isn't picked up again by the update pass. Two
                // inputs with the same key both count as new and are both inserted with separate
                // ids.
                var existingControllers = connection.Query<CapabilityVM>("select cp.*, dr.DisplayName from " + nameof(CapabilityVM) + " cp inner join DrivableVM dr on dr.DrivableId = cp.DrivableId");
                var controllersToInsert = locoControllers.Where(c => !existingControllers.Where(ec => ec.MacAddress == c.MacAddress && ec.APSSID == c.APSSID && c.Channel == ec.Channel).Any());
                foreach (var controllerToInsert in controllersToInsert)
                {
                    controllerToInsert.DrivableId = drivableId++;
                    connection.Execute(
                        "insert into " + nameof(CapabilityVM) + " (DrivableId, Capability, Product, IPAddress, MacAddress, SSid, APSSID, Channel, DccAddr, APNetType) values ( ?, ?, ?, ?, ?, ?, ?, ?, ?,? )",
                        controllerToInsert.DrivableId,
                        controllerToInsert.Capability,
                        controllerToInsert.Product,
                        controllerToInsert.IPAddress,
                        controllerToInsert.MacAddress,
                        controllerToInsert.SSid,
                        controllerToInsert.APSSID,
                        controllerToInsert.Channel,
                        controllerToInsert.DccAddr,
                        controllerToInsert.APNetType);
                    // The DrivableVM row takes the id just written to CapabilityVM so later joins
                    // pair them; sound fields stay unset.
                    connection.Execute(
                        "insert into DrivableVM (DrivableId, DisplayName, Forward, FLights, RLights, DrivingMode, DccConfigGuid) values ( ?, ?, ?, ?, ?, ?, ?)",
                        controllerToInsert.DrivableId,
                        controllerToInsert.DisplayName,
                        controllerToInsert.Forward,
                        controllerToInsert.FLights,
                        controllerToInsert.RLights,
                        controllerToInsert.DrivingMode,
                        controllerToInsert.DccConfigGuid
                        );
                }

                var controllersToUpdate = locoControllers.Where(c => existingControllers.Where(ec => ec.MacAddress == c.MacAddress && ec.APSSID == c.APSSID && c.Channel == ec.Channel).Any());
                foreach (var controllerToUpdate in controllersToUpdate)
                {
                    // Re-reads the stored row to get its DrivableId; the input's own DrivableId
                    // plays no part in matching or updating.
                    var localController = connection.Query<CapabilityVM>("select cp.* from " + nameof(CapabilityVM) + " cp where cp.MacAddress = ? and cp.APSSID = ? and cp.Channel = ?",
                        controllerToUpdate.MacAddress, controllerToUpdate.APSSID, controllerToUpdate.Channel).FirstOrDefault();
                    if (localController != null)
                    {
                        // The channel written back comes from the stored row and equals the
                        // input's, since Channel is part of the match.
                        connection.Execute(
                            "update " + nameof(CapabilityVM) + " set Capability = ?, Product = ?, IPAddress = ?, SSid = ?, APSSID = ?, Channel = ?, DccAddr = ?, APNetType = ? where DrivableId = ?",
                            controllerToUpdate.Capability,
                            controllerToUpdate.Product,
                            controllerToUpdate.IPAddress,
                            controllerToUpdate.SSid,
                            controllerToUpdate.APSSID,
                            localController.Channel,
                            controllerToUpdate.DccAddr,
                            controllerToUpdate.APNetType,
                            localController.DrivableId);
                        // SoundCapabilityId and SoundScheduleUId aren't written, so values saved
                        // by UpdateDrivable and UpdateDrivableSoundSchedule survive a rescan.
                        connection.Execute(
                            "update DrivableVM set DisplayName = ?, Forward = ?, FLights = ?, RLights = ?, DrivingMode = ?, DccConfigGuid = ?  where DrivableId = ?",
                            controllerToUpdate.DisplayName,
                            controllerToUpdate.Forward,
                            controllerToUpdate.FLights,
                            controllerToUpdate.RLights,
                            controllerToUpdate.DrivingMode,
                            controllerToUpdate.DccConfigGuid,
                            localController.DrivableId);
                    }
                }


            }

        }

        /// <summary>
        /// Writes every editable drivable column except SoundScheduleUId, keyed by DrivableId; an
        /// id with no row changes nothing. Serves loco controllers and consists alike, as both are
        /// DrivableVM rows.
        /// </summary>
        public void UpdateDrivable(DrivableVM drivable)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Execute("update DrivableVM set DisplayName = ?, Forward = ?, FLights = ?, RLights = ?, DrivingMode = ?, SoundCapabilityId = ?, DccConfigGuid = ? where DrivableId = ?", drivable.DisplayName, drivable.Forward, drivable.FLights, drivable.RLights, drivable.DrivingMode, drivable.SoundCapabilityId, drivable.DccConfigGuid, drivable.DrivableId);
            }
        }
        /// <summary>
        /// Touches only the sound schedule field, leaving the rest of the row as stored.
        /// </summary>
        public void UpdateDrivableSoundSchedule(DrivableVM drivable)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Execute("update DrivableVM set SoundScheduleUId = ? where DrivableId = ?", drivable.SoundScheduleUId, drivable.DrivableId);
            }
        }
        /// <summary>
        /// The same DrivableId keys rows in all three tables; dependent rows go before the
        /// DrivableVM row, so no member or capability is left pointing at a missing drivable.
        /// </summary>
        public void DeleteLocoControllerById(int drivableId)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                // We must remove lingering consist members...
                connection.Execute("Delete from ConsistMemberVM  where DrivableId = ?", drivableId);
                connection.Execute("Delete from " + nameof(CapabilityVM) + "  where DrivableId = ?", drivableId);
                connection.Execute("Delete from DrivableVM  where DrivableId = ?", drivableId);
            }
        }
        /// <summary>
        /// Empties all four tables, so every consist is removed together with every loco
        /// controller.
        /// </summary>
        public void ClearLocoControllers()
        {
            using (SQLiteConnection connection = GetConnection())
            {
                // We must remove lingering consist members, and the consists, whose DrivableVM
                // rows go too...
                connection.Execute("Delete from ConsistMemberVM");
                connection.Execute("Delete from ConsistVM");
                connection.Execute("Delete from " + nameof(CapabilityVM));
                connection.Execute("Delete from DrivableVM");
            }
        }
        /// <summary>
        /// Adds only nets whose SSID isn't stored yet; stored nets are left as they are, as
        /// UpdateLocoControllerNets is what changes them. Passing true makes InsertAll run the
        /// inserts in one transaction.
        /// </summary>
        public void InsertNewLocoControllerNets(IEnumerable<ControllerNetVM> locoControllerNets)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                ControllerNetVM[] existingControllerNets = connection.Table<ControllerNetVM>().ToArray();
                // Example: stored A and B, input B and C, so only C is inserted.
                var netsToInsert = locoControllerNets.Where(cn => !existingControllerNets.Any(ecn => ecn.SSID == cn.SSID));
                connection.InsertAll(netsToInsert, true);
            }
        }
        /// <summary>
        /// Brings stored nets in line with the given list: stored nets whose SSID is absent from
        /// the input are deleted, then each input net updates the row with its SSID. An input net
        /// with no stored row matches nothing and isn't added. Example: stored A and B, input B and
        /// C, so A is deleted, B updated and C ignored until InsertNewLocoControllerNets adds it.
        /// </summary>
        public void UpdateLocoControllerNets(IEnumerable<ControllerNetVM> locoControllerNets)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                ControllerNetVM[] existingControllerNets = connection.Table<ControllerNetVM>().ToArray();
                // These are those in the database
                var netsToDelete = existingControllerNets.Where(ecn => !locoControllerNets.Select(lcn => lcn.SSID).Contains(ecn.SSID));
                foreach (var netToDelete in netsToDelete)
                {
                    connection.Execute(
                        "delete from ControllerNetVM where SSID = ?",
                        netToDelete.SSID);
                }
                foreach (var netToUpdate in locoControllerNets)
                {
                    connection.Execute(
                        "update ControllerNetVM set StartIP = ?, EndIP = ?, Subnet1 = ?, Subnet2 = ?, Subnet3 = ?, Password = ?, NetType = ? where SSID = ?",
                        netToUpdate.StartIP, netToUpdate.EndIP, netToUpdate.Subnet1, netToUpdate.Subnet2, netToUpdate.Subnet3, netToUpdate.Password, netToUpdate.NetType, netToUpdate.SSID);
                }


            }
        }

        /// <summary>
        /// Replaces the whole settings table with the given list; an empty list leaves it empty.
        /// </summary>
        public void UpdateSettings(IEnumerable<SettingVM> settings)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.DeleteAll<SettingVM>();
                connection.InsertAll(settings, true);
            }
        }
        /// <summary>
        /// The join gives each consist its name and driving state from DrivableVM; a consist
        /// without a DrivableVM row is left out.
        /// </summary>
        public IEnumerable<ConsistVM> GetConsists()
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var query = connection.Query<ConsistVM>("select * from ConsistVM co inner join DrivableVM dr on dr.DrivableId = co.DrivableId");
                return query;
            }
        }
        /// <summary>
        /// A new consist takes the next DrivableId after every stored drivable, the same numbering
        /// as loco controllers, and that id then serves as ConsistId for its members. The id is set
        /// on consistVM in place. Example: largest stored id 6 gives consist id 7.
        /// </summary>
        public void CreateConsist(ConsistVM consistVM)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                // Create consist
                int maxId = 0;
                // query for Max Id 
                if (connection.Table<DrivableVM>().Count() > 0)
                {
                    maxId = connection.Table<DrivableVM>().Max(c => c.DrivableId);
                }
                consistVM.DrivableId = maxId + 1;

                connection.Execute("insert into ConsistVM (DrivableId) values ( ? )", consistVM.DrivableId);
                // DccConfigGuid and the sound fields aren't set for a consist.
                connection.Execute("insert into DrivableVM (DrivableId, DisplayName, Forward, FLights, RLights, DrivingMode) values ( ?, ?, ?, ?, ?, ?)", consistVM.DrivableId, consistVM.DisplayName, consistVM.Forward, consistVM.FLights, consistVM.RLights, consistVM.DrivingMode);
            }

        }
        /// <summary>
        /// Null when no consist has that id.
        /// </summary>
        public ConsistVM GetConsistById(int id)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var query = connection.Query<ConsistVM>("select dr.*, cs.* from " + nameof(ConsistVM) + " cs inner join DrivableVM dr on dr.DrivableId = cs.DrivableId where cs.DrivableId = ?", id);
                return query.FirstOrDefault();
            }
        }
        /// <summary>
        /// Members come back in SequenceNumber order. The inner join with CapabilityVM keeps only
        /// members that are stored loco controllers; Forward and the range deltas come from the
        /// member row and DisplayName from the drivable.
        /// </summary>
        public IEnumerable<ConsistMemberLocoVM> GetConsistMembersByConsistId(int consistId)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var query = connection.Query<ConsistMemberLocoVM>("Select cb.*, dr.DisplayName, cm.ConsistId, cm.SequenceNumber, cm.Coupled, cm.Forward, cm.Range1DeltaSpeed, cm.Range2DeltaSpeed, cm.Range3DeltaSpeed, cm.Range4DeltaSpeed, cm.Range5DeltaSpeed from ConsistMemberVM cm inner join CapabilityVM cb on cb.DrivableId = cm.DrivableId inner join DrivableVM dr on dr.DrivableId = cb.DrivableId where cm.ConsistId = ? order by cm.SequenceNumber", consistId);
                return query.ToArray();
            }
        }
        /// <summary>
        /// Same projection for the member at one position in the consist; null when none is there.
        /// </summary>
        public ConsistMemberLocoVM GetConsistMemberBySequence(int consistId, int sequenceNumber)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var query = connection.Query<ConsistMemberLocoVM>("Select cb.*, dr.DisplayName, cm.ConsistId, cm.SequenceNumber, cm.Coupled, cm.Forward, cm.Range1DeltaSpeed, cm.Range2DeltaSpeed, cm.Range3DeltaSpeed, cm.Range4DeltaSpeed, cm.Range5DeltaSpeed from ConsistMemberVM cm inner join CapabilityVM cb on cb.DrivableId = cm.DrivableId inner join DrivableVM dr on dr.DrivableId = cb.DrivableId where cm.ConsistId = ? and cm.SequenceNumber = ?", consistId, sequenceNumber);
                return query.FirstOrDefault();
            }
        }
        /// <summary>
        /// Inserts from the mapped properties; the caller supplies ConsistId, which is the
        /// consist's DrivableId, and the member's DrivableId.
        /// </summary>
        public void AddConsistMember(ConsistMemberVM consistMember)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Insert(consistMember);
            }
        }
        /// <summary>
        /// Member rows are keyed by the consist's DrivableId as ConsistId and go first, then the
        /// consist and its drivable row. Loco controllers that were members stay stored.
        /// </summary>
        public void DeleteConsist(ConsistVM selectedConsist)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Execute("Delete from ConsistMemberVM where ConsistId = ?", selectedConsist.DrivableId);
                connection.Execute("Delete from ConsistVM where DrivableId = ?", selectedConsist.DrivableId);
                connection.Execute("Delete from DrivableVM where DrivableId = ?", selectedConsist.DrivableId);
            }
        }
        /// <summary>
        /// Removes one member by its consist and drivable ids; the overload below does the same for
        /// the joined member view.
        /// </summary>
        public void DeleteConsistMember(ConsistMemberVM consistMemberVM)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Execute("Delete from ConsistMemberVM where ConsistId = ? and DrivableId = ?", consistMemberVM.ConsistId, consistMemberVM.DrivableId);
            }
        }
        public void DeleteConsistMember(ConsistMemberLocoVM consistMemberLocoVM)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Execute("Delete from ConsistMemberVM where ConsistId = ? and DrivableId = ?", consistMemberLocoVM.ConsistId, consistMemberLocoVM.DrivableId);
            }
        }
        /// <summary>
        /// Renames only; SQLite column names are case-insensitive, so displayname matches
        /// DisplayName.
        /// </summary>
        public void UpdateConsist(ConsistVM selectedConsist)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Execute("Update DrivableVM set displayname = ? where DrivableId = ?", selectedConsist.DisplayName, selectedConsist.DrivableId);
            }
        }

        /// <summary>
        /// The row is found by DrivableId and ConsistId, which aren't changed; SequenceNumber is
        /// written, so a member is moved by saving a new number for it.
        /// </summary>
        public void UpdateConsistMember(ConsistMemberLocoVM consistMemberLocoVM)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Execute("Update ConsistMemberVM set SequenceNumber = ?, Coupled = ?, Forward = ?, Range1DeltaSpeed = ?, Range2DeltaSpeed = ?, Range3DeltaSpeed = ?, Range4DeltaSpeed = ?, Range5DeltaSpeed = ? where DrivableId = ? and ConsistId = ?", consistMemberLocoVM.SequenceNumber, consistMemberLocoVM.Coupled, consistMemberLocoVM.Forward, consistMemberLocoVM.Range1DeltaSpeed, consistMemberLocoVM.Range2DeltaSpeed, consistMemberLocoVM.Range3DeltaSpeed, consistMemberLocoVM.Range4DeltaSpeed, consistMemberLocoVM.Range5DeltaSpeed, consistMemberLocoVM.DrivableId, consistMemberLocoVM.ConsistId);

            }
        }
        /// <summary>
        /// Replaces every category with the given rows, keeping their ids. Each insert is its own
        /// statement, not part of one transaction.
        /// </summary>
        public void CreateCapabilityCategories(IEnumerable<LayoutCapabilityCategoryM> capabilityCategories)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Execute("delete from LayoutCapabilityCategoryM");
                foreach (var capabilityCategory in capabilityCategories)
                {
                    connection.Execute("insert into LayoutCapabilityCategoryM (CapabilityCategoryId, CapabilityCategoryName) values (?,?)",
                        capabilityCategory.CapabilityCategoryId, capabilityCategory.CapabilityCategoryName);
                }
            }
        }
        /// <summary>
        /// Same replace-all pattern for capability types, which reference categories by
        /// CapabilityCategoryId.
        /// </summary>
        public void CreateCapabilityTypes(IEnumerable<LayoutCapabilityTypeM> capabilitiesTypes)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Execute("delete from LayoutCapabilityTypeM");
                foreach (var capabilityType in capabilitiesTypes)
                {
                    connection.Execute("insert into LayoutCapabilityTypeM (CapabilityTypeId, CapabilityCategoryId, DisplayName, Command, SettingsCommand) values (?,?,?,?,?)",
                        capabilityType.CapabilityTypeId, capabilityType.CapabilityCategoryId, capabilityType.DisplayName, capabilityType.Command, capabilityType.SettingsCommand);
                }
            }
        }
        /// <summary>
        /// Same replace-all pattern for type attributes, linked to their type by CapabilityTypeId.
        /// </summary>
        public void CreateCapabilityTypeAttributes(IEnumerable<LayoutCapabilityTypeAttributeM> capabilityTypeAttributes)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Execute("delete from LayoutCapabilityTypeAttributeM");
                foreach (var capabilityTypeAttribute in capabilityTypeAttributes)
                {
                    connection.Execute("insert into LayoutCapabilityTypeAttributeM (CapabilityTypeAttributeId, CapabilityTypeId, AttributeName, AttributeType, Command) values (?,?,?,?,?)",
                        capabilityTypeAttribute.CapabilityTypeAttributeId, capabilityTypeAttribute.CapabilityTypeId, capabilityTypeAttribute.AttributeName, capabilityTypeAttribute.AttributeType, capabilityTypeAttribute.Command);
                }
            }
        }
        /// <summary>
        /// Same replace-all pattern for attribute states; CapabilityTypeAttributeNextStateId is
        /// stored as given.
        /// </summary>
        public void CreateCapabilityTypeAttributeStates(LayoutCapabilityTypeAttributeStateM[] standardCapabilityTypeAttributeStates)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Execute("delete from LayoutCapabilityTypeAttributeStateM");
                foreach (var attributeState in standardCapabilityTypeAttributeStates)
                {
                    connection.Execute("insert into LayoutCapabilityTypeAttributeStateM (CapabilityTypeAttributeStateId, CapabilityTypeAttributeNextStateId, CapabilityTypeAttributeId, CapabilityTypeId, StateDisplayName, AttributeRawValue, StateReversedDisplayName) values (?,?,?,?,?,?,?)",
                        attributeState.CapabilityTypeAttributeStateId, attributeState.CapabilityTypeAttributeNextStateId, attributeState.CapabilityTypeAttributeId, attributeState.CapabilityTypeId, attributeState.StateDisplayName, attributeState.AttributeRawValue, attributeState.StateReversedDisplayName);
                }
            }
        }
        /// <summary>
        /// Highest stored VersionNumber, or 0 when the table is empty, so this never returns null.
        /// </summary>
        public int? GetInstallationVersion()
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var query = connection.Query<InstallVersionM>("Select iv.VersionNumber from InstallVersionM iv");
                return query.Any() ? query.Max(iv => iv.VersionNumber) : 0;
            }
        }
        /// <summary>
        /// Deleting first leaves the table holding just the given version.
        /// </summary>
        public void UpdateInstallationVersion(int currentDBVersion)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Execute("Delete from InstallVersionM");
                connection.Execute("Insert into InstallVersionM (VersionNumber) values (?)", currentDBVersion);
            }
        }
        /// <summary>
        /// Merges layout controllers like UpdateLocoControllers, but a controller is identified by
        /// MacAddress and APSSID only, and ids continue after the largest ControllerId in
        /// LayoutControllerM. Both queries read the rows before any insert, so a controller
        /// inserted here isn't updated again.
        /// </summary>
        public void UpdateLayoutControllers(IEnumerable<LayoutControllerM> layoutControllers)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                int controllerId = 1;
                var existingLayoutControllers = connection.Query<LayoutControllerM>("select lc.* from LayoutControllerM lc");
                if (existingLayoutControllers.Any())
                {
                    controllerId = (existingLayoutControllers.Max(ec => ec.ControllerId)) + 1;
                }
                var existingControllers = connection.Query<LayoutControllerM>("select cp.* from LayoutControllerM cp");
                var controllersToInsert = layoutControllers.Where(c => !existingControllers.Where(ec => ec.MacAddress == c.MacAddress && ec.APSSID == c.APSSID).Any());
                foreach (var controllerToInsert in controllersToInsert)
                {
                    controllerToInsert.ControllerId = controllerId++;
                    connection.Execute(
                        "insert into LayoutControllerM (ControllerId, DisplayName, Product, IPAddress, MacAddress, SSid, APSSID) values ( ?, ?, ?, ?, ?, ?, ?)",
                        controllerToInsert.ControllerId,
                        controllerToInsert.DisplayName,
                        controllerToInsert.Product,
                        controllerToInsert.IPAddress,
                        controllerToInsert.MacAddress,
                        controllerToInsert.SSid,
                        controllerToInsert.APSSID);
                }
                var controllersToUpdate = layoutControllers.Where(c => existingControllers.Where(ec => ec.MacAddress == c.MacAddress && ec.APSSID == c.APSSID).Any());
                foreach (var controllerToUpdate in controllersToUpdate)
                {
                    var localController = connection.Query<LayoutControllerM>("select ct.* from LayoutControllerM ct where ct.MacAddress = ? and ct.APSSID = ?",
                        controllerToUpdate.MacAddress, controllerToUpdate.APSSID).FirstOrDefault();
                    if (localController != null)
                    {
                        connection.Execute(
                            "update LayoutControllerM set DisplayName = ?, Product = ?, IPAddress = ?, SSid = ?, APSSID = ? where ControllerId = ?",
                            controllerToUpdate.DisplayName,
                            controllerToUpdate.Product,
                            controllerToUpdate.IPAddress,
                            controllerToUpdate.SSid,
                            controllerToUpdate.APSSID,
                            localController.ControllerId);
                    }
                }


            }

        }
        /// <summary>
        /// For each online capability, looks for a stored one on the same controller (MacAddress,
        /// SSid, APSSID), channel and capability type; a match has its channel rewritten, otherwise
        /// a row is inserted with the next CapabilityId. The new name is DisplayName plus the
        /// channel, e.g. "Turnout" on channel 2 gives "Turnout (Ch2)".
        /// </summary>
        public void UpdateLayoutCapabilities(OnlineLayoutCapabilityVM[] layoutCapabilities)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                int capabilityId = 1;
                var existingLayoutCapabilities = connection.Query<LayoutCapabilityM>("select lcb.* from LayoutCapabilityM lcb");
                if (existingLayoutCapabilities.Any())
                {
                    capabilityId = (existingLayoutCapabilities.Max(ec => ec.CapabilityId)) + 1;
                }

                foreach (var layoutCapability in layoutCapabilities)
                {
                    var existingLayoutCapability = connection.Query<LayoutCapabilityM>("select lcb.CapabilityId from LayoutCapabilityM lcb inner join LayoutControllerM lc on lc.ControllerId = lcb.ControllerId and lc.MacAddress = ? and lc.SSid = ? and lc.APSSID = ? and lcb.ControllerChannel = ? where lcb.CapabilityTypeId = ?",
                        layoutCapability.MacAddress, layoutCapability.SSid, layoutCapability.APSSID, layoutCapability.ControllerChannel, layoutCapability.CapabilityTypeId).FirstOrDefault();

                    if (existingLayoutCapability != null)
                    {
                        connection.Execute("update LayoutCapabilityM set ControllerChannel = ? where CapabilityId = ?", layoutCapability.ControllerChannel, existingLayoutCapability.CapabilityId);
                    }
                    else
                    {
                        layoutCapability.CapabilityId = capabilityId++;
                        // The owning controller must already be stored, since its ControllerId is
                        // read from this row; lc.* maps onto LayoutCapabilityM by column name and
                        // only ControllerId is used.
                        var localController = connection.Query<LayoutCapabilityM>("select lc.* from LayoutControllerM lc where lc.MacAddress = ? and lc.SSid = ? and lc.APSSID = ?",
                        layoutCapability.MacAddress, layoutCapability.SSid, layoutCapability.APSSID).FirstOrDefault();

                        connection.Execute("insert into LayoutCapabilityM(CapabilityId, ControllerId, ControllerChannel, DccAddr, CapabilityTypeId, CapabilityName) values (?, ?, ?, ?, ?, ?)",
                            layoutCapability.CapabilityId, localController.ControllerId, layoutCapability.ControllerChannel, layoutCapability.DccAddr, layoutCapability.CapabilityTypeId, layoutCapability.DisplayName + " (Ch" + layoutCapability.ControllerChannel + ")");

                    }



                }

            }
        }

        /// <summary>
        /// Same merge as UpdateLayoutControllers on SoundControllerM, with its own id sequence and
        /// the same MacAddress plus APSSID key.
        /// </summary>
        public void UpdateSoundControllers(IEnumerable<SoundControllerM> soundControllers)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                int controllerId = 1;
                var existingSoundControllers = connection.Query<SoundControllerM>("select lc.* from SoundControllerM lc");
                if (existingSoundControllers.Any())
                {
                    controllerId = (existingSoundControllers.Max(ec => ec.ControllerId)) + 1;
                }
                // Rows are read into LayoutControllerM objects by column name; only MacAddress,
                // APSSID and ControllerId are used.
                var existingControllers = connection.Query<LayoutControllerM>("select cp.* from SoundControllerM cp");
                var controllersToInsert = soundControllers.Where(c => !existingControllers.Where(ec => ec.MacAddress == c.MacAddress && ec.APSSID == c.APSSID).Any());
                foreach (var controllerToInsert in controllersToInsert)
                {
                    controllerToInsert.ControllerId = controllerId++;
                    connection.Execute(
                        "insert into SoundControllerM (ControllerId, DisplayName, Product, IPAddress, MacAddress, SSid, APSSID) values ( ?, ?, ?, ?, ?, ?, ?)",
                        controllerToInsert.ControllerId,
                        controllerToInsert.DisplayName,
                        controllerToInsert.Product,
                        controllerToInsert.IPAddress,
                        controllerToInsert.MacAddress,
                        controllerToInsert.SSid,
                        controllerToInsert.APSSID);
                }
                var controllersToUpdate = soundControllers.Where(c => existingControllers.Where(ec => ec.MacAddress == c.MacAddress && ec.APSSID == c.APSSID).Any());
                foreach (var controllerToUpdate in controllersToUpdate)
                {
                    var localController = connection.Query<LayoutControllerM>("select ct.* from SoundControllerM ct where ct.MacAddress = ? and ct.APSSID = ?",
                        controllerToUpdate.MacAddress, controllerToUpdate.APSSID).FirstOrDefault();
                    if (localController != null)
                    {
                        connection.Execute(
                            "update SoundControllerM set DisplayName = ?, Product = ?, IPAddress = ?, SSid = ?, APSSID = ? where ControllerId = ?",
                            controllerToUpdate.DisplayName,
                            controllerToUpdate.Product,
                            controllerToUpdate.IPAddress,
                            controllerToUpdate.SSid,
                            controllerToUpdate.APSSID,
                            localController.ControllerId);
                    }
                }
            }
        }
        /// <summary>
        /// Like UpdateLayoutCapabilities, but a match needs only the controller and channel, with
        /// no capability type. A new row is named DisplayName plus " Chan " and the channel, e.g.
        /// "Horn" on 3 gives "Horn Chan 3".
        /// </summary>
        public void UpdateSoundCapabilities(OnlineSoundCapabilityVM[] soundCapabilities)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                int capabilityId = 1;
                var existingSoundCapabilities = connection.Query<SoundCapabilityM>("select lcb.* from SoundCapabilityM lcb");
                if (existingSoundCapabilities.Any())
                {
                    capabilityId = (existingSoundCapabilities.Max(ec => ec.CapabilityId)) + 1;
                }

                foreach (var soundCapability in soundCapabilities)
                {
                    var existingSoundCapability = connection.Query<LayoutCapabilityM>("select lcb.CapabilityId from SoundCapabilityM lcb inner join SoundControllerM lc on lc.ControllerId = lcb.ControllerId and lc.MacAddress = ? and lc.SSid = ? and lc.APSSID = ? and lcb.ControllerChannel = ? ",
                        soundCapability.MacAddress, soundCapability.SSid, soundCapability.APSSID, soundCapability.ControllerChannel).FirstOrDefault();

                    if (existingSoundCapability != null)
                    {
                        connection.Execute("update SoundCapabilityM set ControllerChannel = ? where CapabilityId = ?", soundCapability.ControllerChannel, existingSoundCapability.CapabilityId);
                    }
                    else
                    {
                        soundCapability.CapabilityId = capabilityId++;
                        // The sound controller must already be stored, as its ControllerId is read
                        // from this row.
                        var localController = connection.Query<SoundCapabilityM>("select lc.* from SoundControllerM lc where lc.MacAddress = ? and lc.SSid = ? and lc.APSSID = ?",
                        soundCapability.MacAddress, soundCapability.SSid, soundCapability.APSSID).FirstOrDefault();

                        connection.Execute("insert into SoundCapabilityM(CapabilityId, ControllerId, ControllerChannel, CapabilityName) values (?, ?, ?, ?)",
                            soundCapability.CapabilityId, localController.ControllerId, soundCapability.ControllerChannel, soundCapability.DisplayName + " Chan " + soundCapability.ControllerChannel);

                    }
                }
            }
        }

        /// <summary>
        /// ControllerChannel is aliased as Channel, and the type's DisplayName as TypeDisplayName
        /// so it doesn't clash with the controller's DisplayName from lc.*. Only capabilities whose
        /// controller and type rows exist, on the given network, are returned.
        /// </summary>
        public IEnumerable<LayoutCapabilityVM> GetLayoutCapabilities(string networkAPSSID)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var layoutCapabilityVMs = connection.Query<LayoutCapabilityVM>("Select lcb.*, lcb.ControllerChannel as Channel, lc.*, lct.CapabilityCategoryId, lct.Command, lct.SettingsCommand, lct.DisplayName as TypeDisplayName from LayoutCapabilityM lcb inner join LayoutControllerM lc on lc.ControllerId = lcb.ControllerId inner join LayoutCapabilityTypeM lct on lct.CapabilityTypeId = lcb.CapabilityTypeId where lc.APSSID = ?", networkAPSSID);
                return layoutCapabilityVMs;
            }
        }

        /// <summary>
        /// Attributes of one capability type; an empty list when the type has none.
        /// </summary>
        public IEnumerable<LayoutCapabilityTypeAttributeVM> GetLayoutCapabilityAttributes(int capabilityTypeId)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var layoutCapabilityAttributeVMs = connection.Query<LayoutCapabilityTypeAttributeVM>("Select lcta.* from LayoutCapabilityTypeAttributeM lcta where lcta.CapabilityTypeId = ?", capabilityTypeId);
                return layoutCapabilityAttributeVMs;
            }

        }
        /// <summary>
        /// States of one attribute, in no set order.
        /// </summary>
        public List<LayoutCapabilityTypeAttributeStateM> GetLayoutCapabilityAttributeStates(int capabilityTypeAttributeId)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var layoutCapabilityAttributeStateVMs = connection.Query<LayoutCapabilityTypeAttributeStateM>("Select lctas.* from LayoutCapabilityTypeAttributeStateM lctas where lctas.CapabilityTypeAttributeId = ?", capabilityTypeAttributeId);
                return layoutCapabilityAttributeStateVMs;
            }
        }
        /// <summary>
        /// Saves only the name and DCC address; controller and channel stay as stored.
        /// </summary>
        public void SaveLayoutCapability(ControllableLayoutCapabilityVM editCapability)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                connection.Execute("Update LayoutCapabilityM set CapabilityName = ?, DccAddr = ? where CapabilityId = ?",
                    editCapability.CapabilityName, editCapability.DccAddr, editCapability.CapabilityId);
            }
        }
        /// <summary>
        /// Sound controllers and their capabilities are left untouched.
        /// </summary>
        public void ClearLayoutControllers()
        {
            using (SQLiteConnection connection = GetConnection())
            {
                // We must remove lingering capabilities...
                connection.Execute("Delete from " + nameof(LayoutCapabilityM));
                connection.Execute("Delete from " + nameof(LayoutControllerM));
            }
        }
        public List<LayoutCapabilityCategoryM> GetCapabilityCategories()
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var query = connection.Query<LayoutCapabilityCategoryM>("select * from LayoutCapabilityCategoryM");
                return query.ToList();
            }

        }

        /// <summary>
        /// Sound capabilities on one network, with ControllerChannel aliased as Channel.
        /// </summary>
        public IEnumerable<SoundCapabilityVM> GetSoundCapabilities(string networkAPSSID)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var soundCapabilityVMs = connection.Query<SoundCapabilityVM>("Select lcb.*, lcb.ControllerChannel as Channel, lc.* from SoundCapabilityM lcb inner join SoundControllerM lc on lc.ControllerId = lcb.ControllerId where lc.APSSID = ?", networkAPSSID);
                return soundCapabilityVMs;
            }
        }
        /// <summary>
        /// Null when no capability has that id or its controller row is gone.
        /// </summary>
        public SoundCapabilityVM GetSoundCapability(int soundCapabilityId)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                var query = connection.Query<SoundCapabilityVM>("Select lcb.*, lcb.ControllerChannel as Channel, lc.* from SoundCapabilityM lcb inner join SoundControllerM lc on lc.ControllerId = lcb.ControllerId where lcb.CapabilityId = ?", soundCapabilityId);
                return query.FirstOrDefault();
            }

        }

        /// <summary>
        /// Matches each sound on controller (MacAddress, SSid, APSSID), channel and SchSndUuid; a
        /// match only gets its SignalGuid set from RefVariableGuid0, otherwise a row is inserted
        /// with the next id and the ControllerId taken from the input. A row whose ControllerId has
        /// no SoundControllerM row isn't returned by GetManualScheduledSounds, which inner-joins on
        /// it.
        /// </summary>
        public void UpdateManualScheduledSounds(List<DeviceScheduledSoundVM> manualScheduledSounds)
        {

            using (SQLiteConnection connection = GetConnection())
            {
                int manualScheduledSoundId = 1;
                var existingManualScheduledSounds = connection.Query<ManualScheduledSoundM>("select mss.* from ManualScheduledSoundM mss");
                if (existingManualScheduledSounds.Any())
                {
                    manualScheduledSoundId = (existingManualScheduledSounds.Max(mss => mss.ManualScheduledSoundId)) + 1;
                }

                foreach (var manualScheduledSound in manualScheduledSounds)
                {
                    var existingManualScheduledSound = connection.Query<ManualScheduledSoundM>("select mss.ManualScheduledSoundId from ManualScheduledSoundM mss inner join SoundControllerM sc on sc.ControllerId = mss.ControllerId and sc.MacAddress = ? and sc.SSid = ? and mss.ControllerChannel = ? and sc.APSSID = ? and mss.SchSndUuid = ?",
                        manualScheduledSound.MacAddress, manualScheduledSound.SSid, manualScheduledSound.ControllerChannel, manualScheduledSound.APSSID, manualScheduledSound.SchSndUuid).FirstOrDefault();

                    if (existingManualScheduledSound != null)
                    {
                        connection.Execute("update ManualScheduledSoundM set SignalGuid = ? where ManualScheduledSoundId = ?",
                            manualScheduledSound.RefVariableGuid0, existingManualScheduledSound.ManualScheduledSoundId);
                    }
                    else
                    {
                        // Takes the current id and advances the counter, so several new sounds in
                        // one call get consecutive ids.
                        int newManualScheduledSoundId = manualScheduledSoundId++;

                        var localController = connection.Query<SoundCapabilityM>("select scb.*, sc.* from SoundCapabilityM scb inner join SoundControllerM sc on sc.ControllerId = scb.ControllerId where sc.MacAddress = ? and sc.SSid = ? and sc.APSSID = ? and scb.CapabilityId = ?",
                        manualScheduledSound.MacAddress, manualScheduledSound.SSid, manualScheduledSound.APSSID, manualScheduledSound.CapabilityId).FirstOrDefault();

                        connection.Execute("insert into ManualScheduledSoundM(ManualScheduledSoundId, CapabilityId, ControllerId, ControllerChannel, SchSndUuid, ManualSoundName, SignalGuid, ItrFlags) values (?, ?, ?, ?, ?, ?, ?, ?)",
                            newManualScheduledSoundId, manualScheduledSound.CapabilityId, manualScheduledSound.ControllerId, manualScheduledSound.ControllerChannel, manualScheduledSound.SchSndUuid, manualScheduledSound.ManualSoundName, manualScheduledSound.RefVariableGuid0, manualScheduledSound.ItrFlags);

                    }
                }

            }
        }

        /// <summary>
        /// Scheduled sounds whose sound controller sits on the given network.
        /// </summary>
        public IEnumerable<ManualScheduledSoundVM> GetManualScheduledSounds(string networkAPSSID)
        {
            using (SQLiteConnection connection = GetConnection())
            {
                return connection.Query<ManualScheduledSoundVM>("Select msb.*, sc.* from ManualScheduledSoundM msb inner join SoundControllerM sc on sc.ControllerId = msb.ControllerId where sc.APSSID = ?", networkAPSSID);
            }
        }
    }
}
