/*
 * Backs up the test-run MySQL database to a .sql file, or restores one. Two Prism commands both
 * lead into ApplyRestoreOrBackup, which picks a path through a file dialog, shows busy and done
 * states through StatusService and runs the blocking work on a thread-pool task. Export goes
 * straight to SQLUtilities.Backup. Restore first sorts the dump with GetSqlType by scanning its
 * lines. A current dump is restored as it is. An old-format dump goes into a recreated database
 * and is converted by two embedded scripts, in a fixed order, before migrations run.
 * OnOperationCompleted is raised only when the operation succeeds.
 */
using Prism.Commands;
using IDEA.UI.Wpf.Services;
using IDEA.Databases.Backup;
using IDEA.TestRuns.DB;
using IDEA.TestRuns.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TestExecutive.Explorer.Properties;

namespace TestExecutive.Explorer.Services
{
	[SupportedOSPlatform("Windows-7.0")]
	public class TestRunDatabaseBackupService
	{
		/// <summary>
		/// The constructor assigns both commands. Each runs an async void handler, so Execute
		/// returns before the backup or restore has finished.
		/// </summary>
		public DelegateCommand RestoreDatabaseCommand { get; set; }
		public DelegateCommand BackupDatabaseCommand { get; set; }
		public StatusService StatusService { get; }

		/// <summary>
		/// Takes the operation that finished, so one subscriber can tell a restore from an export.
		/// </summary>
		public delegate void EventSimple(DBOperationType option);
		/// <summary>
		/// A public delegate field rather than an event, so outside code can also replace or invoke
		/// it. ApplyRestoreOrBackup invokes it only after ApplyDBOperation returns without
		/// throwing.
		/// </summary>
		public EventSimple OnOperationCompleted;

		/// <summary>
		/// Result of GetSqlType. RestoreDatabase throws on Unknown, restores TestExecServer dumps
		/// directly and converts OldTestExec dumps.
		/// </summary>
		private enum DbType
		{
			OldTestExec,
			TestExecServer,
			Unknown
		}

		/// <summary>
		/// Resolved once when the type is initialised. The same value serves as both the database
		/// name and the MySQL user name passed to the restore calls.
		/// </summary>
		private static readonly string _databaseName = TestRunDbContext.SchemaName;
		private static readonly string _databaseUserName = _databaseName;
		private const string _databasePassword = "<database-password>";
		/// <summary>
		/// GetSqlType searches for this name wrapped in backticks as one sign of an old-format
		/// dump.
		/// </summary>
		private const string _oldCompatibleDatabaseName = "test-exec";
		/// <summary>
		/// Captures the word characters right after "TABLE `". For example, "CREATE TABLE
		/// `data_table` (" yields data_table. "DROP TABLE IF EXISTS `row`;" does not match, because
		/// text stands between TABLE and the backtick.
		/// </summary>
		private static readonly Regex _tableRegex = new Regex(@"TABLE `(\w+)`", RegexOptions.Compiled);
		/// <summary>
		/// Names of tables that occur only in old-format dumps; _oldTestExecDataSql drops each of
		/// them after conversion. Membership in this set is used by GetSqlType as proof of the old format.
		/// </summary>
		private readonly HashSet<string> _exclusiveOldTestExecTables = new HashSet<string> { "row", "column", "data", "data_table", "method" };

		/// <summary>
		/// statusService is kept for the busy, done and error messages that ApplyRestoreOrBackup
		/// reports.
		/// </summary>
		public TestRunDatabaseBackupService(StatusService statusService)
		{
			StatusService = statusService;
			RestoreDatabaseCommand = new DelegateCommand(RestoreDatabase);
			BackupDatabaseCommand = new DelegateCommand(BackupDatabase);
		}

		/// <summary>
		/// Must be async void because DelegateCommand takes an Action. An exception that escapes
		/// ApplyRestoreOrBackup's inner catch is raised on the synchronization context that was
		/// current when the command ran.
		/// </summary>
		private async void RestoreDatabase()
		{
			await ApplyRestoreOrBackup(DBOperationType.Restore);
		}

