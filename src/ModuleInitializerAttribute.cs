namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Lets the compiler run RealmModuleInitializer.Initialize when the assembly loads, as the Realm
    /// weaver did; netstandard2.0 does not ship this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
