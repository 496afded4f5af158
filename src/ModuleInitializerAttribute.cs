namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks AssemblyLoader.Attach to run when the module loads, as Costura's weaving did; net48 lacks the attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
