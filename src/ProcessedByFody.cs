/// <summary>
/// Holds two internal version-string constants and has no behavior.
/// </summary>
class ProcessedByFody
{
    internal const string FodyVersion = "4.0.2.0";
    internal const string Costura = "3.3.3.0";
}
