// Stand-in for the maker's IDEA.TestRuns.DB entities: the test stations' runs, steps, scripts and
// testers as the explorer reads them.
using System;
using System.Collections.Generic;

namespace IDEA.TestRuns.DB
{
    public class Tester
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string SerialNo { get; set; }
        public string ProdLine { get; set; }
    }

    public class ServerScript
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class ServerTestRun
    {
        public int Id { get; set; }
        public int? TesterId { get; set; }
        public Tester Tester { get; set; }
        public int? ScriptId { get; set; }
        public ServerScript Script { get; set; }
        public string ScriptName { get; set; }
        public DateTime StartTime { get; set; }
        public bool Passed { get; set; }
        public int? Nest { get; set; }
        public string Barcode { get; set; }
        public List<ServerStepResult> StepResults { get; set; } = new List<ServerStepResult>();
    }

    public class ServerStepResult
    {
        public int Id { get; set; }
        public int TestRunId { get; set; }
        public int? ParentId { get; set; }
        public List<ServerStepResult> Children { get; set; } = new List<ServerStepResult>();
        public int Position { get; set; }
        public string Step { get; set; }
        public string Method { get; set; }
        public DateTime StartTime { get; set; }
        public double Duration { get; set; }
        public int Attempts { get; set; } = 1;
        public bool Passed { get; set; }
        public string Details { get; set; }
        public string State { get; set; }
    }
}
