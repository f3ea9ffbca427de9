/*
 * Shapes of office data: OfficeDetail is what is read and updated, OfficeBrief is a list row whose
 * counts are text.
 */
namespace Encore.DataContainers.BusinessUnits
{
    public enum OfficeTypes
    {
        /// <summary>
        /// Stored in Offices as these numbers.
        /// </summary>
        DME = 1,
        SleepLab = 2
    }

    public enum OfficeStateFilter
    {
        /// <summary>
        /// QueryOfficeBriefs compares these numbers, so their order matters.
        /// </summary>
        ALL,
        REGISTERED,
        NOTREGISTERED
    }

    public class OfficeDetail
    {
        public int OfficeId { get; set; }
        public int CompanyId { get; set; }
        public string OfficeName { get; set; }
        public string ExternalID { get; set; }
        public TimeZone TimeZone { get; set; }
        public bool InTherapyDataRecalculationQueue { get; set; }
        public int TherapyRecalculationPercentageCompleted { get; set; }
    }

    public class OfficeBrief
    {
        public int OfficeId { get; set; }
        public string OfficeName { get; set; }
        /// <summary>
        /// Text, because the query casts the count.
        /// </summary>
        public string QuantityOfficeUsers { get; set; }
        public bool InTherapyDataRecalculationQueue { get; set; }
        public string TherapyRecalculationPercentageCompleted { get; set; }
    }

    public class Office
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public OfficeTypes Type { get; set; }
        public bool IsRegistered { get; set; }
    }
}
