/*
 * Prepares the MySQL schema at startup and applies embedded SQL migration scripts. DatabaseService
 * reads the configured connection string, splits out the database name, and keeps a server-level
 * connection string. With it, it checks whether the schema exists, creates it, and runs one init
 * script when the schema is missing or has no tables. It then hands off to DataUpdateService,
 * which connects with the full string and runs each pending embedded script in file-name date
 * order. Every outcome is recorded in the migration_updates table, and scripts recorded as
 * Executed are passed over on later runs.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MySql.Data.MySqlClient;
using System.Windows;
using System.Text.RegularExpressions;

namespace ralnoTia.Service
{
    public class DatabaseService
    {
        /// <summary>
        /// Connection string with the Database entry removed, so opening it connects to the server
        /// without selecting a schema; this lets the schema be checked and created before it
        /// exists.
        /// </summary>
        private readonly string connStr;
        /// <summary>
        /// Schema name taken from the Database entry; it is quoted with backticks when used as an
        /// identifier and passed as a parameter when compared.
        /// </summary>
        private readonly string databaseName;

        /// <summary>
        /// Parsing happens once here, so a configured string without a Database entry makes
        /// construction throw InvalidOperationException.
        /// </summary>
        public DatabaseService()
        {
            var (connString, dbName) = GetConnectionStringAndDatabaseName();
            connStr = connString;
            databaseName = dbName;
        }

        private (string, string) GetConnectionStringAndDatabaseName()
        {
            // Reads the "mysql" entry and passes it through Common.Encrypt.StringDecrypt; both
            // parsing steps below work on that result.
            string connString = ConfigurationManager.ConnectionStrings["mysql"].ToString();

            string decryptConn = Common.Encrypt.StringDecrypt(connString);

            string dbName = ExtractDatabaseName(decryptConn);

            string connectionStringWithoutDb = RemoveDatabaseFromConnectionString(decryptConn);

            return (connectionStringWithoutDb, dbName);
        }

        private string ExtractDatabaseName(string connectionString)
        {
            // Look for Database=dbname, with or without quotes
            string pattern = @"Database=[']?(?<dbname>[^;']+)[']?";
            // Case-insensitive, and the first match wins: "Server=h;Database='shop';Uid=u" yields
            // "shop"; the captured name cannot contain ';' or a single quote.
            Match match = Regex.Match(connectionString, pattern, RegexOptions.IgnoreCase);

            // If found, return the database name
            if (match.Success)
            {
                return match.Groups["dbname"].Value;
            }

            throw new InvalidOperationException("Database name not found in connection string");
        }

        private string RemoveDatabaseFromConnectionString(string connectionString)
        {
            // Remove Database=dbname, with or without quotes, and a following semicolon
            string pattern = @"Database=[']?[^;']+[']?;?";
            // For "Server=h;Database=shop;Uid=u" the match "Database=shop;" is removed, giving
            // "Server=h;Uid=u"; when Database comes last, "Server=h;Database=shop" becomes
            // "Server=h;" and the trim below drops the trailing ';'.
            string connectionStringWithoutDb = Regex.Replace(connectionString, pattern, "", RegexOptions.IgnoreCase);

            // Clean up any duplicate semicolons or leading/trailing semicolons
            connectionStringWithoutDb = connectionStringWithoutDb.Replace(";;", ";").Trim(';');

            return connectionStringWithoutDb;
        }



        /// <summary>
        /// Works on one server-level connection: the schema is created and filled from the init
        /// script only when DatabaseExistsAndHasTables reports false, and embedded migrations run
        /// afterwards in both cases.
        /// </summary>
        public void InitializeDatabaseIfNeeded()
        {
            using (MySqlConnection conn = new MySqlConnection(connStr))
            {
                conn.Open();

                if (!DatabaseExistsAndHasTables(conn))
                {
                    MessageBoxResult   result = MessageBox.Show("The database is currently empty. The system will initialize the database now.\n\nPlease click 'OK' to proceed with the database setup.", "Database Initialization Required", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);

                    CreateDatabaseIfNotExists(conn);
                    // connStr selects no database, so USE points this connection at the schema
                    // before the init script runs; doubling backticks keeps the name inside a
                    // single quoted identifier.
                    using (var useDbCommand = new MySqlCommand($"USE `{databaseName.Replace("`", "``")}`", conn))
                    {
                        useDbCommand.ExecuteNonQuery();
                    }
                    ExecuteInitializationScript(conn);

                }

                RunDataUpdate();

            }
        }

        /// <summary>
        /// Two checks in order: the schema must appear in INFORMATION_SCHEMA.SCHEMATA, then it must
        /// hold at least one table; an existing but empty schema also returns false, which triggers
        /// initialization.
        /// </summary>
        public bool DatabaseExistsAndHasTables(MySqlConnection conn)
        {
            using (MySqlCommand command = new MySqlCommand("SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @databaseName", conn))
            {
                command.Parameters.AddWithValue("@databaseName", databaseName);
                // ExecuteScalar gives null when no row matches, meaning the schema is absent.
                if (command.ExecuteScalar() == null)
                {
                    return false;
                }
            }

            using (MySqlCommand command = new MySqlCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = @databaseName", conn))
            {
                command.Parameters.AddWithValue("@databaseName", databaseName);
                int tableCount = Convert.ToInt32(command.ExecuteScalar());
                return tableCount > 0;
            }
        }

        private void CreateDatabaseIfNotExists(MySqlConnection conn)
        {
            // IF NOT EXISTS makes this harmless when the schema already exists but has no tables.
            using (MySqlCommand command = new MySqlCommand($"CREATE DATABASE IF NOT EXISTS `{databaseName.Replace("`", "``")}`", conn))
            {
                command.ExecuteNonQuery();
            }
        }

        private void ExecuteInitializationScript(MySqlConnection conn)
        {
            var assembly = Assembly.GetExecutingAssembly();
            string[] resourceNames = assembly.GetManifestResourceNames();

            // Look specifically for the SQL script within the 'init' folder.
            string scriptResourceName = resourceNames.Where(resource => resource.StartsWith("selmeRia.Migrations.init") && resource.EndsWith(".sql")).SingleOrDefault();

            // SingleOrDefault yields null when no resource matches, handled here, and throws
            // InvalidOperationException when more than one init .sql resource matches.
            if (scriptResourceName == null)
            {
                throw new FileNotFoundException($"No SQL script found in the embedded 'init' folder.");
            }

            string scriptContent = GetScriptContent(scriptResourceName);

            // Unlike the migrations, the whole init script is sent as one command text rather than
            // being split at semicolons.
            using (MySqlCommand command = new MySqlCommand(scriptContent, conn))
            {
                command.ExecuteNonQuery();
            }
        }

        private string GetScriptContent(string resourceName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                // A null stream means the name is not an embedded resource; this is reported as
                // FileNotFoundException.
                if (stream == null)
                    throw new FileNotFoundException($"Resource {resourceName} not found.");

                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Public entry point that runs only the migration step, without the schema checks of
        /// InitializeDatabaseIfNeeded.
        /// </summary>
        public void UpdateDatabase()
        {
            RunDataUpdate();
        }

        private void RunDataUpdate()
        {
            // The Migrations folder path is handed to DataUpdateService, which stores it; the
            // scripts themselves are read from embedded resources.
            string migrationsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Migrations");
            var updateService = new DataUpdateService(migrationsPath);
            updateService.Start();
        }

        private void EnsureMigrationUpdatesTableExists(MySqlConnection connection)
        {
            string createTableSql = @"
                CREATE TABLE IF NOT EXISTS migration_updates (
                    Id INT AUTO_INCREMENT PRIMARY KEY,
                    ScriptName VARCHAR(255) NOT NULL,
                    AppliedOn DATETIME NOT NULL,
                    Status VARCHAR(20) NOT NULL,
                    Logs TEXT
                );";

            using (var command = new MySqlCommand(createTableSql, connection))
            {
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Applies embedded migration scripts over a connection that includes the configured database,
    /// with migration_updates as the record of what has run. Only rows with Status 'Executed' count
    /// as done, so a script recorded as 'Skipped' is tried again on the next Start and gains
    /// another row each time.
    /// </summary>
    public class DataUpdateService
    {
        private readonly string _migrationsPath;
        /// <summary>
        /// Names of scripts that failed during the current Start; the list is cleared at its
        /// beginning and returned by reference, so a caller holding it sees it reset by a later
        /// Start.
        /// </summary>
        private List<string> _skippedScripts;

        public DataUpdateService(string migrationsPath)
        {
            _migrationsPath = migrationsPath;
            _skippedScripts = new List<string>();
        }
        /// <summary>
        /// Same discovery and filtering as Start, but nothing is executed; it still creates
        /// migration_updates if missing, and it returns short file names rather than full resource
        /// names.
        /// </summary>
        public List<string> GetScriptsToExecute()
        {

            string connectionString = GetConnectionString();
            using (var connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                Ensuremigration_updatesTableExists(connection);
                var executedScripts = GetExecutedScripts(connection);

                var assembly = Assembly.GetExecutingAssembly();
                // Resources under the migrations prefix that end in .sql, excluding any name
                // containing ".init.", ordered by the date prefix of the file name.
                var sqlResources = assembly.GetManifestResourceNames()
                    .Where(resource => resource.StartsWith("selmeRia.Migrations.")  && !resource.Contains(".init.") && resource.EndsWith(".sql"))
                    .OrderBy(resource => GetDateFromFileName(resource));

                Console.WriteLine("Embedded SQL Resources Found:");

                // Loop through each resource and print its name
                foreach (var sqlResource in sqlResources)
                {
                    Console.WriteLine(sqlResource); // Print the resource name
                }

                // sqlResources is a deferred query, so this enumeration reads and sorts the
                // manifest names again; the comparison uses the short file name because that is
                // what migration_updates stores.
                var scriptsToExecute = sqlResources
                    .Where(resource => !executedScripts.Contains(GetFileNameFromResource(resource)))
                    .Select(resource => GetFileNameFromResource(resource))
                    .ToList();

                return scriptsToExecute;
            }
        }
        /// <summary>
        /// Returns (true, empty list) when no script failed, otherwise false and the names recorded
        /// as Skipped. Scripts run one by one on a single connection and each is recorded right
        /// after it finishes, so a later failure leaves earlier records in place.
        /// </summary>
        public (bool, List<string>) Start()
        {
            _skippedScripts.Clear();
            string connectionString = GetConnectionString();
            using (var connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                Ensuremigration_updatesTableExists(connection);

                var executedScripts = GetExecutedScripts(connection);

                var assembly = Assembly.GetExecutingAssembly();
                var sqlResources = assembly.GetManifestResourceNames()
                    .Where(resource => resource.StartsWith("selmeRia.Migrations.") && !resource.Contains(".init.") && resource.EndsWith(".sql"))
                    .OrderBy(resource => GetDateFromFileName(resource));

                foreach (var sqlResource in sqlResources)
                {
                    var scriptName = GetFileNameFromResource(sqlResource);
                    // Matching is exact and case-sensitive on the short file name.
                    if (executedScripts.Contains(scriptName))
                    {
                        Console.WriteLine($"Skipping already executed script: {scriptName}");
                        continue;
                    }

                    try
                    {
                        var scriptContent = GetScriptContent(sqlResource);
                        // Statement errors other than the non-critical codes are rethrown, so such a
                        // script is not recorded as Executed.
                        ExecuteScriptContent(connection, scriptContent, scriptName);
                        RecordScriptExecution(connection, scriptName);
                        Console.WriteLine($"Successfully executed script: {scriptName}");
                    }
                    catch (MySqlException ex)
                    {
                        // Errors that escape ExecuteScriptContent get here, such as a failing
                        // statement or a failure while recording.
                        HandleScriptExecutionError(ex, connection, scriptName);
                    }
                    catch (System.Exception ex)
                    {
                        // Non-MySQL failures, such as a missing resource stream, are handled as
                        // critical: the script is listed, logged and recorded as Skipped.
                        _skippedScripts.Add(scriptName);
                        string errorMessage = $"Error executing script {scriptName}: {ex.Message}";
                        LogError(errorMessage);
                        RecordSkippedScript(connection, scriptName, errorMessage);
                    }
                }
            }
            return (_skippedScripts.Count == 0, _skippedScripts);
        }
        /// <summary>
        /// MySQL error numbers that ExecuteScriptContent tolerates per statement and that
        /// HandleScriptExecutionError treats as success.
        /// </summary>
        private static readonly int[] nonCriticalErrors = { 1050, 1054, 1060, 1061, 1062 };
        private void ExecuteScriptContent(MySqlConnection connection, string scriptContent, string scriptName)
        {
            // Splits at every ';' and runs the pieces in order on the shared connection, dropping
            // whitespace-only pieces: "CREATE TABLE a(x INT);\n;INSERT INTO a VALUES(1);" yields
            // "CREATE TABLE a(x INT)", "\n" and "INSERT INTO a VALUES(1)", and only the first and
            // last run.
            var commands = scriptContent.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var command in commands)
            {
                var trimmedCommand = command.Trim();
                if (!string.IsNullOrEmpty(trimmedCommand))
                {
                    try
                    {
                        using (var cmd = new MySqlCommand(trimmedCommand, connection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (MySqlException ex)
                    {
                        // Every statement error is logged as a warning with its statement text
                        // before the rethrow decision, so critical failures also appear in the
                        // warnings log.
                        LogWarning($"Error executing command in script {scriptName}: {ex.Message}");
                        LogWarning($"Problematic command: {trimmedCommand}");
                        // throw; keeps the original exception, which Start passes to
                        // HandleScriptExecutionError; no transaction is opened here, so statements
                        // that already ran are not rolled back by this code.
                        if (!nonCriticalErrors.Contains(ex.Number))
                            throw;
                        // Continue executing the rest of the script after a non-critical error
                    }
                }
            }
        }
        /// <summary>
        /// A non-critical number marks the script Executed anyway; any other number lists the
        /// script as skipped, logs it and inserts a Skipped row. An exception from those inserts
        /// leaves Start, because this runs inside Start's catch block.
        /// </summary>
        private void HandleScriptExecutionError(MySqlException ex, MySqlConnection connection, string scriptName)
        {
            if (nonCriticalErrors.Contains(ex.Number))
            {
                LogWarning($"Non-critical error in script {scriptName}: {ex.Message}");
                RecordScriptExecution(connection, scriptName);
            }
            else
            {
                _skippedScripts.Add(scriptName);
                string errorMessage = $"Error executing script {scriptName}: {ex.Message}";
                LogError(errorMessage);
                RecordSkippedScript(connection, scriptName, errorMessage);
            }
        }
        private string GetFileNameFromResource(string resourceName)
        {
            // A name without dots is returned unchanged; extra dots in the file name cut it short,
            // so "selmeRia.Migrations.v1.2.sql" gives "2.sql".
            var parts = resourceName.Split('.');
            // Keeps the last two dot-separated parts: "selmeRia.Migrations.20240101_add.sql" gives
            // "20240101_add.sql".
            return parts.Length > 1 ? string.Join(".", parts.Skip(parts.Length - 2)) : resourceName;
        }
        private string GetScriptContent(string resourceName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new FileNotFoundException($"Resource {resourceName} not found.");

                // StreamReader detects the encoding from a byte-order mark and otherwise reads
                // UTF-8.
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }



        private void ExecuteScript(MySqlConnection connection, string scriptPath)
        {
            string scriptContent = File.ReadAllText(scriptPath);
            var commands = scriptContent.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var command in commands)
            {
                var trimmedCommand = command.Trim();
                if (!string.IsNullOrEmpty(trimmedCommand))
                {
                    try
                    {
                        using (var cmd = new MySqlCommand(trimmedCommand, connection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (MySqlException ex)
                    {
                        LogWarning($"Error executing command in script {GetFileNameFromResource(scriptPath)}: {ex.Message}");
                        LogWarning($"Problematic command: {trimmedCommand}");
                        // Continue executing the rest of the script
                    }
                }
            }
        }

        private void RecordScriptExecution(MySqlConnection connection, string scriptName)
        {
            // AppliedOn uses local time from DateTime.Now, and Logs stays NULL for executed
            // scripts.
            string insertSql = "INSERT INTO migration_updates (ScriptName, AppliedOn, Status) VALUES (@ScriptName, @AppliedOn, 'Executed')";
            using (var command = new MySqlCommand(insertSql, connection))
            {
                command.Parameters.AddWithValue("@ScriptName", scriptName);
                command.Parameters.AddWithValue("@AppliedOn", DateTime.Now);
                command.ExecuteNonQuery();
            }
        }

        private void RecordSkippedScript(MySqlConnection connection, string scriptName, string errorMessage)
        {
            string insertSql = "INSERT INTO migration_updates (ScriptName, AppliedOn, Status, Logs) VALUES (@ScriptName, @AppliedOn, 'Skipped', @Logs)";
            using (var command = new MySqlCommand(insertSql, connection))
            {
                command.Parameters.AddWithValue("@ScriptName", scriptName);
                command.Parameters.AddWithValue("@AppliedOn", DateTime.Now);
                command.Parameters.AddWithValue("@Logs", errorMessage);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Called before every read of migration_updates, so a fresh schema gets the table on first
        /// use.
        /// </summary>
        private void Ensuremigration_updatesTableExists(MySqlConnection connection)
        {
            string createTableSql = @"
                CREATE TABLE IF NOT EXISTS migration_updates (
                    Id INT AUTO_INCREMENT PRIMARY KEY,
                    ScriptName VARCHAR(255) NOT NULL,
                    AppliedOn DATETIME NOT NULL,
                    Status VARCHAR(20) NOT NULL,
                    Logs TEXT
                );";

            using (var command = new MySqlCommand(createTableSql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        private List<string> GetExecutedScripts(MySqlConnection connection)
        {
            var executedScripts = new List<string>();
            // Only 'Executed' rows count; repeated rows for the same name are harmless because the
            // list is only used for membership checks.
            string selectSql = "SELECT ScriptName FROM migration_updates WHERE Status = 'Executed'";
            using (var command = new MySqlCommand(selectSql, connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    executedScripts.Add(reader.GetString(0));
                }
            }
            return executedScripts;
        }
        private string GetConnectionString()
        {
            // Unlike DatabaseService, this keeps the Database entry, so migration commands and
            // migration_updates use the configured schema.
            string connString = ConfigurationManager.ConnectionStrings["mysql"].ToString();

            string decryptConn = Common.Encrypt.StringDecrypt(connString);

            return decryptConn;
        }
        private void LogError(string message)
        {
            // Appends a timestamped line to DataUpdateErrors.log in the application base
            // directory, creating the file if it is absent, then echoes the message to the
            // console.
            string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataUpdateErrors.log");
            using (StreamWriter writer = File.AppendText(logPath))
            {
                writer.WriteLine($"{DateTime.Now}: {message}");
            }
            Console.WriteLine($"Error: {message}");
        }

        private void LogWarning(string message)
        {
            // Same as LogError, but writes to DataUpdateWarnings.log.
            string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataUpdateWarnings.log");
            using (StreamWriter writer = File.AppendText(logPath))
            {
                writer.WriteLine($"{DateTime.Now}: {message}");
            }
            Console.WriteLine($"Warning: {message}");
        }

        private System.DateTime GetDateFromFileName(string filePath)
        {

            // Sort key for migrations: "selmeRia.Migrations.20240101_add.sql" becomes
            // "20240101_add.sql", then "20240101_add", then "20240101", which is parsed exactly as
            // yyyyMMdd to 1 January 2024.
            string fileName = Path.GetFileNameWithoutExtension(GetFileNameFromResource(filePath));

            var parts = fileName.Split('_');
            var datePart = parts[0]; // The first part of the file name is expected to be the date

            if (DateTime.TryParseExact(datePart, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out DateTime date))
            {
                return date;
            }
            else
            {

                // Prefixes that do not parse, such as "init_x", fall back to MinValue and sort
                // first; ties keep manifest order because OrderBy is stable.
                return DateTime.MinValue;
            }
        }



    }
}
