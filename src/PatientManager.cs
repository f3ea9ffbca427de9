/*
 * Updates a patient, the patient's entity settings and user assignments in one data-access
 * transaction. Therapy data is then recalculated when the patient's time-zone offset or
 * start-of-day hour has changed as a result. The validating overload checks the patient and the
 * settings first and calls the transactional overload only when both pass. The transactional
 * overload can also be called directly, in which case it skips that validation.
 */
#define CODE_ANALYSIS
using System.Diagnostics.CodeAnalysis;
using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;
using Encore.DI;
using Encore.Exception;
using Encore.SqlServer.Contract;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Encore.Auditor;

namespace Encore.BL.Wrappers
{
    public class PatientManager
    {

        #region Declarations

        IPatientDataAccess ipda;
        IOfficeDataAccess iofficeDataAccess;
        /// <summary>
        /// Unlike the two data-access fields set in the constructor, this field is resolved by its
        /// initializer, which runs before the constructor body.
        /// </summary>
        IEntitySettingsValidator entitySettingsValidator = (IEntitySettingsValidator)DIContext.GetObject("EntitySettingsValidator");
        #endregion
        
        #region Constructors

        public PatientManager()
        {
            ipda = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");
            iofficeDataAccess = (IOfficeDataAccess)DIContext.GetObject("OfficeDataAccess");
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Returns false, with the combined validation errors, and writes nothing when either the
        /// patient or the settings fail validation. Exceptions from the update itself propagate to
        /// the caller.
        /// </summary>
        public bool UpdatePatient(Patient patient, EntitySettings patientSettings, int sleepDocID, int pcpID,
                                  int clinicianID, out ValidationResults validationResults)
        {
            validationResults = patient.Validate();
            validationResults.AddAllResults(entitySettingsValidator.Validate(patientSettings));

            bool success = false;
            if (validationResults.IsValid)
            {
                UpdatePatient(patient, patientSettings, sleepDocID, pcpID, clinicianID);
                success = true;
            }
            return success;
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters",
            MessageId = "sleepDocIDold")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters",
            MessageId = "pcpIDold")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters",
            MessageId = "clinicianIDold")]
        public void UpdatePatient(Patient patient, EntitySettings patientSettings, int sleepDocIDold, int pcpIDold, int clinicianIDold)
        {
            // Every write below shares this transaction. Any exception, including a failed
            // recalculation, rolls it all back and is rethrown.
            IDALTransaction t = (IDALTransaction)DIContext.GetObject("DALTransaction");
            t.BeginTransaction();
            try
            {
                // The offset and start-of-day hour are read before any write so they can be
                // compared with the values after the update and the settings save.
                EncoreTimeZone tzOffsetPatientOld = iofficeDataAccess.GetTzOffsetByPatient(patient.PatientID);
                int startOfDayHourPatientOld = ipda.GetPatientStartOfDayHour(patient.PatientID);
                // An office id below 1 is treated as unset and replaced by the office of the
                // patient's primary clinician.
                if (patient.DmeOffice.Id < 1)
                {
                    OfficeManager om = new OfficeManager();
                    patient.DmeOffice.Id = om.GetOfficeIdByPersonId(patient.PrimaryClinician.AssociatedPerson.Id);
                }
                // Demographics are read before UpdatePatient so that they still hold the stored
                // sleep doctor, PCP and clinician ids for the comparison below.
                PatientDemographics patientDemographics = ipda.GetPatientDemographics(patient.PatientID);
                ipda.UpdatePatient(patient);
                // If any of the three ids differs, all assignments are cleared and rebuilt from
                // the new ids, skipping zeros. Example: the clinician changes from 5 to 7, the
                // sleep doctor is 0 and the PCP is 9, so all assignments are removed, 7 is
                // assigned, the sleep doctor is skipped and 9 is assigned.
                if (patientDemographics.SleepDoctorID != patient.SleepDoc.AssociatedPerson.Id ||
                    patientDemographics.PcpID != patient.Pcp.AssociatedPerson.Id ||
                    patientDemographics.ClinicianID != patient.PrimaryClinician.AssociatedPerson.Id)
                {
                    ipda.UnassignAllUsersFromPatient(patient.AssociatedPerson.Id);
                    if (patient.PrimaryClinician.AssociatedPerson.Id != 0)
                    {
                        ipda.AssignPatientToUser(patient.AssociatedPerson.Id, patient.PrimaryClinician.AssociatedPerson.Id);
                    }
                    if (patient.SleepDoc.AssociatedPerson.Id != 0)
                    {
                        ipda.AssignPatientToUser(patient.AssociatedPerson.Id, patient.SleepDoc.AssociatedPerson.Id);
                    }
                    if (patient.Pcp.AssociatedPerson.Id != 0)
                    {
                        ipda.AssignPatientToUser(patient.AssociatedPerson.Id, patient.Pcp.AssociatedPerson.Id);
                    }
                }
                var appConfigFacade = new AppConfigManager();
                // An application-level settings change throws here, which rolls back the patient
                // update as well.
                appConfigFacade.SaveEntitySettings(patientSettings);
                EncoreTimeZone tzOffsetPatientNew = iofficeDataAccess.GetTzOffsetByPatient(patient.PatientID);
                int startOfDayHourPatientNew = ipda.GetPatientStartOfDayHour(patient.PatientID);
                if (tzOffsetPatientOld.TimeZoneOffset != tzOffsetPatientNew.TimeZoneOffset
                || startOfDayHourPatientOld != startOfDayHourPatientNew)
                {
                    RecalculationTypes recalculateTypes;
                    // When both values changed, the time-zone reset type is chosen, and only that
                    // single recalculation is requested.
                    if (tzOffsetPatientOld.TimeZoneOffset != tzOffsetPatientNew.TimeZoneOffset)
                    {
                        recalculateTypes = RecalculationTypes.ResetTimeZoneOffsetForTherapyApplied;
                    }
                    else
                    {
                        recalculateTypes = RecalculationTypes.ResetStartOfDayHourForTherapyApplied;
                    }

                    RecalculationErrorStatus status = default(RecalculationErrorStatus);
                    PatientRecalculation.RecalculateTherapyDataByPatient(patient.PatientID, recalculateTypes, ref status);

                    // Any status other than Success aborts the update and rolls back every write
                    // in this transaction.
                    if (status != RecalculationErrorStatus.Success)
                    {
                        throw new EncoreNetException("Failed while recalculating Therapy data for patient :" + patient.PatientID);
                    }

                    // Summaries are rebuilt and an audit entry is written only when a
                    // recalculation ran.
                    var patientFacade = PatientTherapyDataFacade.Factory();
                    patientFacade.UpdateAllPatientSummarizedData(patient.PatientID);
                    AuditBL.LogAudit(UserAction.UpdatePatient, 
                        ipda.GetPatientCompanyId(patient.PatientID),
                        iofficeDataAccess.GetOfficeIdByPersonId(patient.AssociatedPerson.Id), 0, patient.PatientID, string.Empty);
                }

                t.CommitTransaction();
            }
            catch
            {
                t.RollbackTransaction();
                // Rethrown after rollback so the caller sees the failure.
                throw;
            }
        }

        #endregion
    }
}
