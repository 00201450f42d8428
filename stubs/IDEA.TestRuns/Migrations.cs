// Stand-in for the maker's IDEA.TestRuns migrations: the base schema of the test stations, exactly
// as an old-format dump is left by its conversion, then the script table that the explorer reads.
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace IDEA.TestRuns.Services.Migrations
{
    [DbContext(typeof(TestRunDatabaseService))]
    [Migration("20200101000000_BaseSchema")]
    public class BaseSchema : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"
CREATE TABLE IF NOT EXISTS `tester` (
  `Id` int(11) NOT NULL AUTO_INCREMENT,
  `Name` varchar(100) NOT NULL,
  `Serial_no` varchar(50) NOT NULL,
  `Prod_line` varchar(20) NOT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=latin1 COLLATE=latin1_general_ci;
CREATE TABLE IF NOT EXISTS `user` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(300) NOT NULL,
  `email` varchar(300) NOT NULL,
  `access_level` int(1) NOT NULL,
  `password` varchar(300) NOT NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=latin1 COLLATE=latin1_general_ci;
CREATE TABLE IF NOT EXISTS `test_run` (
  `Id` int(11) NOT NULL AUTO_INCREMENT,
  `Tester_Id` int(11) DEFAULT NULL,
  `Script` varchar(300) NOT NULL,
  `Test_start` datetime NOT NULL,
  `Result` tinyint(1) NOT NULL COMMENT 'Result where True is Passed and False is Failed',
  `Is_scrap` tinyint(1) NOT NULL DEFAULT 0,
  `Nest` tinyint(1) DEFAULT 0,
  `Test_end` datetime DEFAULT NULL,
  `Duration` double DEFAULT NULL,
  `Barcode` varchar(300) DEFAULT NULL,
  `Error_text` varchar(1000) DEFAULT NULL,
  PRIMARY KEY (`Id`),
  KEY `fk_test_run_machine2_idx` (`Tester_Id`),
  CONSTRAINT `fk_test_run_machine2` FOREIGN KEY (`Tester_Id`) REFERENCES `tester` (`Id`) ON DELETE NO ACTION ON UPDATE NO ACTION
) ENGINE=InnoDB DEFAULT CHARSET=latin1 COLLATE=latin1_general_ci;
CREATE TABLE IF NOT EXISTS `step_result` (
  `Id` int(11) NOT NULL AUTO_INCREMENT,
  `Test_run_id` int(11) NOT NULL COMMENT 'Parent test run',
  `Parent_Id` int(11) DEFAULT NULL,
  `Position` int(11) NOT NULL,
  `Step` varchar(200) NOT NULL,
  `Method` varchar(300) DEFAULT NULL,
  `Start_time` datetime NOT NULL,
  `Duration` double NOT NULL COMMENT 'Duration in seconds',
  `Attempts` int(11) NOT NULL DEFAULT 1 COMMENT 'Number of attempts used for step execution',
  `Result` tinyint(1) NOT NULL COMMENT 'Step result where True is Passed and False is Failed',
  `Details` varchar(1000) DEFAULT NULL COMMENT 'Any additional details to be logged for the step run',
  `State` varchar(45) DEFAULT NULL,
  PRIMARY KEY (`Id`),
  KEY `fk_step_result_test_run1_idx` (`Test_run_id`),
  KEY `fk_step_result_step_result1_idx` (`Parent_Id`),
  CONSTRAINT `fk_step_result_step_result1` FOREIGN KEY (`Parent_Id`) REFERENCES `step_result` (`Id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `fk_step_result_test_run1` FOREIGN KEY (`Test_run_id`) REFERENCES `test_run` (`Id`) ON DELETE CASCADE ON UPDATE NO ACTION
) ENGINE=InnoDB DEFAULT CHARSET=latin1 COLLATE=latin1_general_ci;");
        }
    }

    [DbContext(typeof(TestRunDatabaseService))]
    [Migration("20200201000000_Scripts")]
    public class Scripts : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"
CREATE TABLE `script` (
  `Id` int(11) NOT NULL AUTO_INCREMENT,
  `Name` varchar(300) NOT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=latin1 COLLATE=latin1_general_ci;
INSERT INTO `script` (`Name`) SELECT DISTINCT `Script` FROM `test_run`;
ALTER TABLE `test_run`
  ADD COLUMN `Script_Id` int(11) DEFAULT NULL AFTER `Script`,
  ADD CONSTRAINT `fk_test_run_script` FOREIGN KEY (`Script_Id`) REFERENCES `script` (`Id`);
UPDATE `test_run` tr JOIN `script` s ON s.`Name` = tr.`Script` SET tr.`Script_Id` = s.`Id`;");
        }
    }
}
