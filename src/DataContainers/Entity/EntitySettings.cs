/*
 * Settings stored per level and entity under a key, with the allowed range carried in their
 * definition.
 */
using System.Collections.Generic;

namespace Encore.DataContainers.Entity
{
    public enum EntityHierarchyLevel
    {
        /// <summary>
        /// GetPatientStartOfDayHour lets the higher number win, so reordering these changes which
        /// level wins.
        /// </summary>
        APPLICATION,
        OFFICE,
        PATIENT
    }

    public class EntitySettingDefinition
    {
        public string Key { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
    }

    public class EntitySetting
    {
        public EntityHierarchyLevel Level { get; set; }
        public int EntityId { get; set; }
        public EntitySettingDefinition Definition { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// A setting with neither flag set is not written by AppConfigDataAccess.
        /// </summary>
        public bool IsNew { get; set; }
        public bool WasModified { get; set; }
    }

    public class EntitySettings : List<EntitySetting>
    {
    }
}
