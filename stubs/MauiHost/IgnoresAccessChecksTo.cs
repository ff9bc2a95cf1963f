// Part of the host stand-in (Host.cs): lets the camera's run-time type reach Essentials' platform
// member, as the platform's own build of Essentials does.
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class IgnoresAccessChecksToAttribute(string assemblyName) : Attribute
    {
        public string AssemblyName { get; } = assemblyName;
    }
}
