/*
 * Writes entity settings as rows of level, entity id, key and value, letting a key conflict
 * replace the existing row.
 */
using System.Linq;
using Encore.DAL.Interface;
using Encore.DataContainers.Entity;

namespace Encore.DAL
{
    public class AppConfigDataAccess : IAppConfigDataAccess
    {
        public void SaveEntitySettings(EntitySettings entitySettings)
        {
            // Given a sequence, Dapper runs the statement once per element; settings that are
            // neither new nor modified are left out, so an empty or unchanged list writes nothing.
            Db.Execute("INSERT OR REPLACE INTO EntitySettings VALUES (@Level, @EntityId, @Key, @Value)",
                entitySettings.Where(entitySetting => entitySetting.IsNew || entitySetting.WasModified)
                    .Select(entitySetting => new { entitySetting.Level, entitySetting.EntityId, entitySetting.Definition.Key, entitySetting.Value }));
        }
    }
}
