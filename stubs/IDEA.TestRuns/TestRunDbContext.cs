// Stand-in for the maker's IDEA.TestRuns.DB context: maps the entities on the test stations'
// MariaDB/MySQL schema.
using Microsoft.EntityFrameworkCore;

namespace IDEA.TestRuns.DB
{
    public abstract class TestRunDbContext : DbContext
    {
        /// <summary>
        /// Name of the database, and of its user.
        /// </summary>
        public const string SchemaName = "test-exec-server";

        public DbSet<ServerTestRun> TestRuns { get; set; }
        public DbSet<Tester> Testers { get; set; }
        public DbSet<ServerScript> Scripts { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Tester>(entity =>
            {
                entity.ToTable("tester");
                entity.Property(t => t.SerialNo).HasColumnName("Serial_no");
                entity.Property(t => t.ProdLine).HasColumnName("Prod_line");
            });
            modelBuilder.Entity<ServerScript>().ToTable("script");
            modelBuilder.Entity<ServerTestRun>(entity =>
            {
                entity.ToTable("test_run");
                entity.Property(tr => tr.TesterId).HasColumnName("Tester_Id");
                entity.Property(tr => tr.ScriptId).HasColumnName("Script_Id");
                entity.Property(tr => tr.ScriptName).HasColumnName("Script");
                entity.Property(tr => tr.StartTime).HasColumnName("Test_start");
                entity.Property(tr => tr.Passed).HasColumnName("Result");
                entity.HasMany(tr => tr.StepResults).WithOne().HasForeignKey(sr => sr.TestRunId);
            });
            modelBuilder.Entity<ServerStepResult>(entity =>
            {
                entity.ToTable("step_result");
                entity.Property(sr => sr.TestRunId).HasColumnName("Test_run_id");
                entity.Property(sr => sr.ParentId).HasColumnName("Parent_Id");
                entity.Property(sr => sr.StartTime).HasColumnName("Start_time");
                entity.Property(sr => sr.Passed).HasColumnName("Result");
                entity.HasMany(sr => sr.Children).WithOne().HasForeignKey(sr => sr.ParentId);
            });
        }
    }
}
