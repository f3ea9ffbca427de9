/*
 * Business-layer operations on offices. A DME office is updated together with its entity settings
 * and logo inside one data-access transaction, and office details are read together with their
 * therapy recalculation status. Office briefs can also be listed. Data access and validation come
 * from the DI container, and settings are saved through AppConfigManager. When an office's
 * time-zone offset changes, its patients are queued for recalculation and an audit entry is
 * written. Private helpers build briefs from office lists, look up active users per office, filter
 * offices by registration state and map a time-zone enum value to its stored EncoreTimeZone.
 */
#define CODE_ANALYSIS
using System;
using System.Collections.Generic;
using Encore.BL.Validation.Interface;
using Encore.DataContainers;
using Encore.DI;
using System.Diagnostics.CodeAnalysis;
using Encore.SqlServer.Contract;
using Encore.DataContainers.BusinessUnits;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Encore.DataContainers.Entity;
using Encore.Exception;
using System.Reflection;
using Encore.Utilities;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.DAL.Interface;
using System.Threading;
using Encore.Auditor;

namespace Encore.BL.Wrappers
{
    public class OfficeManager
    {
        /// <summary>
        /// Resolved once per instance and shared by every method below.
        /// </summary>
        private IOfficeDataAccess _ioda = (IOfficeDataAccess)DIContext.GetObject("OfficeDataAccess");
        private IOfficeDetailValidator _officeDetailV = (IOfficeDetailValidator)DIContext.GetObject("OfficeDetailValidator");

        /// <summary>
        /// Business-rule failures come back in the returned results rather than as exceptions. A
        /// name or external ID clash skips the transaction entirely, while validator or settings
        /// failures roll it back. Unexpected exceptions are rethrown only when validation had
        /// passed.
        /// </summary>
        public ValidationResults UpdateDMEOffice(OfficeDetail officeDetail, EntitySettings officeSettings, byte[] officeLogo)
        {
            ValidationResults results = new ValidationResults();
            ValidationResults resultsTSettings = new ValidationResults();
            OfficeDetail officeDetailOld = null;

            // A returned id of 0 means no office in the company has that name. A match counts as a
            // duplicate only when it belongs to another office, so keeping an office's own name
            // passes. Example: updating office 12 with GetOfficeIdByName returning 12 keeps
            // saveOfficeChanges true, while 15 records errOfficeNameExists.
            int duplicateOfficeId = _ioda.GetOfficeIdByName(officeDetail.CompanyId, officeDetail.OfficeName);
            bool saveOfficeChanges = true;
            if (duplicateOfficeId != 0 && duplicateOfficeId != officeDetail.OfficeId)
            {
                saveOfficeChanges = false;
                results.AddResult(new ValidationResult("errOfficeNameExists", officeDetail.OfficeName, "errOfficeNameExists", null, null));
            }

            // Uniqueness is checked only when an external ID is supplied and it differs from the
            // stored one, so resubmitting an unchanged ID never trips the check. The stored detail
            // read here is reused later for the time-zone comparison.
            if (saveOfficeChanges && !string.IsNullOrEmpty(officeDetail.ExternalID))
            {
                officeDetailOld = _ioda.GetOfficeDetail(officeDetail.OfficeId);
                if (officeDetailOld.ExternalID != officeDetail.ExternalID)
                {
                    var encorePrincipal = Thread.CurrentPrincipal as EncorePrincipal;
                    // Uniqueness is scoped to DME offices of the current user's company, taken
                    // from the thread principal.
                    if (!_ioda.IsOfficeExternalIDUnique(officeDetail.ExternalID, OfficeTypes.DME, encorePrincipal.EncoreIdentity.CompanyId))
                    {
                        saveOfficeChanges = false;
                        results.AddResult(new ValidationResult("errOfficeExternalIDExists", officeDetail.OfficeName, "errOfficeExternalIDExists", null, null));
                    }
                }
            }
            if (saveOfficeChanges)
            {
                IDALTransaction t = (IDALTransaction)DIContext.GetObject("DALTransaction");
                t.BeginTransaction();
                try
                {
                    // This replaces the earlier results object, which can only be empty at this
                    // point because any earlier error would have cleared saveOfficeChanges.
                    results = _officeDetailV.Validate(officeDetail);

                    // The old detail must be read before UpdateOffice so that its time zone is the
                    // stored value, not the new one.
                    if (officeDetailOld == null)
                        officeDetailOld = _ioda.GetOfficeDetail(officeDetail.OfficeId);

                    if (results.IsValid)
                    {
                        _ioda.UpdateOffice(officeDetail);
                    }

                    // Settings are saved even when office validation failed, so both sets of
                    // errors reach the caller. An application-level settings change throws
                    // ArgumentException here, and the catch below handles it like any other
                    // exception.
                    var appConfigFacade = new AppConfigManager();
                    resultsTSettings = appConfigFacade.SaveEntitySettings(officeSettings);
                    results.AddAllResults(resultsTSettings);

                    // Throwing is how validation failures undo work already done in this
                    // transaction, such as UpdateOffice. The catch then sees invalid results and
                    // returns them instead of rethrowing.
                    if ((!resultsTSettings.IsValid) || !results.IsValid)
                    {
                        throw new EncoreNetException(string.Concat("The office details and/or organization settings" +
                                                                   "did not pass validation when updating office with id ",
                                                                   officeDetail.OfficeId),
                                                    MethodBase.GetCurrentMethod().DeclaringType);
                    }

                    // An empty logo array leaves the stored logo unchanged.
                    if (officeLogo.Length > 0)
                    {
                        SetOfficeLogo(officeDetail.OfficeId, officeLogo);
                    }

                    // Only the numeric offsets are compared, so moving between two zones that
                    // share an offset triggers no recalculation. A zone missing from the stored
                    // list yields a default EncoreTimeZone.
                    var officeDetailTzOld = GetEncoreTimeZone(officeDetailOld.TimeZone);
                    var officeDetailTz = GetEncoreTimeZone(officeDetail.TimeZone);
                    if (officeDetailTzOld.TimeZoneOffset != officeDetailTz.TimeZoneOffset)
                    {
                        //Add office's patient to recalculation queue
                        PatientRecalculation.AddPatientsByOfficeToRecalculationQueue(officeDetail.OfficeId, RecalculationTypes.ResetTimeZoneOffsetForTherapyApplied);
                        // The company id stays 0 when the principal's identity is not an
                        // EncoreIdentity.
                        var encoreIdentity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                        int companyId = 0;
                        if (encoreIdentity != null) { companyId = encoreIdentity.CompanyId; }
                        AuditBL.LogAudit(UserAction.UpdateOffice, companyId, officeDetail.OfficeId, 0, 0, "Time Zone Change");
                    }

                    t.CommitTransaction();
                }
                catch
                {
                    //rollback transaction
                    t.RollbackTransaction();
                    // Validation failures are reported through the returned results, so only
                    // exceptions raised while the results were valid propagate to the caller.
                    if (results.IsValid)
                        throw;
                }
            }
            return results;
        }

