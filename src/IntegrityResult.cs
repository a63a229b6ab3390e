/*
 * Outcome of an integrity check; Success holds only when nothing is missing or modified.
 */
namespace TorroDor;

internal sealed class IntegrityResult
{
    public List<string> Missing { get; } = new();
    public List<string> Modified { get; } = new();
    public int Checked { get; set; }
    public bool Success => Missing.Count == 0 && Modified.Count == 0;
}
