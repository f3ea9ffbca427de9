/*
 * Both validators collect failures rather than throw, so an empty ValidationResults means valid;
 * each failure uses its error name as both message and key.
 */
using Encore.BL.Validation.Interface;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Validation
{
    public class OfficeDetailValidator : IOfficeDetailValidator
    {
        public ValidationResults Validate(OfficeDetail officeDetail)
        {
            ValidationResults results = new ValidationResults();
            // A null or empty name fails, but a name of only spaces passes.
            if (string.IsNullOrEmpty(officeDetail.OfficeName))
            {
                results.AddResult(new ValidationResult("errOfficeNameRequired", officeDetail, "errOfficeNameRequired", null, null));
            }
            return results;
        }
    }

    public class EntitySettingsValidator : IEntitySettingsValidator
    {
        public ValidationResults Validate(EntitySettings entitySettings)
        {
            ValidationResults results = new ValidationResults();
            foreach (EntitySetting entitySetting in entitySettings)
            {
                int value;
                // A value that is not an integer, or lies outside the inclusive MinValue to
                // MaxValue, adds one result: against 0 to 23, "25" and "x" fail and "23" passes.
                // Definition is read only after the value parses.
                if (!int.TryParse(entitySetting.Value, out value) || value < entitySetting.Definition.MinValue || value > entitySetting.Definition.MaxValue)
                {
                    results.AddResult(new ValidationResult("errEntitySettingValueOutOfRange", entitySetting, "errEntitySettingValueOutOfRange", null, null));
                }
            }
            return results;
        }
    }
}
