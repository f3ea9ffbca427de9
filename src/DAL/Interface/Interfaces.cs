/*
 * Data access contracts; OfficeDataAccess, PatientDataAccess, AppConfigDataAccess and
 * DALTransaction implement the office, patient, settings and transaction ones over Db.
 */
using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;

namespace Encore.DAL.Interface
{
    public interface IOfficeDataAccess
    {
        int GetOfficeIdByName(int companyId, string officeName);
        int GetOfficeIdByPersonId(int personId);
        OfficeDetail GetOfficeDetail(int officeId);
        bool IsOfficeExternalIDUnique(string externalID, OfficeTypes officeType, int companyId);
        void UpdateOffice(OfficeDetail officeDetail);
        void SetOfficeLogo(int officeId, byte[] logo);
        /// <summary>
        /// Both ref lists are replaced, not appended to; in the implementation the ids are the
        /// briefs' OfficeIds in the same order.
        /// </summary>
        void GetOfficeBriefs(int companyId, OfficeTypes typeFilter, OfficeStateFilter stateFilter, ref List<OfficeBrief> officeBriefs, ref List<int> officeIds);
        /// <summary>
        /// Lists offices of every company and type, filtered by state only.
        /// </summary>
        List<OfficeBrief> GetOfficeBriefs(OfficeStateFilter stateFilter);
        OfficeTypes GetOfficeTypeByID(int officeId);
        IList<UserPersonProfile> GetUsersByOffice(int officeId, UserStatus userStatus, string ruleExpression);
        IList<EncoreTimeZone> GetTimeZones();
        /// <summary>
        /// Throws when the patient, its office or its zone row is not found.
        /// </summary>
        EncoreTimeZone GetTzOffsetByPatient(int patientId);
    }

    public interface IPatientDataAccess
    {
        int GetPatientStartOfDayHour(int patientId);
        int GetPatientCompanyId(int patientId);
        PatientDemographics GetPatientDemographics(int patientId);
        void UpdatePatient(Patient patient);
        void UnassignAllUsersFromPatient(int patientPersonId);
        void AssignPatientToUser(int patientPersonId, int userPersonId);
    }

    public interface IAppConfigDataAccess
    {
        void SaveEntitySettings(EntitySettings entitySettings);
    }

    public interface ISecurityDataAccess
    {
        string GetRuleExpression(string ruleName);
    }

    /// <summary>
    /// Begin first, then one Commit or Rollback, on the same thread.
    /// </summary>
    public interface IDALTransaction
    {
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
    }
}
