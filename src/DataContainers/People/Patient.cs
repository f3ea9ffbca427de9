/*
 * Patient data and its name check, with people referred to through Person ids.
 */
using Encore.DataContainers.BusinessUnits;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.DataContainers.People
{
    public enum UserStatus
    {
        Active = 1,
        Inactive = 2
    }

    public class Person
    {
        public int Id { get; set; }
    }

    public class UserPersonProfile
    {
        /// <summary>
        /// Only Id is read when a patient is saved.
        /// </summary>
        public Person AssociatedPerson { get; set; }
    }

    public class PatientDemographics
    {
        /// <summary>
        /// Column names differ in case; Dapper still fills these.
        /// </summary>
        public int SleepDoctorID { get; set; }
        public int PcpID { get; set; }
        public int ClinicianID { get; set; }
    }

    public class Patient
    {
        public int PatientID { get; set; }
        public Person AssociatedPerson { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Only Id is read when the patient is saved.
        /// </summary>
        public Office DmeOffice { get; set; }
        public UserPersonProfile SleepDoc { get; set; }
        public UserPersonProfile Pcp { get; set; }
        public UserPersonProfile PrimaryClinician { get; set; }

        /// <summary>
        /// Each empty or null name adds one result, first name before last name, so a patient with
        /// neither gives two.
        /// </summary>
        public ValidationResults Validate()
        {
            ValidationResults results = new ValidationResults();
            if (string.IsNullOrEmpty(FirstName))
            {
                results.AddResult(new ValidationResult("errPatientFirstNameRequired", this, "errPatientFirstNameRequired", null, null));
            }
            if (string.IsNullOrEmpty(LastName))
            {
                results.AddResult(new ValidationResult("errPatientLastNameRequired", this, "errPatientLastNameRequired", null, null));
            }
            return results;
        }
    }
}
