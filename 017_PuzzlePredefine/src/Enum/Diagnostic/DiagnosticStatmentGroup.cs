namespace Puzzle.Predefine.Enum.Diagnostic
{
    /// <summary>Scene group of diagnostic statements (IDiagnosticManager).</summary>
    public enum DiagnosticStatmentGroup
    {
    }
}
