// The plug-in imports these namespaces of the host's SDK, which hold none of the types that it uses:
// one marker each lets those using lines compile.
namespace Maps.Common.CommonLib.WPF
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maps.Plugins.Interfaces.Implementation.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.CustomContentDialog
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maps.Plugins.Interfaces.Services.PluginDescriptors
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maps.Plugins.ViewModels.TileLayer
{
    internal static class NamespaceMarker
    {
    }
}

namespace AutoFunctionLibrarySem
{
    internal static class NamespaceMarker
    {
    }
}

namespace Common.SAL.Microscope
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maps.Plugins.Interfaces.Services.LayerProperties
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maps.Plugins.Constants
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maps.Plugins.Views
{
    internal static class NamespaceMarker
    {
    }
}

namespace Perseus.Base.Log
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maps.Plugins.Interfaces.Microscope
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maps.Plugins.Interfaces.Configuration
{
    internal static class NamespaceMarker
    {
    }
}

namespace Common.Quantities
{
    internal static class NamespaceMarker
    {
    }
}

namespace Common.AdornedImage
{
    internal static class NamespaceMarker
    {
    }
}

namespace Autofunctions.Enums
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rendario.Types.Units
{
    internal static class NamespaceMarker
    {
    }
}

namespace Popups
{
    internal static class NamespaceMarker
    {
    }
}
