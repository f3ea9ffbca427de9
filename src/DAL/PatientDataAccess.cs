/*
 * Reads and writes patient rows and their user assignments; the start-of-day hour is resolved from
 * EntitySettings across patient, office and application levels.
 */
using System.Linq;
using Encore.DAL.Interface;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;

namespace Encore.DAL
{
    public class PatientDataAccess : IPatientDataAccess
    {
        /// <summary>
        /// The join only supplies the patient's ids, and sorting by Level descending relies on
        /// PATIENT 2, OFFICE 1, APPLICATION 0. With an office row 6 and an application row 12 for
        /// patient 100 in office 1, the result is 6. No matching row gives 0, and the stored text
        /// value is converted to int.
        /// </summary>
        public int GetPatientStartOfDayHour(int patientId)
        {
            // The most specific level that holds the setting wins: PATIENT, then OFFICE, then APPLICATION.
            return Db.Scalar<int>("SELECT s.Value FROM EntitySettings s JOIN Patients p ON p.PatientId = @patientId WHERE s.SettingKey = @key"
                + " AND ((s.Level = @patientLevel AND s.EntityId = p.PatientId) OR (s.Level = @officeLevel AND s.EntityId = p.OfficeId) OR s.Level = @applicationLevel)"
                + " ORDER BY s.Level DESC LIMIT 1",
                new { patientId, key = "StartOfDayHour", patientLevel = EntityHierarchyLevel.PATIENT, officeLevel = EntityHierarchyLevel.OFFICE, applicationLevel = EntityHierarchyLevel.APPLICATION });
        }

        public int GetPatientCompanyId(int patientId)
        {
            // Gives 0 when the patient or its office is missing.
            return Db.Scalar<int>("SELECT o.CompanyId FROM Patients p JOIN Offices o ON o.OfficeId = p.OfficeId WHERE p.PatientId = @patientId", new { patientId });
        }

        public PatientDemographics GetPatientDemographics(int patientId)
        {
            // Single throws for an unknown patient; Dapper matches SleepDoctorId to SleepDoctorID
            // ignoring case.
            return Db.Query<PatientDemographics>("SELECT SleepDoctorId, PcpId, ClinicianId FROM Patients WHERE PatientId = @patientId", new { patientId }).Single();
        }

        public void UpdatePatient(Patient patient)
        {
            // Each referenced object and its AssociatedPerson must be set, or this throws
            // NullReferenceException before any SQL; an unknown PatientID updates no row.
            Db.Execute("UPDATE Patients SET FirstName = @FirstName, LastName = @LastName, OfficeId = @officeId, SleepDoctorId = @sleepDoctorId,"
                + " PcpId = @pcpId, ClinicianId = @clinicianId WHERE PatientId = @PatientID",
                new
                {
                    patient.PatientID, patient.FirstName, patient.LastName, officeId = patient.DmeOffice.Id, sleepDoctorId = patient.SleepDoc.AssociatedPerson.Id,
                    pcpId = patient.Pcp.AssociatedPerson.Id, clinicianId = patient.PrimaryClinician.AssociatedPerson.Id
                });
        }

        public void UnassignAllUsersFromPatient(int patientPersonId)
        {
            // Removes every user assignment of that patient person.
            Db.Execute("DELETE FROM PatientUsers WHERE PatientPersonId = @patientPersonId", new { patientPersonId });
        }

        public void AssignPatientToUser(int patientPersonId, int userPersonId)
        {
            Db.Execute("INSERT INTO PatientUsers VALUES (@patientPersonId, @userPersonId)", new { patientPersonId, userPersonId });
        }
    }
}
