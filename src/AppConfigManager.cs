/*
 * Validates a set of entity settings and, when validation passes, saves them through the injected
 * app-config data access. It refuses any save that would add or modify an application-level
 * setting. Both collaborators are resolved from the DI container when an instance is created.
 */
using System;
using System.Linq;
using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DataContainers.Entity;
using Encore.DI;
using Encore.Exception;
using Encore.Utilities;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Wrappers
{
    public class AppConfigManager
    {
        private IEntitySettingsValidator entitySettingsValidator = (IEntitySettingsValidator)DIContext.GetObject("EntitySettingsValidator");
        private IAppConfigDataAccess iacda = (IAppConfigDataAccess)DIContext.GetObject("AppConfigDataAccess");

        public ValidationResults SaveEntitySettings(EntitySettings entitySettingsToSave)
        {
            ValidationResults results = entitySettingsValidator.Validate(entitySettingsToSave);

            if (results.IsValid)
            {
                // Do not allow an application level EntitySetting to be declared as dirty, either IsNew or WasModified.
                // These cannot be reset. These are the fallback settings for all others, and must be maintained.
                var changedApplicationLevelSettingItems = entitySettingsToSave.Where(entitySetting => entitySetting.Level == EntityHierarchyLevel.APPLICATION
                                                                                                      && (entitySetting.IsNew || entitySetting.WasModified));
                // Count() runs the Where filter here, and a single new or modified
                // APPLICATION-level entry aborts the whole save, so nothing from the batch is
                // written.
                if (changedApplicationLevelSettingItems.Count() > 0)
                {
                    // The exception's parameter name is set to the full type name of the first
                    // offending setting's Definition, which identifies the setting that blocked
                    // the save.
                    string entityDefinitionKey = changedApplicationLevelSettingItems.First().Definition.GetType().FullName;
                    throw new ArgumentException("Cannot reset Application level settings. " 
                        + "These are the fallback settings for all others, and must be maintained.",
                        entityDefinitionKey);
                }

                iacda.SaveEntitySettings(entitySettingsToSave);
            }

            // Invalid results are returned without saving and without throwing, so callers must
            // check IsValid.
            return results;
        }
    }
}
