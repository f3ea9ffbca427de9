namespace Encore.DataContainers
{
    // Each value is the Id of its row in TimeZones.
    public enum TimeZone
    {
        Eastern = 1,
        Central = 2,
        Mountain = 3,
        Arizona = 4,
        Pacific = 5
    }

    public class EncoreTimeZone
    {
        public int Id { get; set; }
        // Minutes from UTC.
        public int TimeZoneOffset { get; set; }
    }
}
