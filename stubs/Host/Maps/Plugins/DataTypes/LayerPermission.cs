// Stand-in for the host's plug-in SDK: what a plug-in may do with a layer.
using System;

namespace Maps.Plugins.DataTypes
{
    [Flags]
    public enum LayerPermission
    {
        None = 0,
        PermissionToEdit = 1,
        CanEdit = PermissionToEdit,
        Write = 2,
        Dimension = 4,
        CanRename = 8,
        Visible = 16,
        Metadata = 32,
        Move = 64,
        EditRotation = 128,
        Editable = 256,
        StartsAnalysis = 512,
        LockLayer = 1024,
        Edit = 2048,
        Delete = 4096,
        All = PermissionToEdit | Write | Dimension | CanRename | Visible | Metadata | Move | EditRotation | Editable | StartsAnalysis | LockLayer | Edit | Delete,
    }
}