		private async void BackupDatabase()
		{
			await ApplyRestoreOrBackup(DBOperationType.Export);
		}
		#region OldTestExec SQL String

		/// <summary>
		/// Converts an old schema into the shape the data script expects. It saves UNIQUE_CHECKS,
		/// FOREIGN_KEY_CHECKS and SQL_MODE in session variables, turns the checks off for the
		/// alters and puts the saved values back at the end. It creates tester, widens the user
		/// columns and drops that table's email unique index. It reshapes test_run and step_result,
		/// moving the old letter results into Result2 next to new TINYINT Result columns. The new
		/// columns are added empty or with defaults, and it adds indexes for the foreign keys the
		/// data script creates later.
		/// </summary>
		private const string _oldTestExecSchemaSql = @"SET @OLD_UNIQUE_CHECKS=@@UNIQUE_CHECKS, UNIQUE_CHECKS=0;
                                        SET @OLD_FOREIGN_KEY_CHECKS=@@FOREIGN_KEY_CHECKS, FOREIGN_KEY_CHECKS=0;
                                        SET @OLD_SQL_MODE=@@SQL_MODE, SQL_MODE='ONLY_FULL_GROUP_BY,STRICT_TRANS_TABLES,NO_ZERO_IN_DATE,NO_ZERO_DATE,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';

                                        CREATE TABLE IF NOT EXISTS `tester` (
                                          `Id` INT(11) NOT NULL AUTO_INCREMENT,
                                          `Name` VARCHAR(100) NOT NULL,
                                          `Serial_no` VARCHAR(50) NOT NULL,
                                          `Prod_line` VARCHAR(20) NOT NULL,
                                          PRIMARY KEY (`Id`))
                                        ENGINE = InnoDB
                                        AUTO_INCREMENT = 11
                                        DEFAULT CHARACTER SET = latin1
                                        COLLATE = latin1_general_ci;

                                        ALTER TABLE `user` 
                                        CHANGE COLUMN `name` `name` VARCHAR(300) NOT NULL ,
                                        CHANGE COLUMN `email` `email` VARCHAR(300) NOT NULL ,
                                        CHANGE COLUMN `access_level` `access_level` INT(1) NOT NULL ,
                                        CHANGE COLUMN `password` `password` VARCHAR(300) NOT NULL ,
                                        DROP INDEX `email_UNIQUE`;

                                        ALTER TABLE `test_run` 
                                        CHANGE COLUMN `result` `Result2` VARCHAR(1) COLLATE latin1_general_ci DEFAULT NULL,
                                        ADD COLUMN `Tester_Id` INT(11) NULL DEFAULT NULL AFTER `Id`,
                                        ADD COLUMN `Script` VARCHAR(300) NOT NULL AFTER `Tester_Id`,
                                        ADD COLUMN `Result` TINYINT(1) NOT NULL COMMENT 'Result where True is Passed and False is Failed' AFTER `Result2`,
                                        ADD COLUMN `Is_scrap` TINYINT(1) NOT NULL DEFAULT '0' AFTER `Result`,
                                        ADD COLUMN `Duration` DOUBLE NULL DEFAULT NULL AFTER `Test_end`,
                                        CHANGE COLUMN `test_start` `Test_start` DATETIME NOT NULL AFTER `Script`,
                                        CHANGE COLUMN `test_end` `Test_end` DATETIME NULL DEFAULT NULL AFTER `Nest`,
                                        CHANGE COLUMN `Id` `Id` INT(11) NOT NULL AUTO_INCREMENT ,
                                        CHANGE COLUMN `Nest` `Nest` TINYINT(1) NULL DEFAULT '0' ,
                                        CHANGE COLUMN `Barcode` `Barcode` VARCHAR(300) NULL DEFAULT NULL ,
                                        CHANGE COLUMN `Error_text` `Error_text` VARCHAR(1000) NULL DEFAULT NULL ,
                                        ADD INDEX `fk_test_run_machine2_idx` (`Tester_Id` ASC);


