/*
 * Queue and apply therapy recalculation: offices enqueue their patients, status is read per
 * office, and a patient's recalculation copies the current zone offset or start-of-day hour into
 * TherapyData and marks its queue rows done. PatientSummarizedData is not touched here.
 */
using System.Collections.Generic;
using System.Linq;
using Encore.DAL;

namespace Encore.SqlServer.Contract
{
    public enum RecalculationTypes
    {
        ResetTimeZoneOffsetForTherapyApplied = 1,
        ResetStartOfDayHourForTherapyApplied = 2
    }

    public enum RecalculationErrorStatus
    {
        Success,
        PatientNotFound
    }

    public static class PatientRecalculation
    {
        public static void AddPatientsByOfficeToRecalculationQueue(int officeId, RecalculationTypes recalculationType)
        {
            // One row per patient of the office, with Completed 0; an office without patients adds
            // none.
            Db.Execute("INSERT INTO RecalculationQueue SELECT PatientId, @recalculationType, 0 FROM Patients WHERE OfficeId = @officeId",
                new { officeId, recalculationType });
        }

        public static void GetOfficeRecalculationStatus(int officeId, out bool inTherapyDataRecalculationQueue, out int therapyRecalculationPercentageCompleted)
        {
            List<int> completed = Db.Query<int>("SELECT q.Completed FROM RecalculationQueue q JOIN Patients p ON p.PatientId = q.PatientId WHERE p.OfficeId = @officeId",
                new { officeId });
            // In the queue while any row of its patients is not completed.
            inTherapyDataRecalculationQueue = completed.Contains(0);
            // Completed is 0 or 1, so this is the percent done, rounded down: 1 of 3 gives 33. No
            // rows give 0.
            therapyRecalculationPercentageCompleted = completed.Count == 0 ? 0 : completed.Sum() * 100 / completed.Count;
        }

        public static void RecalculateTherapyDataByPatient(int patientId, RecalculationTypes recalculationType, ref RecalculationErrorStatus status)
        {
            // An unknown patient is reported through status with nothing changed.
            if (Db.Scalar<int>("SELECT COUNT(*) FROM Patients WHERE PatientId = @patientId", new { patientId }) == 0)
            {
                status = RecalculationErrorStatus.PatientNotFound;
                return;
            }
            bool timeZone = recalculationType == RecalculationTypes.ResetTimeZoneOffsetForTherapyApplied;
            // Any type other than the time zone one takes the start-of-day hour.
            int value = timeZone ? new OfficeDataAccess().GetTzOffsetByPatient(patientId).TimeZoneOffset : new PatientDataAccess().GetPatientStartOfDayHour(patientId);
            // Only one of two fixed column names enters the SQL text.
            Db.Execute("UPDATE TherapyData SET " + (timeZone ? "TimeZoneOffsetApplied" : "StartOfDayHourApplied") + " = @value WHERE PatientId = @patientId",
                new { value, patientId });
            // Only rows of this type are marked; rows of the other type stay open.
            Db.Execute("UPDATE RecalculationQueue SET Completed = 1 WHERE PatientId = @patientId AND RecalculationType = @recalculationType",
                new { patientId, recalculationType });
            status = RecalculationErrorStatus.Success;
        }
    }
}