        /// <summary>
        /// The logo is stored as the thumbnail produced by Utility.GetThumbnail, called with 140
        /// and 100 as its first two arguments.
        /// </summary>
        public void SetOfficeLogo(int officeId, byte[] logo)
        {
            _ioda.SetOfficeLogo(officeId, Utility.GetThumbnail(140, 100, logo));

        }

        /// <summary>
        /// Get the OfficeDetail.
        /// </summary>
        /// <param name="officeId"> The office id </param>
        /// <returns> The OfficeDetail </returns>
        public OfficeDetail GetOfficeDetail(int officeId)
        {
            // Recalculation status is not part of the stored detail, so it is filled in from
            // PatientRecalculation before the detail is returned.
            OfficeDetail officeDetail = _ioda.GetOfficeDetail(officeId);
            bool inTherapyDataRecalculationQueue;
            int therapyRecalculationPercentageCompleted;

            PatientRecalculation.GetOfficeRecalculationStatus(officeId, out inTherapyDataRecalculationQueue, out therapyRecalculationPercentageCompleted);
            officeDetail.InTherapyDataRecalculationQueue = inTherapyDataRecalculationQueue;
            officeDetail.TherapyRecalculationPercentageCompleted = therapyRecalculationPercentageCompleted;
            return officeDetail;
        }

        /// <summary>
        /// Get a list of OfficeBrief's with filters
        /// </summary>
        /// <param name="companyId"> The company id </param>
        /// <param name="typeFilter"> The office type filter </param>
        /// <param name="stateFilter"> The office state filter </param>
        /// <returns> a list of OfficeBrief's </returns>
        public List<OfficeBrief> GetOfficeBriefs(int companyId, OfficeTypes typeFilter, OfficeStateFilter stateFilter)  
        {  
            // Both lists start null and are filled by the data access through ref. Only the briefs
            // are returned, and the office id list is discarded.
            List<OfficeBrief> officeBriefList = null;
            List<int> officeIds = null;

            _ioda.GetOfficeBriefs(companyId, typeFilter, stateFilter, ref officeBriefList, ref officeIds);
            return officeBriefList;
        }