                                        ALTER TABLE `step_result` 
                                        ADD COLUMN `Parent_Id` INT(11) NULL DEFAULT NULL AFTER `Test_run_id`,
                                        ADD COLUMN `Position` INT(11) NOT NULL AFTER `Parent_Id`,
                                        ADD COLUMN `Step` VARCHAR(200) NOT NULL AFTER `Position`,
                                        ADD COLUMN `Method` VARCHAR(300) NULL DEFAULT NULL AFTER `Step`,
                                        ADD COLUMN `State` VARCHAR(45) NULL DEFAULT NULL AFTER `Details`,
                                        CHANGE COLUMN `result` `Result2` VARCHAR(1) COLLATE latin1_general_ci DEFAULT NULL AFTER `Attempts`,
                                        ADD COLUMN `Result` TINYINT(1) NOT NULL COMMENT 'Step result where True is Passed and False is Failed' AFTER `Result2`,
                                        CHANGE COLUMN `Id` `Id` INT(11) NOT NULL AUTO_INCREMENT ,
                                        CHANGE COLUMN `Test_run_id` `Test_run_id` INT(11) NOT NULL COMMENT 'Parent test run' ,
                                        CHANGE COLUMN `Start_time` `Start_time` DATETIME NOT NULL ,
                                        CHANGE COLUMN `Duration` `Duration` DOUBLE NOT NULL COMMENT 'Duration in seconds' ,
                                        CHANGE COLUMN `Attempts` `Attempts` INT(11) NOT NULL DEFAULT '1' COMMENT 'Number of attempts used for step execution' ,
                                        CHANGE COLUMN `Details` `Details` VARCHAR(1000) NULL DEFAULT NULL COMMENT 'Any additional details to be logged for the step run' ,
                                        ADD INDEX `fk_step_result_step_result1_idx` (`Parent_Id` ASC);

                                        SET SQL_MODE=@OLD_SQL_MODE;
                                        SET FOREIGN_KEY_CHECKS=@OLD_FOREIGN_KEY_CHECKS;
                                        SET UNIQUE_CHECKS=@OLD_UNIQUE_CHECKS;";

		/// <summary>
		/// Fills the new columns, then removes the old structure. Every test run gets tester 1
		/// ('Local'), its model name as Script, and Result 1 when Result2 is 'P', else 0. Duration
		/// comes from a step result whose step has no parent. Parent_Id points to the step result
		/// in the same run whose step is the parent step. Position numbers rows with user variables
		/// in Test_run_id, parent_id, id order, restarting at 0 whenever the run or parent changes
		/// (&lt;=&gt; treats two NULL parents as equal). For example, run 5 with parentless ids 10,
		/// 11 and 12 gets 0, 1 and 2. Step, Method and State are filled before the old columns and
		/// tables go.
		/// </summary>
		private const string _oldTestExecDataSql = @"SET @OLD_UNIQUE_CHECKS=@@UNIQUE_CHECKS, UNIQUE_CHECKS=0;
                                        SET @OLD_FOREIGN_KEY_CHECKS=@@FOREIGN_KEY_CHECKS, FOREIGN_KEY_CHECKS=0;
                                        SET @OLD_SQL_MODE=@@SQL_MODE, SQL_MODE='ONLY_FULL_GROUP_BY,STRICT_TRANS_TABLES,NO_ZERO_IN_DATE,NO_ZERO_DATE,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';

                                        INSERT INTO `tester` (`Id`, `Name`, `Serial_no`, `Prod_line`) VALUES (1, 'Local', 'N/A', 'N/A');

                                        UPDATE `test_run` tr
                                        INNER JOIN `model` tr_model
                                        ON tr.model_id = tr_model.id
                                        LEFT JOIN (SELECT main_steps_results.tr_id as tr_id, models.id as model_id, models.name as model, main_steps_results.duration as duration FROM `model` models
                                            JOIN (SELECT  s.model_id as model_id, sr.test_run_id as tr_id, sr.duration FROM `step_result` sr
                                                LEFT JOIN `step` s
                                                ON sr.step_id = s.id
                                                WHERE s.step_id_parent IS NULL) main_steps_results
                                            ON main_steps_results.model_id = models.id) sr_models
                                        ON tr.id = sr_models.tr_id
                                        SET tr.tester_id = 1,
                                            tr.script = tr_model.name,
                                            tr.result = case when tr.result2 LIKE 'P' then '1' else '0' end,
                                            tr.duration = sr_models.duration;

