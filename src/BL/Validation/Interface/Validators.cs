/*
 * Contracts for checking an office detail and a list of entity settings, each giving back the
 * failures it found as ValidationResults.
 */
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Validation.Interface
{
    public interface IOfficeDetailValidator
    {
        ValidationResults Validate(OfficeDetail officeDetail);
    }

    public interface IEntitySettingsValidator
    {
        ValidationResults Validate(EntitySettings entitySettings);
    }
}
