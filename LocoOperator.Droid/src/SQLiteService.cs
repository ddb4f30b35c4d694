/*
 * Stores the app's loco controllers, consists, controller networks, settings and layout data in
 * one local SQLite file. Each public method opens its own connection through GetConnection, does
 * its work and disposes the connection when it returns, so no state is kept between calls.
 * Controllers and consists share one key space: a DrivableVM row carries the common fields, and a
 * CapabilityVM or ConsistVM row with the same DrivableId adds the specific ones. ConsistMemberVM
 * links a consist's DrivableId, stored as ConsistId, to a member controller's DrivableId.
 */
using Contract;
using Contract.Model;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LocoOperator.Droid
{
    /// <summary>
    /// Reads use joins on DrivableId and map the columns by name onto the view models. Writes use
    /// raw SQL with positional parameters, and most multi-statement methods run each statement on
    /// its own, without an enclosing transaction.
    /// </summary>
    public class SQLiteService : IRepository
    {
        /// <summary>
        /// Opens the database file and makes sure every table exists before returning the
        /// connection, so any method can run on a fresh install. This runs on every call, so each
        /// repository operation pays for the schema checks.
        /// </summary>
        public SQLiteConnection GetConnection()
        {
            const string sqliteFilename = "LocoOperator.db";
            var libraryPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var path = Path.Combine(libraryPath, sqliteFilename);
            // Create makes the file on first use, and NoMutex turns off SQLite's own connection
            // locking, which works here because each connection is used only inside the one method
            // that opened it.
            var conn = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.NoMutex);
            conn.CreateTable<DrivableVM>();
            // CapabilityVM and ConsistVM are created with explicit SQL, and only when
            // sqlite_master has no table of that name, so an existing table is left exactly as it
            // is.
            var sql = @"SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'CapabilityVM'";
            var count = conn.ExecuteScalar<Int32>(sql);
            if (count == 0)
            {
                sql = @"CREATE TABLE ""CapabilityVM"""
                    + @"( ""Capability"" integer,"
                    + @" ""IPAddress"" varchar,"
                    + @" ""Product"" varchar "
                    + @", ""MacAddress"" varchar"
                    + @", ""DrivableId"" integer"
                    + @", ""SSid"" varchar, ""APSSID"" varchar"
                    + @", ""Channel"" integer )";
                conn.Execute(sql);
            }
            sql = @"SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'ConsistVM'";
            count = conn.ExecuteScalar<Int32>(sql);
            if (count == 0)
            {
                sql = @"CREATE TABLE ""ConsistVM"""
                    + @"( ""DrivableId"" integer )";
                conn.Execute(sql);
            }
            // The remaining tables are created from their model classes; CreateTable leaves a
            // table that already exists in place.
            conn.CreateTable<SettingVM>();
            conn.CreateTable<ControllerNetVM>();
            conn.CreateTable<ConsistMemberVM>();
            conn.CreateTable<LayoutCapabilityCategoryM>();
            conn.CreateTable<LayoutCapabilityTypeM>();
            conn.CreateTable<LayoutCapabilityTypeAttributeM>();
            conn.CreateTable<LayoutCapabilityTypeAttributeStateM>();
            conn.CreateTable<LayoutControllerM>();
            conn.CreateTable<LayoutCapabilityM>();
            conn.CreateTable<InstallVersionM>();
            return conn;
        }

        /// <summary>
        /// Finds the controller whose drivable has this display name by joining the capability row
        /// to its drivable row, and returns the first match or null.
        /// </summary>
        public CapabilityVM GetControllerByDisplayName(string displayName)
            {
                using var conn = GetConnection();

                return conn.Query<CapabilityVM>
                    ("select dr.*, ca.* "
                    + "from CapabilityVM ca inner join DrivableVM dr on dr.DrivableId = ca.DrivableId "
                    + "where dr.DisplayName == ?", displayName)
                    .FirstOrDefault();
            }

            /// <summary>
            /// Looks up a single setting by display name and returns null when none matches.
            /// </summary>
            public SettingVM GetSettingByDisplayName(string displayName)
            {
                using var conn = GetConnection();

                return conn.Find<SettingVM>(o => o.DisplayName == displayName);
            }

            /// <summary>
            /// Same join as the display-name lookup, but keyed on the controller's IP address.
            /// </summary>
            public CapabilityVM GetControllerByIPAddress(string ipAddress)
            {
                using var conn = GetConnection();

                return conn.Query<CapabilityVM>("select dr.*, ca.* "
                      + "from CapabilityVM ca inner join DrivableVM dr on dr.DrivableId = ca.DrivableId "
                      + "where ca.IPAddress == ?", ipAddress)
                     .FirstOrDefault();
            }

            /// <summary>
            /// Only IPAddress, MacAddress, Channel and Product come from the capability row, so
            /// Capability, SSid and APSSID on the result are not filled from the database.
            /// </summary>
            public CapabilityVM GetControllerById(int id)
            {
                using var conn = GetConnection();
                {
                    return conn.Query<CapabilityVM>("select dr.*, ca.IPAddress, ca.MacAddress, ca.Channel, ca.Product "
                        + "from CapabilityVM ca inner join DrivableVM dr on dr.DrivableId = ca.DrivableId "
                        + "where ca.DrivableId == ?", id)
                       .FirstOrDefault();
                }
            }

            /// <summary>
            /// Returns every controller, with its drivable fields, seen on the given access point
            /// SSID.
            /// </summary>
            public IEnumerable<CapabilityVM> GetLocoControllers(string networkAPSSID)
            {
                using var conn = GetConnection();

                return conn.Query<CapabilityVM>
                    ("select cp.*, dr.* "
                    + "from CapabilityVM cp inner join DrivableVM dr on dr.DrivableId = cp.DrivableId "
                    + "where APSSID = ?", networkAPSSID);
            }

            /// <summary>
            /// The consist id is placed in the left join condition, so cm.ConsistId is null exactly
            /// for controllers that are not yet members of this consist; the where clause keeps
            /// only those on the given SSID. The arguments follow the order of the placeholders:
            /// consist id first, then SSID.
            /// </summary>
            public IEnumerable<CapabilityVM> GetConsistAvailableLocoControllers(string operatingNetworkSSID, int consistId)
            {
                using var conn = GetConnection();

                return conn.Query<CapabilityVM>
                    ("select cp.*, dr.DisplayName "
                    + "from CapabilityVM cp inner join DrivableVM dr on dr.DrivableId = cp.DrivableId "
                    + "left join ConsistMemberVM cm on cm.DrivableId = dr.DrivableId and cm.ConsistId = ? "
                    + "where cm.ConsistId is null and cp.APSSID = ?", consistId, operatingNetworkSSID);
            }

            /// <summary>
            /// Materialises the rows before the connection is disposed, so callers can enumerate
            /// the result afterwards.
            /// </summary>
            public IEnumerable<ControllerNetVM> GetLocoControllerNets()
            {
                using var conn = GetConnection();

                return conn.Table<ControllerNetVM>().ToArray();
            }

            public IEnumerable<SettingVM> GetSettings()
            {
                using var conn = GetConnection();

                return conn.Table<SettingVM>().ToArray();
            }

            /// <summary>
            /// Merges a scan of controllers into the database, matching on MacAddress, APSSID and
            /// Channel. Unknown controllers get new DrivableIds and rows in both CapabilityVM and
            /// DrivableVM, and known ones have their fields overwritten.
            /// </summary>
            public void UpdateLocoControllers(IEnumerable<CapabilityVM> locoControllers)
            {
                using var conn = GetConnection();
                var drivables = conn.Query<DrivableVM>("select dr.* "
                   + "from DrivableVM dr");
                // The next id is one past the highest DrivableId over all drivables, consists
                // included, or 1 when the table is empty; with ids 1, 2 and 5 the first new
                // controller gets 6.
                var drivableCount = 1;
                if (drivables.Any())
                {
                    drivableCount = drivables.Max(ec => ec.DrivableId) + 1;
                }
                // This snapshot is taken before any insert, and both Where filters below compare
                // against it, so controllers inserted in this call are not counted as existing and
                // are not updated again.
                var existingControllers = conn.Query<CapabilityVM>("select cp.*, dr.DisplayName "
                   + "from CapabilityVM cp inner join DrivableVM dr on dr.DrivableId = cp.DrivableId");
                // Two incoming controllers with the same key that is absent from the snapshot both
                // pass this filter and are inserted under different DrivableIds.
                var newLocoControllers = locoControllers.Where
                    (c => !(existingControllers.Where(ec => ec.MacAddress == c.MacAddress
                                               && ec.APSSID == c.APSSID
                                               && c.Channel == ec.Channel).Any()));

                foreach (var newLocoController in newLocoControllers)
                {
                    // The new id is written back onto the caller's object as well as into both
                    // tables.
                    newLocoController.DrivableId = drivableCount++;

                    conn.Execute("insert into CapabilityVM (DrivableId, Capability, Product, IPAddress, MacAddress, SSid, APSSID, Channel) "
                        + "values ( ?, ?, ?, ?, ?, ?, ?, ? )",
                        newLocoController.DrivableId, newLocoController.Capability, newLocoController.Product,
                        newLocoController.IPAddress, newLocoController.MacAddress, newLocoController.SSid, newLocoController.APSSID, newLocoController.Channel);

                    conn.Execute("insert into DrivableVM (DrivableId, DisplayName, Forward, FLights, RLights, DrivingMode) "
                        + "values ( ?, ?, ?, ?, ?, ?)",
                        newLocoController.DrivableId, newLocoController.DisplayName, newLocoController.Forward,
                        newLocoController.FLights, newLocoController.RLights, newLocoController.DrivingMode);
                }

                // The controllers whose key was already stored before this call, which are updated
                // in place below.
                var existingLocoControllers = locoControllers.Where
                    (c => existingControllers.Where(ec => ec.MacAddress == c.MacAddress
                                               && ec.APSSID == c.APSSID
                                               && c.Channel == ec.Channel).Any());

                foreach (var existingLocoController in existingLocoControllers)
                {
                    // Reads the stored row again by the matching key to get its DrivableId, which
                    // the view model passed in may not carry.
                    var existingLocoControllerDB = conn.Query<CapabilityVM>("select cp.* "
                                          + "from CapabilityVM cp where cp.MacAddress = ? and cp.APSSID = ? and cp.Channel = ?", existingLocoController.MacAddress, existingLocoController.APSSID, existingLocoController.Channel)
                                          .FirstOrDefault();

                    if(existingLocoControllerDB != null)
                    {
                        // MacAddress is not changed because it is part of the match key, and
                        // Channel is rewritten with the stored value, which equals the incoming
                        // one because it matched.
                        conn.Execute("update CapabilityVM set Capability = ?, Product = ?, IPAddress = ?, SSid = ?, APSSID = ?, Channel = ? "
                            + "where DrivableId = ?",
                            existingLocoController.Capability, existingLocoController.Product, existingLocoController.IPAddress,
                            existingLocoController.SSid, existingLocoController.APSSID, existingLocoControllerDB.Channel, existingLocoControllerDB.DrivableId);

                        conn.Execute("update DrivableVM set DisplayName = ?, Forward = ?, FLights = ?, RLights = ?, DrivingMode = ? "
                            + "where DrivableId = ?",
                            existingLocoController.DisplayName, existingLocoController.Forward, existingLocoController.FLights,
                            existingLocoController.RLights, existingLocoController.DrivingMode, existingLocoControllerDB.DrivableId);
                    }

                }
            }

            /// <summary>
            /// Writes the drivable's state and display name; if no row has this DrivableId, nothing
            /// changes.
            /// </summary>
            public void UpdateDrivable(DrivableVM drivable)
            {
                using var conn = GetConnection();

                conn.Execute("update DrivableVM set DisplayName = ?, Forward = ?, FLights = ?, RLights = ?, DrivingMode = ? "
                  + "where DrivableId = ?",
                  drivable.DisplayName, drivable.Forward, drivable.FLights, drivable.RLights, drivable.DrivingMode, drivable.DrivableId);
            }

            /// <summary>
            /// Removes the controller's consist memberships first, so no consist is left listing
            /// it, then its capability row and finally the shared drivable row.
            /// </summary>
            public void DeleteLocoControllerById(int drivableId)
            {
                using var conn = GetConnection();

                conn.Execute("Delete from ConsistMemberVM "
                    + " where DrivableId = ?", drivableId);

                conn.Execute("Delete from CapabilityVM "
                    + " where DrivableId = ?", drivableId);

                conn.Execute("Delete from DrivableVM "
                    + " where DrivableId = ?", drivableId);
            }

            /// <summary>
            /// Adds only networks whose SSID is not stored yet and leaves existing rows untouched;
            /// InsertAll with true runs the inserts in one transaction.
            /// </summary>
            public void InsertNewLocoControllerNets(IEnumerable<ControllerNetVM> locoControllerNets)
            {
                using var conn = GetConnection();
                var existingControllerNets = conn.Table<ControllerNetVM>().ToArray();
                var newLocoControllerNets = locoControllerNets.Where
                    (cn => !(existingControllerNets
                                               .Where(ecn => ecn.SSID == cn.SSID).Any()));

                conn.InsertAll(newLocoControllerNets, true);
            }

            /// <summary>
            /// Makes the stored networks follow the given list: rows whose SSID is absent from the
            /// list are deleted and the rest are overwritten by SSID.
            /// </summary>
            public void UpdateLocoControllerNets(IEnumerable<ControllerNetVM> locoControllerNets)
            {
                using var conn = GetConnection();

                var allexistingNets = conn.Table<ControllerNetVM>().ToArray();
                // The SSID list is rebuilt for every stored network, so the work grows with stored
                // count times list size.
                var toDelete = allexistingNets.Where(ecn => !locoControllerNets.Select(lcn => lcn.SSID).Contains(ecn.SSID));
                foreach (var lcn in toDelete)
                {
                    conn.Execute("delete from ControllerNetVM"
                        + " where SSID = ?", lcn.SSID);
                }

                // An update matches on SSID only, so a network in the list with no stored row is
                // not added here; InsertNewLocoControllerNets must run first for new networks.
                foreach (var lcn in locoControllerNets)
                {
                    conn.Execute("update ControllerNetVM set StartIP = ?, EndIP = ?, Subnet1 = ?, Subnet2 = ?, Subnet3 = ?, Password = ?, NetType = ? "
                          + " where SSID = ?",
                          lcn.StartIP, lcn.EndIP, lcn.Subnet1, lcn.Subnet2, lcn.Subnet3, lcn.Password, lcn.NetType, lcn.SSID);
                }
            }

            /// <summary>
            /// Replaces all settings. The delete runs before, and outside, the insert transaction,
            /// so an empty list leaves the table empty.
            /// </summary>
            public void UpdateSettings(IEnumerable<SettingVM> settings)
            {
                using var conn = GetConnection();

                conn.DeleteAll<SettingVM>();
                conn.InsertAll(settings, true);
            }

            /// <summary>
            /// Joins each consist to its drivable row so the display name and drive state come back
            /// with it.
            /// </summary>
            public IEnumerable<ConsistVM> GetConsists()
            {
                using var conn = GetConnection();
                return conn.Query<ConsistVM>("select * from ConsistVM co inner join DrivableVM dr on dr.DrivableId = co.DrivableId").ToList();
            }

            /// <summary>
            /// Allocates the consist's id from the same DrivableVM sequence as controllers: with a
            /// highest id of 7 the consist gets 8, and with no drivables it gets 1. The id is
            /// written back onto the argument.
            /// </summary>
            public void CreateConsist(ConsistVM consistVM)
            {
                using var conn = GetConnection();
                int drivableId = 0;
                if (conn.Table<DrivableVM>().Count() > 0)
                    drivableId = conn.Table<DrivableVM>().Max(c => c.DrivableId);
                consistVM.DrivableId = drivableId + 1;
                conn.Execute("insert into ConsistVM (DrivableId) "
                    + "values ( ? )",
                    consistVM.DrivableId);

                conn.Execute("insert into DrivableVM (DrivableId, DisplayName, Forward, FLights, RLights, DrivingMode) "
                        + "values ( ?, ?, ?, ?, ?, ?)",
                        consistVM.DrivableId, consistVM.DisplayName, consistVM.Forward, consistVM.FLights,
                        consistVM.RLights, consistVM.DrivingMode);
            }

            /// <summary>
            /// Returns the consist with this DrivableId together with its drivable fields, or null
            /// when none exists.
            /// </summary>
            public ConsistVM GetConsistById(int id)
            {
                using var conn = GetConnection();
                var consist = conn.Query<ConsistVM>("select dr.*, cs.* from ConsistVM cs inner join DrivableVM dr on dr.DrivableId = cs.DrivableId "
                     + "where cs.DrivableId = ?", id)
                     .FirstOrDefault();

                return consist;
            }

            /// <summary>
            /// Builds each member from its capability row, its drivable's DisplayName and the
            /// membership fields, ordered by SequenceNumber. Forward is taken from the membership
            /// row, not from the drivable. The inner joins drop any membership whose controller
            /// rows are gone.
            /// </summary>
            public IEnumerable<ConsistMemberLocoVM> GetConsistMembersByConsistId(int consistId)
            {
                using var connection = GetConnection();

                var result = connection.Query<ConsistMemberLocoVM>
                    ("Select cb.*, dr.DisplayName, cm.ConsistId, cm.SequenceNumber, cm.Coupled, cm.Forward, cm.Range1DeltaSpeed, cm.Range2DeltaSpeed, cm.Range3DeltaSpeed, cm.Range4DeltaSpeed, cm.Range5DeltaSpeed "
                     + "from ConsistMemberVM cm inner join CapabilityVM cb on cb.DrivableId = cm.DrivableId "
                     + "inner join DrivableVM dr on dr.DrivableId = cb.DrivableId where cm.ConsistId = ? order by cm.SequenceNumber", consistId)
                    .ToArray();

                return result;
            }

            /// <summary>
            /// Same projection as the member list, narrowed to one sequence position; returns null
            /// if that position is empty.
            /// </summary>
            public ConsistMemberLocoVM GetConsistMemberBySequence(int consistId, int sequenceNumber)
            {
                using var connection = GetConnection();

                var result = connection.Query<ConsistMemberLocoVM>
                    ("Select cb.*, dr.DisplayName, cm.ConsistId, cm.SequenceNumber, cm.Coupled, cm.Forward, cm.Range1DeltaSpeed, cm.Range2DeltaSpeed, cm.Range3DeltaSpeed, cm.Range4DeltaSpeed, cm.Range5DeltaSpeed "
                     + "from ConsistMemberVM cm inner join CapabilityVM cb on cb.DrivableId = cm.DrivableId "
                     + "inner join DrivableVM dr on dr.DrivableId = cb.DrivableId where cm.ConsistId = ? and cm.SequenceNumber = ?", consistId, sequenceNumber)
                    .FirstOrDefault();

                return result;
            }

            /// <summary>
            /// Inserts the membership row through the model's table mapping.
            /// </summary>
            public void AddConsistMember(ConsistMemberVM consistMember)
            {
                using var connection = GetConnection();

                connection.Insert(consistMember);
            }

            /// <summary>
            /// Membership rows are keyed by the consist's DrivableId in ConsistId, and they are
            /// deleted before the consist and drivable rows. The member controllers themselves are
            /// kept.
            /// </summary>
            public void DeleteConsist(ConsistVM selectedConsist)
            {
                using var connection = GetConnection();

                connection.Execute("Delete from ConsistMemberVM where ConsistId = ?", selectedConsist.DrivableId);
                connection.Execute("Delete from ConsistVM where DrivableId = ?", selectedConsist.DrivableId);
                connection.Execute("Delete from DrivableVM where DrivableId = ?", selectedConsist.DrivableId);
            }

            /// <summary>
            /// Removes one controller from one consist, matched on the pair of consist id and
            /// controller DrivableId.
            /// </summary>
            public void DeleteConsistMember(ConsistMemberVM consistMemberVM)
            {
                using var connection = GetConnection();

                connection.Execute("Delete from ConsistMemberVM where ConsistId = ? and DrivableId = ?", consistMemberVM.ConsistId, consistMemberVM.DrivableId);
            }

            /// <summary>
            /// Same delete as the overload above, taking the member as returned by the member
            /// queries.
            /// </summary>
            public void DeleteConsistMember(ConsistMemberLocoVM consistMemberLocoVM)
            {
                using var connection = GetConnection();

                connection.Execute("Delete from ConsistMemberVM where ConsistId = ? and DrivableId = ?", consistMemberLocoVM.ConsistId, consistMemberLocoVM.DrivableId);
            }

            /// <summary>
            /// Only the consist's display name is written; its drive state is left as stored.
            /// </summary>
            public void UpdateConsist(ConsistVM selectedConsist)
            {
                using var connection = GetConnection();

                connection.Execute("Update DrivableVM set displayname = ? where DrivableId = ?", selectedConsist.DisplayName, selectedConsist.DrivableId);
            }

            /// <summary>
            /// The row is found by DrivableId and ConsistId, so SequenceNumber can be changed here
            /// to reorder members.
            /// </summary>
            public void UpdateConsistMember(ConsistMemberLocoVM consistMemberLocoVM)
            {
                using var connection = GetConnection();

                connection.Execute("Update ConsistMemberVM set SequenceNumber = ?, Coupled = ?, Forward = ?, " +
                    "Range1DeltaSpeed = ?, Range2DeltaSpeed = ?, Range3DeltaSpeed = ?, Range4DeltaSpeed = ?, Range5DeltaSpeed = ? where " +
                    "DrivableId = ? and ConsistId = ?",
                    consistMemberLocoVM.SequenceNumber, consistMemberLocoVM.Coupled, consistMemberLocoVM.Forward,
                    consistMemberLocoVM.Range1DeltaSpeed, consistMemberLocoVM.Range2DeltaSpeed, consistMemberLocoVM.Range3DeltaSpeed,
                    consistMemberLocoVM.Range4DeltaSpeed, consistMemberLocoVM.Range5DeltaSpeed, consistMemberLocoVM.DrivableId, consistMemberLocoVM.ConsistId);
            }

            /// <summary>
            /// Replaces the category reference data: every row is deleted, then each given category
            /// is inserted with its own id. Each insert is a separate statement.
            /// </summary>
            public void CreateCapabilityCategories(IEnumerable<LayoutCapabilityCategoryM> capabilityCategories)
            {
                using var conn = GetConnection();

                conn.Execute("delete from LayoutCapabilityCategoryM");
                foreach (var cc in capabilityCategories)
                {
                    conn.Execute("insert into LayoutCapabilityCategoryM (CapabilityCategoryId, CapabilityCategoryName) values (?,?)", cc.CapabilityCategoryId, cc.CapabilityCategoryName);
                }
            }

            /// <summary>
            /// Replaces all capability types the same way, keeping the ids given in the input.
            /// </summary>
            public void CreateCapabilityTypes(IEnumerable<LayoutCapabilityTypeM> capabilitiesTypes)
            {
                using var conn = GetConnection();

                conn.Execute("delete from LayoutCapabilityTypeM");
                foreach (var ct in capabilitiesTypes)
                {
                    conn.Execute("insert into LayoutCapabilityTypeM (CapabilityTypeId, CapabilityCategoryId, DisplayName, Command, SettingsCommand) values (?,?,?,?,?)", ct.CapabilityTypeId, ct.CapabilityCategoryId, ct.DisplayName, ct.Command, ct.SettingsCommand);
                }
            }

            /// <summary>
            /// Replaces all capability type attributes the same way, keeping the given ids.
            /// </summary>
            public void CreateCapabilityTypeAttributes(IEnumerable<LayoutCapabilityTypeAttributeM> capabilityTypeAttributes)
            {
                using var conn = GetConnection();

                conn.Execute("delete from LayoutCapabilityTypeAttributeM");
                foreach (var cta in capabilityTypeAttributes)
                {
                    conn.Execute("insert into LayoutCapabilityTypeAttributeM (CapabilityTypeAttributeId, CapabilityTypeId, AttributeName, AttributeType, Command) values (?,?,?,?,?)", cta.CapabilityTypeAttributeId, cta.CapabilityTypeId, cta.AttributeName, cta.AttributeType, cta.Command);
                }
            }

            /// <summary>
            /// Replaces all attribute states; each state keeps its given id and the id of the state
            /// that follows it.
            /// </summary>
            public void CreateCapabilityTypeAttributeStates(LayoutCapabilityTypeAttributeStateM[] standardCapabilityTypeAttributeStates)
            {
                using var conn = GetConnection();

                conn.Execute("delete from LayoutCapabilityTypeAttributeStateM");
                foreach (var ctas in standardCapabilityTypeAttributeStates)
                {
                    conn.Execute("insert into LayoutCapabilityTypeAttributeStateM (CapabilityTypeAttributeStateId, CapabilityTypeAttributeNextStateId, CapabilityTypeAttributeId, CapabilityTypeId, StateDisplayName, AttributeRawValue, StateReversedDisplayName) values (?,?,?,?,?,?,?)", ctas.CapabilityTypeAttributeStateId, ctas.CapabilityTypeAttributeNextStateId, ctas.CapabilityTypeAttributeId, ctas.CapabilityTypeId, ctas.StateDisplayName, ctas.AttributeRawValue, ctas.StateReversedDisplayName);
                }
            }

            /// <summary>
            /// Returns the highest stored version number, or 0 when the table has no rows.
            /// </summary>
            public int? GetInstallationVersion()
            {
                using var conn = GetConnection();
                var ivs = conn.Query<InstallVersionM>("Select iv.VersionNumber from InstallVersionM iv");
                return ivs.Any() ? ivs?.Max(iv => iv.VersionNumber) : 0;
            }

            /// <summary>
            /// Deletes every row and inserts one, so the table always holds a single version
            /// afterwards.
            /// </summary>
            public void UpdateInstallationVersion(int currentDBVersion)
            {
                using var conn = GetConnection();

                conn.Execute("Delete from InstallVersionM");
                conn.Execute("Insert into InstallVersionM (VersionNumber) values (?)", currentDBVersion);
            }

            /// <summary>
            /// Merges scanned layout controllers like UpdateLocoControllers, but with MacAddress
            /// and APSSID as the key and ids from LayoutControllerM's own ControllerId sequence,
            /// starting at 1.
            /// </summary>
            public void UpdateLayoutControllers(IEnumerable<LayoutControllerM> layoutControllers)
            {
                using var conn = GetConnection();

                var controllerId = 1;
                var controllers = conn.Query<LayoutControllerM>("select lc.* "
                   + "from LayoutControllerM lc");
                if (controllers.Any())
                {
                    controllerId = controllers.Max(ec => ec.ControllerId) + 1;
                }
                // The same rows as the query above; this is the snapshot that both filters compare
                // against, so controllers inserted in this call are not updated again.
                var existingControllers = conn.Query<LayoutControllerM>("select cp.* "
                   + "from LayoutControllerM cp");
                var newLayoutControllers = layoutControllers.Where
                    (c => !(existingControllers.Where(ec => ec.MacAddress == c.MacAddress
                                               && ec.APSSID == c.APSSID).Any()));

                foreach (var newController in newLayoutControllers)
                {
                    // The new ControllerId is written back onto the caller's object.
                    newController.ControllerId = controllerId++;

                    conn.Execute("insert into LayoutControllerM (ControllerId, DisplayName, Product, IPAddress, MacAddress, SSid, APSSID) "
                        + "values ( ?, ?, ?, ?, ?, ?, ?)",
                        newController.ControllerId, newController.DisplayName, newController.Product,
                        newController.IPAddress, newController.MacAddress, newController.SSid, newController.APSSID);
                }

                var existingLayoutControllers = layoutControllers.Where
                    (c => existingControllers.Where(ec => ec.MacAddress == c.MacAddress
                                               && ec.APSSID == c.APSSID).Any());

                foreach (var existingController in existingLayoutControllers)
                {
                    // Reads the stored row again to get its ControllerId for the update.
                    var existingControllerDB = conn.Query<LayoutControllerM>("select ct.* "
                                          + "from LayoutControllerM ct where ct.MacAddress = ? and ct.APSSID = ?", existingController.MacAddress, existingController.APSSID)
                                          .FirstOrDefault();

                    if (existingControllerDB != null)
                    {
                        conn.Execute("update LayoutControllerM set DisplayName = ?, Product = ?, IPAddress = ?, SSid = ?, APSSID = ? "
                            + "where ControllerId = ?",
                            existingController.DisplayName, existingController.Product, existingController.IPAddress,
                            existingController.SSid, existingController.APSSID, existingControllerDB.ControllerId);
                    }

                }
            }

            /// <summary>
            /// Matches each capability on its controller's MacAddress, SSid and APSSID plus channel
            /// and capability type. A match has only ControllerChannel written. Otherwise the
            /// capability gets the next CapabilityId, which is one past the stored maximum or 1.
            /// </summary>
            public void UpdateLayoutCapabilities(OnlineLayoutCapabilityVM[] layoutCapabilities)
            {
                using var conn = GetConnection();
                var capabilityId = 1;
                var existingCapabilities = conn.Query<LayoutCapabilityM>("select lcb.* "
                   + "from LayoutCapabilityM lcb");
                if (existingCapabilities.Any())
                {
                    capabilityId = existingCapabilities.Max(ec => ec.CapabilityId) + 1;
                }

                foreach (var newLayoutCapability in layoutCapabilities)
                {
                    // Only CapabilityId is selected, because it is the only value used from the
                    // match.
                    var matchingCapability = conn.Query<LayoutCapabilityM>("select lcb.CapabilityId " +
                        "from LayoutCapabilityM lcb inner join LayoutControllerM lc on lc.ControllerId = lcb.ControllerId " +
                        "and lc.MacAddress = ? and lc.SSid = ? and lc.APSSID = ? and lcb.ControllerChannel = ? where lcb.CapabilityTypeId = ?",
                        newLayoutCapability.MacAddress, newLayoutCapability.SSid, newLayoutCapability.APSSID, newLayoutCapability.ControllerChannel, newLayoutCapability.CapabilityTypeId)
                        .FirstOrDefault();
                    if (matchingCapability != null)
                    {
                        conn.Execute("update LayoutCapabilityM set ControllerChannel = ? where CapabilityId = ?", newLayoutCapability.ControllerChannel, matchingCapability.CapabilityId);
                    }
                    else
                    {
                        // The new id is written back onto the input element.
                        newLayoutCapability.CapabilityId = capabilityId++;
                        // The controller row is read into a LayoutCapabilityM and only its
                        // ControllerId is used. This expects the controller to be stored already,
                        // for example by UpdateLayoutControllers.
                        var matchingController = conn.Query<LayoutCapabilityM>("select lc.* from LayoutControllerM lc where lc.MacAddress = ? and lc.SSid = ? and lc.APSSID = ?",
                            newLayoutCapability.MacAddress, newLayoutCapability.SSid, newLayoutCapability.APSSID)
                            .FirstOrDefault();
                        // The stored name is the display name plus the channel, so "Yard" on
                        // channel 3 becomes "Yard Chan 3".
                        conn.Execute("insert into LayoutCapabilityM(CapabilityId, ControllerId, ControllerChannel, CapabilityTypeId, CapabilityName) values (?, ?, ?, ?, ?)",
                            newLayoutCapability.CapabilityId, matchingController.ControllerId, newLayoutCapability.ControllerChannel,
                            newLayoutCapability.CapabilityTypeId, newLayoutCapability.DisplayName + " Chan " + newLayoutCapability.ControllerChannel);
                    }

                }
            }

            /// <summary>
            /// Joins each capability to its controller and type. ControllerChannel is also returned
            /// as Channel, and the type's DisplayName as TypeDisplayName, so those columns map onto
            /// the view model's properties.
            /// </summary>
            public IEnumerable<LayoutCapabilityVM> GetLayoutCapabilities(string networkAPSSID)
            {
                using var conn = GetConnection();

                return conn.Query<LayoutCapabilityVM>
                    ("Select lcb.*, lcb.ControllerChannel as Channel, lc.*, " +
                    "lct.CapabilityCategoryId, lct.Command, lct.SettingsCommand, lct.DisplayName as TypeDisplayName " +
                    "from LayoutCapabilityM lcb " +
                    "inner join LayoutControllerM lc on lc.ControllerId = lcb.ControllerId " +
                    "inner join LayoutCapabilityTypeM lct on lct.CapabilityTypeId = lcb.CapabilityTypeId " +
                    "where lc.APSSID = ?", networkAPSSID);
            }

            /// <summary>
            /// Returns the attributes defined for one capability type.
            /// </summary>
            public IEnumerable<LayoutCapabilityTypeAttributeVM> GetLayoutCapabilityAttributes(int capabilityTypeId)
            {
                using var conn = GetConnection();

                return conn.Query<LayoutCapabilityTypeAttributeVM>
                    ("Select lcta.* " +
                    "from LayoutCapabilityTypeAttributeM lcta " +
                    "where lcta.CapabilityTypeId = ?", capabilityTypeId);
            }

            /// <summary>
            /// Returns the possible states of one attribute; the Query result list is returned
            /// directly.
            /// </summary>
            public List<LayoutCapabilityTypeAttributeStateM> GetLayoutCapabilityAttributeStates(int capabilityTypeAttributeId)
            {
                using var conn = GetConnection();

                return conn.Query<LayoutCapabilityTypeAttributeStateM>
                    ("Select lctas.* " +
                    "from LayoutCapabilityTypeAttributeStateM lctas " +
                    "where lctas.CapabilityTypeAttributeId = ?", capabilityTypeAttributeId);
            }

            /// <summary>
            /// Only the capability's name is saved.
            /// </summary>
            public void SaveLayoutCapability(ControllableLayoutCapabilityVM editCapability)
            {
                using var conn = GetConnection();

                conn.Execute("Update LayoutCapabilityM set CapabilityName = ? where CapabilityId = ?", editCapability.CapabilityName, editCapability.CapabilityId);
            }

            /// <summary>
            /// Capabilities are deleted before the controllers they reference, which leaves both
            /// tables empty.
            /// </summary>
            public void ClearLayoutControllers()
            {
                using var conn = GetConnection();

                conn.Execute("Delete from LayoutCapabilityM");
                conn.Execute("Delete from LayoutControllerM");
            }

            /// <summary>
            /// Returns all categories as stored.
            /// </summary>
            public List<LayoutCapabilityCategoryM> GetCapabilityCategories()
            {
                using var conn = GetConnection();

                return conn.Query<LayoutCapabilityCategoryM>("select * from LayoutCapabilityCategoryM").ToList();
            }
        }
    }