                                        UPDATE `step_result` to_update 
                                        JOIN
                                                (SELECT inner_relations.id as id, sr.id as parent_id FROM step_result sr JOIN
                                                    (SELECT sr_2.id, sr_2.test_run_id, step_id_parent AS step_id_parent FROM step s JOIN
                                                    (SELECT id, step_id, test_run_id FROM step_result) sr_2
                                                        ON sr_2.step_id = s.id 
                                                        WHERE s.step_id_parent IS NOT NULL) inner_relations

                                                ON  inner_relations.test_run_id = sr.test_run_id
                                                AND inner_relations.step_id_parent = sr.step_id) sr_relations
                                            ON to_update.id = sr_relations.id
                                            SET to_update.Parent_Id = sr_relations.parent_Id;

                                        UPDATE `step_result` to_update 
                                        JOIN
                                            (SELECT Id,
                                            CASE 
                                                WHEN @curType = Test_run_id AND @curType2 <=> Parent_Id THEN @curRow := @curRow + 1
                                                ELSE @curRow := 0
                                            END AS created_position,
                                            @curType := Test_run_id,
                                            @curType2 := parent_id
                                            FROM (SELECT Id, Test_run_id, Parent_Id FROM `step_result` ORDER BY Test_run_id, parent_id, id) c
                                            JOIN (SELECT @curRow := 0, @curType := 0, @curType2 := 0) r) position_relations
                                        ON to_update.Id = position_relations.Id
                                        SET position = created_position;

                                            UPDATE `step_result` sr
                                            JOIN `step` s
                                            ON sr.step_id = s.id
                                            JOIN `method` m
                                            ON s.method_id = m.id
                                            LEFT JOIN (
                                                SELECT s.id as step_id, m.name as model FROM `state_relation` states
                                                JOIN `step` s
                                                ON states.step_id = s.id
                                                JOIN `model` m
                                                ON states.model_id = m.id) s_relations
                                            ON s.id = s_relations.step_id
                                            SET sr.step = s.name,
                                                sr.method = m.name,
                                                sr.result = case when sr.result2 LIKE 'P' then '1' else '0' end,
                                                sr.state = s_relations.model;

                                        ALTER TABLE `test_run`
                                        DROP COLUMN `model_id`,
                                        DROP COLUMN `result2`,
                                        DROP INDEX `fk_test_run_model1_idx`,
                                        DROP FOREIGN KEY `fk_test_run_model1`;

                                        ALTER TABLE `step_result` 
                                        DROP COLUMN `error_text`,
                                        DROP COLUMN `step_id`,
                                        DROP COLUMN `result2`,
                                        DROP FOREIGN KEY `fk_step_result_test_run1`,
                                        DROP FOREIGN KEY `fk_step_result_step1`;

                                        DROP TABLE IF EXISTS `step_variable` ;
                                        DROP TABLE IF EXISTS `step_parameter_value` ;
                                        DROP TABLE IF EXISTS `step` ;
                                        DROP TABLE IF EXISTS `status` ;
                                        DROP TABLE IF EXISTS `state_relation` ;
                                        DROP TABLE IF EXISTS `row` ;
                                        DROP TABLE IF EXISTS `model` ;
                                        DROP TABLE IF EXISTS `method_parameter` ;
                                        DROP TABLE IF EXISTS `method` ;
                                        DROP TABLE IF EXISTS `data_table` ;
                                        DROP TABLE IF EXISTS `data` ;
                                        DROP TABLE IF EXISTS `column` ;

