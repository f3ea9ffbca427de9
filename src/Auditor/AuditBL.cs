/*
 * Appends one Audit row per call, timestamped by SQLite's CURRENT_TIMESTAMP in UTC, and joins the
 * thread's open DALTransaction when there is one.
 */
using Encore.DAL;

namespace Encore.Auditor
{
    public enum UserAction
    {
        UpdateOffice = 1,
        UpdatePatient = 2
    }

    public static class AuditBL
    {
        public static void LogAudit(UserAction userAction, int companyId, int officeId, int userId, int patientId, string description)
        {
            Db.Execute("INSERT INTO Audit VALUES (@userAction, @companyId, @officeId, @userId, @patientId, @description, CURRENT_TIMESTAMP)",
                new { userAction, companyId, officeId, userId, patientId, description });
        }
    }
}
