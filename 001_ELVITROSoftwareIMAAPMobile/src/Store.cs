/*
 * Keeps app-wide static state: lists and dictionaries loaded from App.Database on first read and
 * cached in private fields, plus one shared name-to-id map that both lookup methods fill the first
 * time a key is asked for. ClearStoreSessionVariables empties that map and drops the cached route
 * risk list and master data, so the next property read reloads them. StringConstants, Components
 * and Config are left as they are.
 */
using System.Collections.Generic;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;

namespace ELVITRO.Software.IMAAPMobile
{
    public static class Store
    {
        public static List<string> Components { get; set; } = new List<string>();

        private static List<RouteRiskMaster> routeRiskMasters = null;
        public static List<RouteRiskMaster> RouteRiskMasters
        {
            // Null means not loaded: the first read stores the database result, and later reads
            // return the cached list until a clear sets it back to null.
            get { return routeRiskMasters == null ? routeRiskMasters = App.Database.GetRouteRiskMasters() : routeRiskMasters; }
        }

        private static Dictionary<string, string> stringConstants = null;
        public static Dictionary<string, string> StringConstants
        {
            get { return stringConstants ?? (stringConstants = App.Database.GetAllStringConstants()); }
            set { stringConstants = value; }
        }

        private static MobileMasterData masterData = null;
        public static MobileMasterData MasterData
        {
            get { return masterData ?? (masterData = App.Database.GetUserPrivilege()); }
        }
        public static AppConfig Config { get; set; } = new AppConfig();

        /// <summary>
        /// One cache serves both FromFormFieldInternalName and FromAppSettingKey, so a field name
        /// and a setting key with the same text share one entry.
        /// </summary>
        private static IDictionary<string, long?> nameIdMapping = new Dictionary<string, long?>();
        public static IDictionary<string, long?> NameIdMapping
        {
            get { return nameIdMapping; }
            set { nameIdMapping = value; }
        }

        public static void ClearStoreSessionVariables()
        {
            NameIdMapping.Clear();
            // Clears the list in place before dropping the reference, so a caller still holding
            // the old list sees it empty.
            routeRiskMasters?.Clear();

            routeRiskMasters = null;
            masterData = null;
        }

        public static long? FromFormFieldInternalName(string internalName)
        {
            if (!nameIdMapping.ContainsKey(internalName))
            {
                // A non-null result is read with internalName as its key, so it must contain that
                // key.
                var fieldIds = App.Database.GetFieldIds(new List<string> { internalName }, FormIds.All);
                if (fieldIds != null)
                {
                    nameIdMapping.Add(internalName, fieldIds[internalName]);
                }
                else
                {
                    // Null is cached too, so a name the lookup cannot resolve is not queried again
                    // until the map is cleared.
                    nameIdMapping.Add(internalName, null);
                    return null;
                }
            }

            return nameIdMapping[internalName];
        }

        public static long? FromAppSettingKey(string appSettingKey)
        {
            if (!nameIdMapping.ContainsKey(appSettingKey))
            {
                // .Result blocks the calling thread until the setting query finishes.
                var value = App.Database.GetApplicationSettingByKey(appSettingKey).Result;

                // For example, a stored value of "42" is cached and returned as 42, while a
                // non-numeric or null value is cached and returned as null.
                if (long.TryParse(value, out long id))
                {
                    nameIdMapping.Add(appSettingKey, id);
                    return id;
                }
                else
                {
                    nameIdMapping.Add(appSettingKey, null);
                    return null;
                }
            }
            return nameIdMapping[appSettingKey];
        }
    }
}
