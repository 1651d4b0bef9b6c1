// The first commit imports these namespaces of the plug-in's core, which hold none of the types that it uses:
// one marker each lets those using lines compile.
namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure
{
    internal static class NamespaceMarker
    {
    }
}
