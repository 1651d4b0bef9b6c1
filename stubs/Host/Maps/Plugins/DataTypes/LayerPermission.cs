// Stand-in for the host's plug-in SDK: what a plug-in may do with a layer.
using System;

namespace Maps.Plugins.DataTypes
{
    [Flags]
    public enum LayerPermission
    {
        None = 0,
        PermissionToEdit = 1,
        Write = 2,
        Dimension = 4,
        CanRename = 8,
        Visible = 16,
        All = PermissionToEdit | Write | Dimension | CanRename | Visible,
    }
}
