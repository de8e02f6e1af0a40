/*
 * InitCache calls Rest on all six caches in three groups: settings first, then menus, then common
 * data. Each group also has its own public method, so one group can be reloaded without the
 * others.
 */
using ralnoTia.GlobalCache;

namespace ralnoTia.Common
{
    /// <summary>
    /// Reloads the global caches from the database.
    /// </summary>
    public static class InitCacheList
    {
        public static void InitCache()
        {
            InitSetting();
            InitMenus();
            InitCommon();
        }

        public static void InitMenus()
        {
            MenuListCache.Rest();
        }

        public static void InitSetting()
        {
            SettingListCache.Rest();
            SystemCache.Rest();
        }

        public static void InitCommon()
        {
            CommonCache.Rest();
            OperatorCache.Rest();
            DriverCache.Rest();
        }
    }
}