        public List<OfficeBrief> GetOfficeBriefs(OfficeStateFilter stateFilter)
        {
            return _ioda.GetOfficeBriefs(stateFilter);
        }

        public OfficeTypes GetOfficeTypeByID(int officeID)
        {
            return _ioda.GetOfficeTypeByID(officeID);
        }

        public int GetOfficeIdByPersonId(int personId)
        {
            return _ioda.GetOfficeIdByPersonId(personId);
        }

        /// <summary>
        /// Builds one brief per office whose Type equals typeFilter, in input order. Each brief
        /// stores the active user count and the recalculation percentage as strings. Every matching
        /// office costs a user query and a status query, and the user query also reads the login
        /// rule expression.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private List<OfficeBrief> PopulateOfficeBriefs(OfficeTypes typeFilter, List<Office> offices)
        {
            List<OfficeBrief> officeBriefs = new List<OfficeBrief>();
            bool inTherapyDataRecalculationQueue;
            int therapyRecalculationPercentageCompleted;

            foreach (Office office in offices)
            {
                if (office.Type == typeFilter)
                {
                    OfficeBrief officeBrief = new OfficeBrief();
                    officeBrief.OfficeId = office.Id;
                    officeBrief.OfficeName = office.Name;

                    IList<UserPersonProfile> userList = GetUsersByOffice(office.Id, UserStatus.Active);

                    PatientRecalculation.GetOfficeRecalculationStatus(office.Id, out inTherapyDataRecalculationQueue, out therapyRecalculationPercentageCompleted);
                    
                    officeBrief.QuantityOfficeUsers = userList.Count.ToString();
                    officeBrief.InTherapyDataRecalculationQueue = inTherapyDataRecalculationQueue;
                    officeBrief.TherapyRecalculationPercentageCompleted = therapyRecalculationPercentageCompleted.ToString();
                    officeBriefs.Add(officeBrief);
                }
            }
            return officeBriefs;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private IList<UserPersonProfile> GetUsersByOffice(Int32 officeId, UserStatus userStatus)
        {
            // Users are filtered with the rule expression stored for InteractiveLogin, which is
            // passed through to the office data access.
            ISecurityDataAccess sda = (ISecurityDataAccess)DIContext.GetObject("SecurityDataAccess");
            string ruleExpression = sda.GetRuleExpression("InteractiveLogin");


            return _ioda.GetUsersByOffice(officeId, userStatus, ruleExpression);
        }


        /// <summary>
        /// Always returns a new list, so callers can modify the result without touching the input.
        /// Example: offices A (registered) and B (not registered) give [A] for REGISTERED, [B] for
        /// NOTREGISTERED, and [A, B] for ALL or any other value.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private List<Office> FilterOfficesByState(List<Office> offices, OfficeStateFilter filter)
        {
            List<Office> officeResultSet = null;

            switch (filter)
            {
                case OfficeStateFilter.REGISTERED:

                    officeResultSet = new List<Office>();

                    foreach (Office office in offices)
                    {
                        if (office.IsRegistered)
                        {
                            officeResultSet.Add(office);
                        }
                    }
                    break;
                case OfficeStateFilter.NOTREGISTERED:

                    officeResultSet = new List<Office>();

                    foreach (Office office in offices)
                    {
                        if (!office.IsRegistered)
                        {
                            officeResultSet.Add(office);
                        }
                    }
                    break;
                case OfficeStateFilter.ALL:
                default:

                    officeResultSet = new List<Office>(offices);
                    break;

            }

            if (officeResultSet == null)
            {
                officeResultSet = new List<Office>();
            }

            return officeResultSet;
        }

        /// <summary>
        /// Loads the full time-zone list on each call and returns the entry whose Id equals the
        /// enum's integer value. With no match it returns a new default EncoreTimeZone rather than
        /// null, so callers can read TimeZoneOffset without a null check.
        /// </summary>
        private EncoreTimeZone GetEncoreTimeZone(Encore.DataContainers.TimeZone timeZoneEnumValue)
        {
            IList<EncoreTimeZone> tzList = _ioda.GetTimeZones();
            EncoreTimeZone result = new EncoreTimeZone();
            foreach (EncoreTimeZone tz in tzList)
            {
                if (tz.Id == (int)timeZoneEnumValue)
                {
                    result = tz;
                    break;
                }
            }
            return result;
        }
    }
}
