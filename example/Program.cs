/*
 * Seeds an office, a clinician user, a patient and two therapy sessions, then runs the managers
 * against them and prints what each gives back. The patient part saves a patient-level
 * start-of-day hour of 12 and then updates the patient with that same setting raised to 14. The
 * office part saves a new zone and a generated PNG logo, then reads the office back. Every call
 * goes through Db, so ENCORE_DB picks the database file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Encore.BL.Wrappers;
using Encore.DAL;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using TimeZone = Encore.DataContainers.TimeZone;

namespace Encore.Example
{
    // A front end's part: the rows that other parts of the product would have made, then each public method once.
    internal class Program
    {
        private static void Main()
        {
            // INSERT OR REPLACE overwrites rows whose keys already exist, and the patient's
            // TherapyData is cleared before its two sessions go in, so a second run starts from
            // the same rows instead of adding sessions.
            Db.Execute("INSERT OR REPLACE INTO Offices VALUES (@officeId, @companyId, @officeName, @externalID, @dme, @eastern, @registered, @logo);"
                + " INSERT OR REPLACE INTO Users VALUES (@clinicianId, @officeId, @active);"
                + " INSERT OR REPLACE INTO Patients VALUES (@patientId, @personId, @firstName, @lastName, @officeId, @none, @none, @clinicianId);"
                + " DELETE FROM TherapyData WHERE PatientId = @patientId;"
                + " INSERT INTO TherapyData VALUES (@patientId, @firstStart, @minutes, @offset, @hour), (@patientId, @secondStart, @minutes, @offset, @hour);",
                new
                {
                    officeId = 1, companyId = 1, officeName = "Main Street", externalID = "MS-1", dme = OfficeTypes.DME, eastern = TimeZone.Eastern, registered = true,
                    logo = (byte[])null, clinicianId = 10, active = UserStatus.Active, patientId = 100, personId = 1000, firstName = "Dana", lastName = "Reyes",
                    none = 0, firstStart = "2026-12-01 04:00:00", secondStart = "2026-12-01 20:30:00", minutes = 400, offset = -300, hour = 12
                });
            // Company 1 is the company of the seeded office.
            Thread.CurrentPrincipal = new EncorePrincipal(new EncoreIdentity("frontdesk", 1));

            EntitySettingDefinition definition = new EntitySettingDefinition { Key = "StartOfDayHour", MinValue = 0, MaxValue = 23 };
            // WasModified makes AppConfigDataAccess write this setting; a setting with neither
            // IsNew nor WasModified would be skipped.
            EntitySettings settings = new EntitySettings { new EntitySetting { Level = EntityHierarchyLevel.PATIENT, EntityId = 100, Definition = definition, Value = "12", WasModified = true } };
            Print("SaveEntitySettings", new AppConfigManager().SaveEntitySettings(settings));
            Patient patient = new Patient { PatientID = 100, AssociatedPerson = new Person { Id = 1000 }, FirstName = "Dana", LastName = "Reyes", DmeOffice = new Office { Id = 1 } };
            // PatientDataAccess.UpdatePatient reads every one of these profiles and their Person,
            // so none may be null; sleep doctor and PCP keep Id 0, the value seeded for both.
            patient.SleepDoc = patient.Pcp = new UserPersonProfile { AssociatedPerson = new Person() };
            patient.PrimaryClinician = new UserPersonProfile { AssociatedPerson = new Person { Id = 10 } };
            // The same object is edited, so the update carries hour 14 against the stored 12.
            settings[0].Value = "14";
            ValidationResults results;
            new PatientManager().UpdatePatient(patient, settings, 0, 0, 10, out results);
            Print("UpdatePatient", results);
            // Under the facade's rule, offset -300 and hour 14 move each session back 19 hours:
            // 04:00 lands on the day before and 20:30 on its own day at 01:30, giving two days of
            // 400 minutes.
            Console.WriteLine("Usage by day: " + string.Join(", ", Db.Query<string>("SELECT TherapyDate || ' ' || UsageMinutes FROM PatientSummarizedData", null)));

            MemoryStream logo = new MemoryStream();
            new Image<Rgba32>(420, 300).SaveAsPng(logo);
            OfficeManager officeManager = new OfficeManager();
            // Eastern to Central is a zone change, which ManagerTests expects to queue the
            // office's patients.
            OfficeDetail officeDetail = new OfficeDetail { OfficeId = 1, CompanyId = 1, OfficeName = "Main Street Sleep", ExternalID = "MS-100", TimeZone = TimeZone.Central };
            Print("UpdateDMEOffice", officeManager.UpdateDMEOffice(officeDetail, new EntitySettings(), logo.ToArray()));
            officeManager.SetOfficeLogo(1, logo.ToArray());
            officeDetail = officeManager.GetOfficeDetail(1);
            Console.WriteLine("GetOfficeDetail: {0}, {1}, {2}, in recalculation queue: {3}", officeDetail.OfficeName, officeDetail.ExternalID, officeDetail.TimeZone,
                officeDetail.InTherapyDataRecalculationQueue);
            // Office 1 is a registered DME office of company 1, so both calls list it and it
            // prints twice.
            foreach (OfficeBrief officeBrief in officeManager.GetOfficeBriefs(1, OfficeTypes.DME, OfficeStateFilter.ALL).Concat(officeManager.GetOfficeBriefs(OfficeStateFilter.REGISTERED)))
            {
                Console.WriteLine("GetOfficeBriefs: {0}, {1} active users", officeBrief.OfficeName, officeBrief.QuantityOfficeUsers);
            }
            Console.WriteLine("GetOfficeTypeByID: " + officeManager.GetOfficeTypeByID(1));
        }

        private static void Print(string method, ValidationResults results)
        {
            // Only failure keys are printed.
            Console.WriteLine(method + ": " + (results.IsValid ? "valid" : string.Join(", ", results.Select(result => result.Key))));
        }
    }
}
