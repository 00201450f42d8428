// Stand-in for the maker's IDEA.Databases.Backup: backs up and restores a database with the
// MariaDB/MySQL client tools (mysqldump, mysql).
using System;
using System.Diagnostics;
using System.IO;

namespace IDEA.Databases.Backup
{
    public class DatabaseBackupOptions
    {
        public DatabaseBackupOptions(bool routines, bool triggers, bool events, bool singleTransaction)
        {
            Routines = routines;
            Triggers = triggers;
            Events = events;
            SingleTransaction = singleTransaction;
        }

        public bool Routines { get; }
        public bool Triggers { get; }
        public bool Events { get; }
        public bool SingleTransaction { get; }
    }

    public static class SQLUtilities
    {
        /// <summary>
        /// Dumps the database with the client's default login. The dump names the database, so a
        /// restore recognises its schema.
        /// </summary>
        public static void Backup(string dbName, string path, DatabaseBackupOptions options)
        {
            var info = new ProcessStartInfo("mysqldump") { ArgumentList = { "--databases", dbName, $"--result-file={path}" } };
            info.ArgumentList.Add(options.Routines ? "--routines" : "--skip-routines");
            info.ArgumentList.Add(options.Triggers ? "--triggers" : "--skip-triggers");
            info.ArgumentList.Add(options.Events ? "--events" : "--skip-events");
            if (options.SingleTransaction)
            {
                info.ArgumentList.Add("--single-transaction");
            }
            Run(info, null, null, true);
        }

        /// <summary>
        /// Runs the dump inside dbName: its own CREATE DATABASE and USE lines are left out.
        /// </summary>
        public static void Restore(string user, string pass, string dbName, string path, bool createNoWindow)
        {
            Run(MySql(user, dbName), pass, input =>
            {
                foreach (var line in File.ReadLines(path))
                {
                    if (!line.StartsWith("CREATE DATABASE", StringComparison.OrdinalIgnoreCase) && !line.StartsWith("USE ", StringComparison.OrdinalIgnoreCase))
                    {
                        input.WriteLine(line);
                    }
                }
            }, createNoWindow);
        }

        public static void RunMySqlProcess(string user, string pass, string dbName, string sql, bool createNoWindow)
        {
            Run(MySql(user, dbName), pass, input => input.Write(sql), createNoWindow);
        }

        private static ProcessStartInfo MySql(string user, string dbName)
        {
            return new ProcessStartInfo("mysql") { ArgumentList = { $"--user={user}", dbName } };
        }

        /// <summary>
        /// Runs the tool with the password in its environment and the input on its standard input;
        /// a failing tool throws with its error output.
        /// </summary>
        private static void Run(ProcessStartInfo info, string password, Action<StreamWriter> writeInput, bool createNoWindow)
        {
            info.UseShellExecute = false;
            info.CreateNoWindow = createNoWindow;
            info.RedirectStandardInput = writeInput != null;
            info.RedirectStandardError = true;
            if (password != null)
            {
                info.Environment["MYSQL_PWD"] = password;
            }
            using var process = Process.Start(info);
            var error = process.StandardError.ReadToEndAsync();
            if (writeInput != null)
            {
                using (var input = process.StandardInput)
                {
                    writeInput(input);
                }
            }
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException($"{info.FileName} failed: {error.Result}");
            }
        }
    }
}
