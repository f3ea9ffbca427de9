// Stand-in for Microsoft.Practices.EnterpriseLibrary.Validation, which no registry here serves:
// only the members that the business layer calls, written from those calls.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Validation
{
    public class ValidationResult
    {
        /// <summary>
        /// This stub drops target, tag and validator; the library keeps them as Target, Tag and
        /// Validator.
        /// </summary>
        public ValidationResult(string message, object target, string key, string tag, object validator)
        {
            Message = message;
            Key = key;
        }

        public string Message { get; private set; }

        public string Key { get; private set; }
    }

    public class ValidationResults : IEnumerable<ValidationResult>
    {
        private List<ValidationResult> results = new List<ValidationResult>();

        public bool IsValid
        {
            get { return results.Count == 0; }
        }

        public void AddResult(ValidationResult result)
        {
            results.Add(result);
        }

        public void AddAllResults(IEnumerable<ValidationResult> sourceResults)
        {
            results.AddRange(sourceResults);
        }

        public IEnumerator<ValidationResult> GetEnumerator()
        {
            return results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
