/*
 * Keeps a static list of every DriverList row from the database. Rest replaces the whole list
 * through the setter, which locks only while swapping the reference, and readers get the current
 * list without locking.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Promotions;
using ralnoTia.Entity.User;
using static ralnoTia.Entity.Common.LanguageSystemKeys;

namespace ralnoTia.GlobalCache
{
    public static class DriverCache
    {
        private static object lockme = new object();
        private static List<DriverList> _Driver = new List<DriverList>();
        public static List<DriverList> Driver
        {
            get
            {
                return _Driver;
            }
            set
            {
                lock (lockme)
                {
                    _Driver = value;
                }
            }
        }
        public static void Rest()
        {
            // No ordering is applied, so list order is whatever the query returns.
            Driver = MySqlORM.DB.Select<DriverList>().ToList();


        }
    }
}
