// Stand-in for the maker's IDEA.TestRuns.Services database service: the context opened on the
// MariaDB server at localhost, and the schema's migrations.
using System;
using IDEA.TestRuns.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using MySqlConnector;

namespace IDEA.TestRuns.Services
{
    public class TestRunDatabaseService : TestRunDbContext
    {
        private const string _databasePassword = "<database-password>";

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Nest is a tinyint(1) read as a number, so tinyint(1) is not taken as a boolean.
            var connection = new MySqlConnectionStringBuilder
            {
                Server = "localhost",
                Database = SchemaName,
                UserID = SchemaName,
                Password = _databasePassword,
                TreatTinyAsBoolean = false,
            };
            // The migrations are plain SQL without a model snapshot.
            optionsBuilder.UseMySql(connection.ConnectionString, new MariaDbServerVersion(new Version(10, 11)))
                          .ConfigureWarnings(w => w.Ignore(RelationalEventId.PendingModelChangesWarning));
        }

        /// <summary>
        /// Creates the database when missing and applies the migrations it has not had yet.
        /// </summary>
        public static void ApplyPendingMigrations()
        {
            using var context = new TestRunDatabaseService();
            context.Database.Migrate();
        }
    }
}
