/*
 * Holds process-wide system settings. These are a server setup object behind an unlocked
 * auto-property and the order-type list. Rest reloads that list from the database sorted by Sort
 * then Id, and the property setter swaps it under this class's own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity;
using ralnoTia.Entity.SystemSetting;

namespace ralnoTia.GlobalCache
{
    public static class SystemCache
    {
        /// <summary>
        /// This lock is separate from SettingListCache's lock, so swaps here never wait on those.
        /// </summary>
        private static object lockme = new object();

        /// <summary>
        /// 服务器设置
        /// </summary>
        public static ServiceSetup ServiceSetup { get; set; }

        /// <summary>
        /// Public field that starts empty, and assigning it directly skips the lock taken by the
        /// property setter.
        /// </summary>
        public static List<SystemOrderType> _SystemOrderType = new List<SystemOrderType>();
        public static List<ralnoTia.Entity.SystemSetting.SystemOrderType> SystemOrderType
        {
            get
            {
                return _SystemOrderType;
            }
            set
            {
                lock (lockme)
                {
                    _SystemOrderType = value;
                }
            }
        }

        public static void Rest()
        {
            // Replaces the order-type list reference in one assignment and leaves ServiceSetup
            // untouched.
            SystemOrderType = MySqlORM.DB.Select<SystemOrderType>()
                                    .OrderBy(s => s.Sort)
                                    .OrderBy(s => s.Id)
                                    .ToList();
        }
    }
}
