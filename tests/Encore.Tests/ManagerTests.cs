/*
 * Runs the managers against a real SQLite file and checks the rows they leave. The constructor
 * points ENCORE_DB at a new temp file, so Db runs the schema again and every test starts with four
 * offices, three users, two patients and two sessions. Assertions compare Dump text, fields joined
 * by spaces and rows by bars, so an empty table dumps as an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Encore.BL.Wrappers;
using Encore.DAL;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.SqlServer.Contract;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using TimeZone = Encore.DataContainers.TimeZone;

namespace Encore.Tests
{
    public class ManagerTests
    {
        /// <summary>
        /// Only offices 1 and 2, the ones the office tests change.
        /// </summary>
        private const string Offices = "SELECT OfficeId, OfficeName, ExternalID, TimeZone FROM Offices WHERE OfficeId < 3";
        private const string Patient100 = "SELECT LastName, OfficeId, ClinicianId FROM Patients WHERE PatientId = 100";
        private const string Summaries = "SELECT TherapyDate, UsageMinutes FROM PatientSummarizedData";
        private const string Queue = "SELECT PatientId, RecalculationType, Completed FROM RecalculationQueue";
        private const string Audit = "SELECT UserAction, CompanyId, OfficeId, PatientId FROM Audit";
        /// <summary>
        /// Hours 0 to 23, so "25" fails.
        /// </summary>
        private static EntitySettingDefinition startOfDayHourDefinition = new EntitySettingDefinition { Key = "StartOfDayHour", MinValue = 0, MaxValue = 23 };
        private OfficeManager officeManager;
        private PatientManager patientManager;

        // Each test has a new database, holding the rows that other parts of the product would have made.
        public ManagerTests()
        {
            // Each test gets its own file and therefore its own first-open schema run.
            Environment.SetEnvironmentVariable("ENCORE_DB", "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
            Thread.CurrentPrincipal = new EncorePrincipal(new EncoreIdentity("tester", 1));
            // Columns: id, company, name, external id, type, zone, registered, logo. Office 2 is
            // unregistered, office 3 is a sleep lab and office 4 belongs to company 2.
            Insert("Offices",
                new object[] { 1, 1, "North", "N-1", OfficeTypes.DME, TimeZone.Eastern, true, null },
                new object[] { 2, 1, "South", "S-2", OfficeTypes.DME, TimeZone.Mountain, false, null },
                new object[] { 3, 1, "Lab", "L-3", OfficeTypes.SleepLab, TimeZone.Eastern, true, null },
                new object[] { 4, 2, "Far", "F-4", OfficeTypes.DME, TimeZone.Eastern, true, null });
            // Person id, office, status: office 1 has one active and one inactive user, office 2
            // one active.
            Insert("Users", new object[] { 10, 1, UserStatus.Active }, new object[] { 11, 1, UserStatus.Inactive }, new object[] { 12, 2, UserStatus.Active });
            // Both patients sit in office 1 with clinician 10 and sleep doctor and PCP 0.
            Insert("Patients", new object[] { 100, 1000, "Ann", "Lee", 1, 0, 0, 10 }, new object[] { 101, 1001, "Bo", "Kim", 1, 0, 0, 10 });
            Insert("PatientUsers", new object[] { 1000, 10 });
            // Offset -300 and hour 12 move each session back 17 hours: 03:30 lands on the day
            // before and 17:30 at 00:30 of its own day, so the usage is split over two days.
            Insert("TherapyData", new object[] { 100, "2026-03-02 03:30:00", 200, -300, 12 }, new object[] { 100, "2026-03-02 17:30:00", 300, -300, 12 });
            officeManager = new OfficeManager();
            patientManager = new PatientManager();
        }

        private static void Insert(string table, params object[][] rows)
        {
            foreach (object[] row in rows)
            {
                // Builds @p0, @p1 and so on for each value, passed to Dapper as a dictionary.
                Db.Execute("INSERT INTO " + table + " VALUES (" + string.Join(", ", row.Select((value, i) => "@p" + i)) + ")",
                    row.Select((value, i) => new KeyValuePair<string, object>("p" + i, value)).ToDictionary());
            }
        }

        private static string Dump(string sql, object param = null)
        {
            // Dapper's dynamic rows are dictionaries of column name to value, giving values in
            // column order.
            return string.Join("|", Db.Query<dynamic>(sql, param).Select(row => string.Join(" ", ((IDictionary<string, object>)row).Values)));
        }

        private static string Keys(ValidationResults results)
        {
            return string.Join(" ", results.Select(result => result.Key));
        }

        private static EntitySettings Settings(EntityHierarchyLevel level, int entityId, string value)
        {
            // IsNew makes the setting one that gets saved.
            return new EntitySettings { new EntitySetting { Level = level, EntityId = entityId, Definition = startOfDayHourDefinition, Value = value, IsNew = true } };
        }

        private static byte[] Png()
        {
            MemoryStream stream = new MemoryStream();
            new Image<Rgba32>(300, 200).SaveAsPng(stream);
            return stream.ToArray();
        }

        private static string Logo()
        {
            IImageFormat format;
            // The format is detected from the stored bytes.
            Image image = Image.Load(Db.Query<byte[]>("SELECT Logo FROM Offices WHERE OfficeId = 1", null).Single(), out format);
            return format.Name + " " + image.Width + " " + image.Height;
        }

        private string UpdateOffice(int officeId, string name, string externalID, TimeZone timeZone, string startOfDayHour, byte[] logo)
        {
            OfficeDetail officeDetail = new OfficeDetail { OfficeId = officeId, CompanyId = 1, OfficeName = name, ExternalID = externalID, TimeZone = timeZone };
            // A null hour sends no settings.
            return Keys(officeManager.UpdateDMEOffice(officeDetail, startOfDayHour == null ? new EntitySettings() : Settings(EntityHierarchyLevel.OFFICE, officeId, startOfDayHour), logo));
        }

        private static Patient Patient(int patientId, string lastName, int officeId, int clinicianId)
        {
            // Every patient built here uses person 1000, the person of patient 100.
            Patient patient = new Patient { PatientID = patientId, AssociatedPerson = new Person { Id = 1000 }, FirstName = "Ann", LastName = lastName, DmeOffice = new Office { Id = officeId } };
            patient.SleepDoc = patient.Pcp = new UserPersonProfile { AssociatedPerson = new Person() };
            patient.PrimaryClinician = new UserPersonProfile { AssociatedPerson = new Person { Id = clinicianId } };
            return patient;
        }

        [Fact]
        public void SaveEntitySettings_StoresNewAndModifiedSettings()
        {
            EntitySettings settings = Settings(EntityHierarchyLevel.OFFICE, 1, "6");
            settings.Add(new EntitySetting { Level = EntityHierarchyLevel.PATIENT, EntityId = 100, Definition = startOfDayHourDefinition, Value = "8", WasModified = true });
            Assert.True(new AppConfigManager().SaveEntitySettings(settings).IsValid);
            // The application row 0 0 12 comes with the new database; ordered by level, the office
            // and patient rows follow it.
            Assert.Equal("0 0 12|1 1 6|2 100 8", Dump("SELECT Level, EntityId, Value FROM EntitySettings ORDER BY Level"));
        }

        [Fact]
        public void SaveEntitySettings_RefusesDirtyApplicationSettingsAndOutOfRangeValues()
        {
            EntitySettings settings = Settings(EntityHierarchyLevel.OFFICE, 1, "6");
            settings.Add(new EntitySetting { Level = EntityHierarchyLevel.APPLICATION, Definition = startOfDayHourDefinition, Value = "5", WasModified = true });
            // A modified application setting makes the whole batch throw with the definition's
            // type name as ParamName, and the valid office setting in it is not kept either.
            ArgumentException refused = Assert.Throws<ArgumentException>(() => new AppConfigManager().SaveEntitySettings(settings));
            Assert.Equal(typeof(EntitySettingDefinition).FullName, refused.ParamName);
            Assert.Equal("errEntitySettingValueOutOfRange", Keys(new AppConfigManager().SaveEntitySettings(Settings(EntityHierarchyLevel.OFFICE, 1, "25"))));
            // Only the row that came with the database remains.
            Assert.Equal("0 12", Dump("SELECT Level, Value FROM EntitySettings"));
        }

        [Fact]
        public void UpdateDMEOffice_SavesOfficeSettingsAndLogoAndQueuesPatientsOnOffsetChange()
        {
            // Eastern to Central changes the office's offset.
            Assert.Equal("", UpdateOffice(1, "North Side", "N-9", TimeZone.Central, "6", Png()));
            Assert.Equal("1 North Side N-9 2|2 South S-2 3|0 12|1 6", Dump(Offices) + "|" + Dump("SELECT Level, Value FROM EntitySettings"));
            Assert.Equal("GIF 140 100", Logo());
            // Both office 1 patients are queued with type 1 and not completed; one UpdateOffice
            // audit row is written for company 1, office 1, patient 0.
            Assert.Equal("100 1 0|101 1 0|1 1 1 0", Dump(Queue) + "|" + Dump(Audit));
        }

        [Fact]
        public void UpdateDMEOffice_RefusesOrRollsBackBadChangesAndQueuesNothingForSameOffset()
        {
            Db.Execute("UPDATE Offices SET Logo = @logo", new { logo = new byte[] { 1 } });
            // Another office of the company already uses this name; office 1 keeping its own
            // ExternalID N-1 is not reported as taken.
            Assert.Equal("errOfficeNameExists", UpdateOffice(1, "South", "N-1", TimeZone.Central, null, Png()));
            Assert.Equal("errOfficeExternalIDExists", UpdateOffice(1, "North", "S-2", TimeZone.Central, null, Png()));
            Assert.Equal("errOfficeNameRequired", UpdateOffice(1, "", "N-1", TimeZone.Central, "6", Png()));
            Assert.Equal("errEntitySettingValueOutOfRange", UpdateOffice(1, "North Side", "N-1", TimeZone.Central, "25", Png()));
            // A null logo throws after validation passes.
            Assert.Throws<NullReferenceException>(() => UpdateOffice(1, "North", "N-1", TimeZone.Central, "6", null));
            // No office change, no saved setting beyond the first row and no queue row survive any
            // of these.
            Assert.Equal("1 North N-1 1|2 South S-2 3|1", Dump(Offices) + "|" + Dump("SELECT COUNT(*) FROM EntitySettings") + Dump(Queue));

            // Another zone of the same offset; an empty logo keeps the stored one.
            Assert.Equal("", UpdateOffice(2, "South", "S-2", TimeZone.Arizona, null, new byte[0]));
            // Both logos keep their single byte, and neither a queue row nor an audit row appears.
            Assert.Equal("1 North N-1 1|2 South S-2 4|01|01", Dump(Offices) + "|" + Dump("SELECT hex(Logo) FROM Offices WHERE OfficeId < 3") + Dump(Queue) + Dump(Audit));
        }

        [Fact]
        public void SetOfficeLogo_StoresGifThumbnail()
        {
            officeManager.SetOfficeLogo(1, Png());
            // The 300 by 200 PNG is stored as a 140 by 100 GIF.
            Assert.Equal("GIF 140 100", Logo());
        }

        [Fact]
        public void GetOfficeDetail_AddsRecalculationStatus()
        {
            PatientRecalculation.AddPatientsByOfficeToRecalculationQueue(1, RecalculationTypes.ResetTimeZoneOffsetForTherapyApplied);
            OfficeDetail detail = officeManager.GetOfficeDetail(1);
            // Both patients queued and none done gives True and 0.
            Assert.Equal("North N-1 Eastern True 0", string.Join(" ", detail.OfficeName, detail.ExternalID, detail.TimeZone, detail.InTherapyDataRecalculationQueue, detail.TherapyRecalculationPercentageCompleted));
        }

        [Fact]
        public void GetOfficeBriefs_ListsCompanyOfficesOfType()
        {
            // Office 3 is a sleep lab and office 4 another company; each listed office has one
            // active user.
            Assert.Equal("1 North 1|2 South 1", Briefs(officeManager.GetOfficeBriefs(1, OfficeTypes.DME, OfficeStateFilter.ALL)));
        }

        [Fact]
        public void GetOfficeBriefs_ListsAllOfficesByState()
        {
            // Office 2 is not registered; offices 3 and 4 have no users.
            Assert.Equal("1 North 1|3 Lab 0|4 Far 0", Briefs(officeManager.GetOfficeBriefs(OfficeStateFilter.REGISTERED)));
        }

        [Fact]
        public void GetOfficeTypeByID_ReturnsStoredType()
        {
            Assert.Equal(OfficeTypes.SleepLab, officeManager.GetOfficeTypeByID(3));
        }

        [Fact]
        public void UpdatePatient_MovedToOtherOffsetRecalculatesTherapyData()
        {
            // Patient 100 already waits in the queue for a zone offset recalculation.
            Insert("RecalculationQueue", new object[] { 100, 1, 0 });
            patientManager.UpdatePatient(Patient(100, "Lee", 2, 12), new EntitySettings(), 0, 0, 10);
            // The patient moves to office 2 under clinician 12, and its one assignment is replaced
            // by that clinician.
            Assert.Equal("Lee 2 12|1000 12", Dump(Patient100) + "|" + Dump("SELECT * FROM PatientUsers"));
            // Both sessions fall on one day, 500 minutes together.
            Assert.Equal("2026-03-01 500", Dump(Summaries));
            // The waiting row is marked done, and one UpdatePatient audit row names office 2 and
            // patient 100.
            Assert.Equal("100 1 1|2 1 2 100", Dump(Queue) + "|" + Dump(Audit));
        }

        [Fact]
        public void UpdatePatient_RecalculatesOnlyWhenOffsetOrStartOfDayHourChanges()
        {
            patientManager.UpdatePatient(Patient(100, "Lee", 1, 10), new EntitySettings(), 0, 0, 10);
            // Nothing changed, so no summaries and no audit.
            Assert.Equal("", Dump(Summaries) + Dump(Audit));

            patientManager.UpdatePatient(Patient(100, "Lee", 1, 10), Settings(EntityHierarchyLevel.PATIENT, 100, "14"), 0, 0, 10);
            // With hour 14 the shift is 19 hours: 03:30 lands at 08:30 and 17:30 at 22:30 of the
            // day before, so the seeded 200 and 300 minutes add up to 500 on one day.
            Assert.Equal("2026-03-01 500|2 1 1 100", Dump(Summaries) + "|" + Dump(Audit));

            // Without an office the patient takes its primary clinician's.
            patientManager.UpdatePatient(Patient(100, "Lee", 0, 12), new EntitySettings(), 0, 0, 10);
            // User 12 is in office 2.
            Assert.Equal("Lee 2 12", Dump(Patient100));
        }

        [Fact]
        public void UpdatePatient_Validating_RefusesInvalidPatientAndSettings()
        {
            ValidationResults results;
            Assert.False(patientManager.UpdatePatient(Patient(100, "", 1, 10), Settings(EntityHierarchyLevel.PATIENT, 100, "25"), 0, 0, 10, out results));
            // Patient failures come before setting failures.
            Assert.Equal("errPatientLastNameRequired errEntitySettingValueOutOfRange", Keys(results));
            // Neither the patient nor the setting was written.
            Assert.Equal("Lee 1 10|1", Dump(Patient100) + "|" + Dump("SELECT COUNT(*) FROM EntitySettings"));
        }

        [Fact]
        public void UpdatePatient_FailureRollsBackAndRethrows()
        {
            // An unknown patient throws.
            Assert.Throws<InvalidOperationException>(() => patientManager.UpdatePatient(Patient(999, "Lee", 2, 12), new EntitySettings(), 0, 0, 10));
            // A new application setting is refused just like a modified one.
            Assert.Throws<ArgumentException>(() => patientManager.UpdatePatient(Patient(100, "Ray", 2, 12), Settings(EntityHierarchyLevel.APPLICATION, 0, "6"), 0, 0, 10));
            // Name, office, clinician and assignment are all back as seeded.
            Assert.Equal("Lee 1 10|1000 10", Dump(Patient100) + "|" + Dump("SELECT * FROM PatientUsers"));
        }

        private static string Briefs(List<OfficeBrief> officeBriefs)
        {
            return string.Join("|", officeBriefs.Select(officeBrief => officeBrief.OfficeId + " " + officeBrief.OfficeName + " " + officeBrief.QuantityOfficeUsers));
        }
    }
}
