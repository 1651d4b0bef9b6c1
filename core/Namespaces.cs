// The view models import these namespaces of the plug-in's core, which hold none of the types that it uses:
// one marker each lets those using lines compile.
namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure
{
    /// <summary>
    /// Each marker is static, so it can never be instantiated, and internal, so no other assembly
    /// sees it. A class with no members adds nothing callable, so the marker gives a using line a
    /// namespace and nothing else.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.Interoperability
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA.Datacontainers
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.Model.Entities
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.Model.Project
{
    /// <summary>
    /// A using directive that names a namespace with no type in the compilation fails with CS0246.
    /// Deleting a marker therefore breaks every file that imports its namespace, unless another
    /// type is declared there.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability.CustomReadableTypes
{
    internal static class NamespaceMarker
    {
    }
}

namespace Plugin.SEM.Datastructures.Microscope
{
    /// <summary>
    /// Declaring a nested namespace also declares each of its parents. This block therefore lets a
    /// using line for Plugin.SEM or Plugin.SEM.Datastructures compile as well.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.Interfaces
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.Interfaces.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.Processing.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Plugin.SEM.Model.Hardware
{
    internal static class NamespaceMarker
    {
    }
}

namespace Plugin.SEM.Datastructures.EventArgs
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.Interfaces
{
    /// <summary>
    /// This block and the marker of the parent Infrastructure namespace do not depend on each
    /// other. Removing this one affects only using lines that name the Interfaces sub-namespace.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.Constants
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maps.Plugin.SEM.API.Persistance
{
    /// <summary>
    /// A namespace name here must match the using lines character for character, case included, or
    /// those lines still fail to compile.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Maps.Plugin.SEM.API.MAPS.ToBeRelocated
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maps.Plugin.SEM.API.HwModel
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maps.Plugin.SEM.API.AcquireRequestObjects
{
    internal static class NamespaceMarker
    {
    }
}

namespace Plugin.SEM.XTUIInteroperability
{
    internal static class NamespaceMarker
    {
    }
}

namespace Plugin.SEM.Manager
{
    /// <summary>
    /// Every marker has the same name, which is legal because each sits in a different namespace.
    /// Importing several of these namespaces makes NamespaceMarker ambiguous only where code names
    /// it without qualification.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.MEAProcessing
{
    internal static class NamespaceMarker
    {
    }
}

namespace Plugin.SEM.Interfaces.Services
{
    internal static class NamespaceMarker
    {
    }
}

namespace Plugin.SEM.Infrastructure.MultiEnergy
{
    internal static class NamespaceMarker
    {
    }
}

namespace Plugin.SEM.Interface.Job
{
    internal static class NamespaceMarker
    {
    }
}

namespace Plugin.SEM.MEA.Infrastructure
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.Workflowable
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.Converter
{
    internal static class NamespaceMarker
    {
    }
}

namespace Plugin.SEM.Infrastructure.Extensions
{
    /// <summary>
    /// Adding a real type to any of these namespaces leaves its marker harmless.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
