CREATE TABLE IF NOT EXISTS TimeZones (Id INTEGER PRIMARY KEY, Name, TimeZoneOffset);
CREATE TABLE IF NOT EXISTS Offices (OfficeId INTEGER PRIMARY KEY, CompanyId, OfficeName, ExternalID, OfficeType, TimeZone, IsRegistered, Logo);
CREATE TABLE IF NOT EXISTS Users (PersonId INTEGER PRIMARY KEY, OfficeId, UserStatus);
CREATE TABLE IF NOT EXISTS Patients (PatientId INTEGER PRIMARY KEY, PersonId, FirstName, LastName, OfficeId, SleepDoctorId, PcpId, ClinicianId);
CREATE TABLE IF NOT EXISTS PatientUsers (PatientPersonId, UserPersonId);
CREATE TABLE IF NOT EXISTS EntitySettings (Level, EntityId, SettingKey, Value, PRIMARY KEY (Level, EntityId, SettingKey));
CREATE TABLE IF NOT EXISTS RecalculationQueue (PatientId, RecalculationType, Completed);
CREATE TABLE IF NOT EXISTS TherapyData (PatientId, SessionStart, UsageMinutes, TimeZoneOffsetApplied, StartOfDayHourApplied);
CREATE TABLE IF NOT EXISTS PatientSummarizedData (PatientId, TherapyDate, UsageMinutes);
CREATE TABLE IF NOT EXISTS Audit (UserAction, CompanyId, OfficeId, UserId, PatientId, Description, LoggedAt);

INSERT OR IGNORE INTO TimeZones VALUES
    (1, 'Eastern', -300), (2, 'Central', -360), (3, 'Mountain', -420), (4, 'Arizona', -420), (5, 'Pacific', -480);

-- The APPLICATION-level (0) StartOfDayHour is the fallback for every office and patient.
INSERT OR IGNORE INTO EntitySettings VALUES (0, 0, 'StartOfDayHour', '12');