                                        ALTER TABLE `step_result` 
                                        ADD CONSTRAINT `fk_step_result_step_result1`
                                          FOREIGN KEY (`Parent_Id`)
                                          REFERENCES `step_result` (`Id`)
                                          ON DELETE CASCADE
                                          ON UPDATE NO ACTION,
                                        ADD CONSTRAINT `fk_step_result_test_run1`
                                          FOREIGN KEY (`Test_run_id`)
                                          REFERENCES `test_run` (`Id`)
                                          ON DELETE CASCADE
                                          ON UPDATE NO ACTION;

                                        ALTER TABLE `test_run` 
                                        ADD CONSTRAINT `fk_test_run_machine2`
                                          FOREIGN KEY (`Tester_Id`)
                                          REFERENCES `tester` (`Id`)
                                          ON DELETE NO ACTION
                                          ON UPDATE NO ACTION;

                                        SET SQL_MODE=@OLD_SQL_MODE;
                                        SET FOREIGN_KEY_CHECKS=@OLD_FOREIGN_KEY_CHECKS;
                                        SET UNIQUE_CHECKS=@OLD_UNIQUE_CHECKS;";

		#endregion OldTestExec SQL String

		/// <summary>
		/// The whole flow for one command: header text, dialog, busy status, background work, then
		/// either an error status or the completion callback followed by a done status.
		/// </summary>
		private async Task ApplyRestoreOrBackup(DBOperationType option)
		{
			var msgHeader = option == DBOperationType.Restore ? IDEA.UI.Wpf.Properties.Resource.HeaderDBRestore : IDEA.UI.Wpf.Properties.Resource.HeaderDBBackup;
			var cancellationTokenSource = new CancellationTokenSource();
			try
			{
				var progress = new ProgressReporter(false, 0, 100, true, msgHeader);

				// Only a restore requires an existing file. Restore uses an open dialog, while
				// export uses a save dialog with the sql file type and "backup" passed along.
				var checkFileExists = option == DBOperationType.Restore;
				var multiselect = option == DBOperationType.Restore;
				string fileType = "sql";
				var path = option == DBOperationType.Restore ? DialogServiceWrapper.RaiseOpenFileDialog(IDEA.UI.Wpf.Properties.Resource.OpenFileTitle, fileType, checkFileExists, multiselect) :
					DialogServiceWrapper.RaiseSaveFileDialog(IDEA.UI.Wpf.Properties.Resource.SaveFileTitle, fileType, "backup", false);
				Serilog.Log.Debug("Selected DB path: {0}", path);
				// An empty or whitespace path ends the method before any busy status is shown.
				// Nothing is reported and OnOperationCompleted is not raised.
				if (string.IsNullOrEmpty(path) || string.IsNullOrWhiteSpace(path))
				{
					return;
				}
				// Busy is reported before the background task starts. Every later path that
				// reaches the task clears it with ReportNotBusy.
				StatusService.ReportBusy(option == DBOperationType.Restore ? Resource.RestoringDb : Resource.ExportingDb);

				try
				{
					// Task.Run keeps file reading and the MySQL calls off the calling thread. The
					// await then resumes on the captured synchronization context, if there is one,
					// so StatusService and subscribers are called from there.
					await Task.Run(() =>
					{
						ApplyDBOperation(path, _databaseUserName, _databasePassword, _databaseName, option);
					});
				}
				catch (Exception ex)
				{
					// Any failure, including an unrecognised dump file, is logged and shown as an
					// error status. The method then returns without raising OnOperationCompleted.
					Serilog.Log.Error(ex, "An error occurred while applying Db operation");
					StatusService.ReportNotBusy(Resource.ErrorDuringDbOperation);
					return;
				}

				// Subscribers run before the final status message replaces the busy state.
				OnOperationCompleted?.Invoke(option);
				StatusService.ReportNotBusy(option == DBOperationType.Restore ? Resource.DbRestoreComplete : Resource.DbBackupComplete);
			}
			finally
			{
				cancellationTokenSource?.Dispose();
			}
		}

