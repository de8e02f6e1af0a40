using System;
using System.Configuration;
using FreeSql;

namespace ralnoTia.Common
{
    /// <summary>
    /// The single database handle, built on first use from the encrypted "mysql" connection
    /// string of the config file.
    /// </summary>
    public static class MySqlORM
    {
        private static readonly Lazy<FreeSqlClient> db = new Lazy<FreeSqlClient>(() =>
            new FreeSqlClient(Encrypt.StringDecrypt(ConfigurationManager.ConnectionStrings["mysql"].ToString())));

        public static FreeSqlClient DB => db.Value;
    }
}
