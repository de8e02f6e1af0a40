/*
 * Checks that a first start of DatabaseService.InitializeDatabaseIfNeeded rebuilds the dropped
 * MySQL database, and that a second start keeps rows added in between without repeating the seed
 * rows. It also checks that Encrypt.StringDecrypt throws on a changed value. Both tests use the
 * encrypted "mysql" connection string from configuration.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using MySql.Data.MySqlClient;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.Service;
using Xunit;

/// <summary>
/// DataTests drop the program's database, so they run alone, after the parallel test classes.
/// </summary>
[CollectionDefinition("Database", DisableParallelization = true)]
public class DatabaseCollection { }

[Collection("Database")]
public class DataTests
{
    /// <summary>
    /// The configured value is Base64 ciphertext: the first test decrypts it before use, and the
    /// second changes its bytes directly.
    /// </summary>
    private static readonly string Connection = ConfigurationManager.ConnectionStrings["mysql"].ToString();

    [Fact]
    public void FirstStart_CreatesDatabaseFromScript_SecondStartKeepsIt()
    {
        var server = new MySqlConnectionStringBuilder(Encrypt.StringDecrypt(Connection));
        string database = server.Database;
        // Clearing Database lets the connection open on the server alone, so the database it names
        // can be dropped.
        server.Database = "";
        using (var conn = new MySqlConnection(server.ConnectionString))
        {
            conn.Open();
            new MySqlCommand("DROP DATABASE IF EXISTS `" + database + "`", conn).ExecuteNonQuery();
        }

        new DatabaseService().InitializeDatabaseIfNeeded();
        Assert.NotNull(MySqlORM.DB.Select<UserList>().Where(u => u.Pin == ServerFixture.Pin).ToOne());
        // Exactly one SettingTickets row shows the script's seed ran once.
        Assert.Equal(1, MySqlORM.DB.Select<SettingTickets>().Count());

        MySqlORM.DB.GetRepository<PlatformLists>().Insert(new PlatformLists { Name = "kept" });
        new DatabaseService().InitializeDatabaseIfNeeded();
        Assert.True(MySqlORM.DB.Select<PlatformLists>().Where(p => p.Name == "kept").Any());
        // Still one row after the second start, so the script did not seed again, and the "kept"
        // row shows nothing was dropped.
        Assert.Equal(1, MySqlORM.DB.Select<SettingTickets>().Count());
    }

    [Fact]
    public void StringDecrypt_RefusesValueThatIsNotItsOwn()
    {
        byte[] value = Convert.FromBase64String(Connection);
        // Flipping one bit of byte 20 requires the decoded value to be longer than 20 bytes.
        // Decryption must then throw rather than return altered text.
        value[20] ^= 1;
        Assert.Throws<CryptographicException>(() => Encrypt.StringDecrypt(Convert.ToBase64String(value)));
    }
}
