/*
 * Keeps the operator users in one static list that Rest refills from the database. The setter
 * swaps the reference under a lock, while reads skip it.
 */
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.User;

namespace ralnoTia.GlobalCache
{
    public static class OperatorCache
    {
        private static object lockme = new object();

        private static List<UserList> _Operator = new List<UserList>();

        /// <summary>
        /// 操作员缓存
        /// </summary>
        public static List<UserList> Operator
        { 
            get { return _Operator; }
            set
            {
                lock(lockme)
                {
                    _Operator = value;
                }
            }
        }


        public static void Rest()
        {         
            // Loads every row with no filter or ordering, so list order is whatever the database
            // returns.
            Operator = MySqlORM.DB.Select<UserList>().ToList();
        }
    }
}
