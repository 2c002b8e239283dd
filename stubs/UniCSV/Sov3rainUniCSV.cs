// Small working replacement for the UniCSV package's Sov3rain.UniCSV namespace: src only names it in a `using` line.
namespace Sov3rain.UniCSV
{
    /// <summary>
    /// Keeps the namespace present for `using Sov3rain.UniCSV;`; the parser itself is UniCSV.CsvParser.
    /// </summary>
    internal static class Sov3rainUniCSVNamespace
    {
    }
}