		private void ApplyDBOperation(string path, string user, string pass, string name, DBOperationType option)
		{
			// Export only writes the file; no migrations are applied to the database afterwards.
			if (option == DBOperationType.Export)
			{
				SQLUtilities.Backup(name, path, new DatabaseBackupOptions(true, true, true, true));
			}
			else
			{
				// This is the four-argument synchronous overload, not the parameterless command
				// handler of the same name.
				RestoreDatabase(path, user, pass, name);

				// Runs after either restore path. An old dump is only converted to the base schema
				// by _oldTestExecSchemaSql and _oldTestExecDataSql, and the pending migrations bring it
				// up to the schema the app expects.
				TestRunDatabaseService.ApplyPendingMigrations();
			}
		}

		private void RestoreDatabase(string path, string user, string pass, string dbName)
		{
			// Classifies the file before anything touches the database, so an Unknown file leaves
			// the existing database as it was.
			var dbType = GetSqlType(path, dbName);
			if (dbType == DbType.Unknown)
			{
				// Caught by ApplyRestoreOrBackup and reported there as an error status.
				throw new InvalidOperationException("Could not verify backup file type.");
			}
			if (dbType == DbType.TestExecServer)
			{
				// A dump in the current format is restored without any conversion scripts.
				SQLUtilities.Restore(user, pass, dbName, path, true);
			}
			else
			{
				// Starts from an empty database, so the conversion scripts act only on the tables
				// the old dump restores. The name is wrapped in backticks inside the statement.
				SQLUtilities.RunMySqlProcess(user, pass, dbName, $"DROP DATABASE IF EXISTS `{dbName}`; CREATE DATABASE IF NOT EXISTS `{dbName}`;", true);

				SQLUtilities.Restore(user, pass, dbName, path, true);

				// _oldTestExecSchemaSql must run before _oldTestExecDataSql. _oldTestExecSchemaSql
				// renames the old result columns to Result2 and adds Tester_Id, Script, Parent_Id,
				// Position, Step, Method and State, which _oldTestExecDataSql fills in and relies on.
				SQLUtilities.RunMySqlProcess(user, pass, dbName, _oldTestExecSchemaSql, true);

				// _oldTestExecDataSql copies data out of the old tables before dropping them, then
				// adds the new foreign keys. Running it on a database that _oldTestExecSchemaSql has
				// not altered fails on the missing columns.
				SQLUtilities.RunMySqlProcess(user, pass, dbName, _oldTestExecDataSql, true);
			}
		}

		/// <summary>
		/// Reads the dump one line at a time, and the first line that decides the format wins.
		/// Within a line, the current database name is tested before the old one, so a line
		/// containing both counts as TestExecServer. A file where no line matches, including an
		/// empty file, is read to the end and gives Unknown.
		/// </summary>
		private DbType GetSqlType(string path, string dbName)
		{
			// The backticks restrict matches to quoted identifiers. For the old format, a line
			// must contain `test-exec` with its backticks.
			var quotedOldDatabaseName = $"`{_oldCompatibleDatabaseName}`";
			var quotedDatabaseName = $"`{dbName}`";
			// The using declaration closes the file at every return, including the early ones
			// inside the loop.
			using var sr = new StreamReader(path);
			while (!sr.EndOfStream)
			{
				// EndOfStream was checked just before, so ReadLine returns a line here and Trim is
				// called on a string.
				string line = sr.ReadLine().Trim();
				if (!string.IsNullOrWhiteSpace(line))
				{
					if (line.Contains(quotedDatabaseName))
					{
						return DbType.TestExecServer;
					}
					if (line.Contains(quotedOldDatabaseName))
					{
						return DbType.OldTestExec;
					}
					// The table-name test runs only when neither database name appears on the
					// line.
					var tableNameMatch = _tableRegex.Match(line);
					if (tableNameMatch != null && tableNameMatch.Success)
					{
						var tableName = tableNameMatch.Groups[1].Value;
						// Table names outside this set, such as test_run and step_result, occur in
						// both formats and do not decide anything.
						if (_exclusiveOldTestExecTables.Contains(tableName))
						{
							return DbType.OldTestExec;
						}
					}
				}
			}
			// RestoreDatabase turns this into an InvalidOperationException.
			return DbType.Unknown;
		}
	}
}
