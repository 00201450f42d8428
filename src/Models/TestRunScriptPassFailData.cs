namespace TestExecutive.Explorer.Models
{
    /// <summary>
    /// Runs of one script, with how many passed and failed.
    /// </summary>
    public record TestRunScriptPassFailData(string ScriptName, int Total, int Passed, int Failed);
}
