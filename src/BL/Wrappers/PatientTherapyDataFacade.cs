using Encore.DAL;

namespace Encore.BL.Wrappers
{
    public class PatientTherapyDataFacade
    {
        public static PatientTherapyDataFacade Factory()
        {
            return new PatientTherapyDataFacade();
        }

        // A session counts on its date under the applied offset, a day starting at the applied start-of-day hour.
        public void UpdateAllPatientSummarizedData(int patientId)
        {
            Db.Execute("DELETE FROM PatientSummarizedData WHERE PatientId = @patientId;"
                + " INSERT INTO PatientSummarizedData (PatientId, TherapyDate, UsageMinutes)"
                + " SELECT PatientId, date(SessionStart, (TimeZoneOffsetApplied - StartOfDayHourApplied * 60) || ' minutes'), SUM(UsageMinutes)"
                + " FROM TherapyData WHERE PatientId = @patientId GROUP BY 2",
                new { patientId });
        }
    }
}
