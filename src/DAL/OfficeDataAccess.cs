/*
 * Runs one SQL statement per office query or update through Db, which joins the thread's open
 * transaction if any. Briefs get the recalculation status of each office afterwards, costing one
 * extra query per office.
 */
using System.Collections.Generic;
using System.Linq;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.People;
using Encore.SqlServer.Contract;

namespace Encore.DAL
{
    public class OfficeDataAccess : IOfficeDataAccess
    {
        public int GetOfficeIdByName(int companyId, string officeName)
        {
            // Gives 0 when no office of the company has exactly that name.
            return Db.Scalar<int>("SELECT OfficeId FROM Offices WHERE CompanyId = @companyId AND OfficeName = @officeName", new { companyId, officeName });
        }

        public int GetOfficeIdByPersonId(int personId)
        {
            // Gives 0 when the person is neither a user nor a patient.
            return Db.Scalar<int>("SELECT OfficeId FROM Users WHERE PersonId = @personId UNION ALL SELECT OfficeId FROM Patients WHERE PersonId = @personId", new { personId });
        }

        public OfficeDetail GetOfficeDetail(int officeId)
        {
            // Single throws InvalidOperationException for an unknown id; the recalculation fields
            // are left false and 0 here.
            return Db.Query<OfficeDetail>("SELECT OfficeId, CompanyId, OfficeName, ExternalID, TimeZone FROM Offices WHERE OfficeId = @officeId", new { officeId }).Single();
        }

        public bool IsOfficeExternalIDUnique(string externalID, OfficeTypes officeType, int companyId)
        {
            // The office being edited is counted too, so keeping its own ExternalID gives false.
            return Db.Scalar<int>("SELECT COUNT(*) FROM Offices WHERE ExternalID = @externalID AND OfficeType = @officeType AND CompanyId = @companyId",
                new { externalID, officeType, companyId }) == 0;
        }

        public void UpdateOffice(OfficeDetail officeDetail)
        {
            // Only name, external id and zone are written; CompanyId and office type stay as
            // stored, and an unknown OfficeId changes nothing.
            Db.Execute("UPDATE Offices SET OfficeName = @OfficeName, ExternalID = @ExternalID, TimeZone = @TimeZone WHERE OfficeId = @OfficeId", officeDetail);
        }

        public void SetOfficeLogo(int officeId, byte[] logo)
        {
            // A null logo stores NULL.
            Db.Execute("UPDATE Offices SET Logo = @logo WHERE OfficeId = @officeId", new { officeId, logo });
        }

        public void GetOfficeBriefs(int companyId, OfficeTypes typeFilter, OfficeStateFilter stateFilter, ref List<OfficeBrief> officeBriefs, ref List<int> officeIds)
        {
            officeBriefs = QueryOfficeBriefs(companyId, typeFilter, stateFilter);
            officeIds = officeBriefs.Select(officeBrief => officeBrief.OfficeId).ToList();
        }

        public List<OfficeBrief> GetOfficeBriefs(OfficeStateFilter stateFilter)
        {
            // A null company switches off both the company and the type test, so DME here filters
            // nothing.
            return QueryOfficeBriefs(null, OfficeTypes.DME, stateFilter);
        }

        public OfficeTypes GetOfficeTypeByID(int officeId)
        {
            // An unknown id gives 0, which is no OfficeTypes member.
            return Db.Scalar<OfficeTypes>("SELECT OfficeType FROM Offices WHERE OfficeId = @officeId", new { officeId });
        }

        public IList<UserPersonProfile> GetUsersByOffice(int officeId, UserStatus userStatus, string ruleExpression)
        {
            // Only each profile's Person Id is filled.
            return Db.Query<int>("SELECT PersonId FROM Users WHERE OfficeId = @officeId AND UserStatus = @userStatus", new { officeId, userStatus })
                .Select(personId => new UserPersonProfile { AssociatedPerson = new Person { Id = personId } }).ToList();
        }

        public IList<EncoreTimeZone> GetTimeZones()
        {
            return Db.Query<EncoreTimeZone>("SELECT Id, TimeZoneOffset FROM TimeZones", null);
        }

        public EncoreTimeZone GetTzOffsetByPatient(int patientId)
        {
            // Single throws when the patient, its office or the zone row is missing.
            return Db.Query<EncoreTimeZone>("SELECT z.Id, z.TimeZoneOffset FROM Patients p JOIN Offices o ON o.OfficeId = p.OfficeId"
                + " JOIN TimeZones z ON z.Id = o.TimeZone WHERE p.PatientId = @patientId", new { patientId }).Single();
        }

        private static List<OfficeBrief> QueryOfficeBriefs(int? companyId, OfficeTypes officeType, OfficeStateFilter stateFilter)
        {
            // State test by enum number: ALL (0) keeps every office, REGISTERED (1) gives
            // IsRegistered = 1, and NOTREGISTERED (2) makes the inner comparison 0, keeping
            // unregistered offices. The active user count is cast to text because OfficeBrief
            // holds it as a string; office 1 in the tests, with one active and one inactive user,
            // shows "1".
            List<OfficeBrief> officeBriefs = Db.Query<OfficeBrief>("SELECT OfficeId, OfficeName,"
                + " CAST((SELECT COUNT(*) FROM Users u WHERE u.OfficeId = o.OfficeId AND u.UserStatus = @active) AS TEXT) AS QuantityOfficeUsers"
                + " FROM Offices o WHERE (@stateFilter = @all OR IsRegistered = (@stateFilter = @registered))"
                + " AND (@companyId IS NULL OR (CompanyId = @companyId AND OfficeType = @officeType)) ORDER BY OfficeId",
                new { active = UserStatus.Active, stateFilter, all = OfficeStateFilter.ALL, registered = OfficeStateFilter.REGISTERED, companyId, officeType });
            foreach (OfficeBrief officeBrief in officeBriefs)
            {
                bool inTherapyDataRecalculationQueue;
                int therapyRecalculationPercentageCompleted;
                // One status query per listed office.
                PatientRecalculation.GetOfficeRecalculationStatus(officeBrief.OfficeId, out inTherapyDataRecalculationQueue, out therapyRecalculationPercentageCompleted);
                officeBrief.InTherapyDataRecalculationQueue = inTherapyDataRecalculationQueue;
                // Kept as text, for example "50".
                officeBrief.TherapyRecalculationPercentageCompleted = therapyRecalculationPercentageCompleted.ToString();
            }
            return officeBriefs;
        }
    }
}
