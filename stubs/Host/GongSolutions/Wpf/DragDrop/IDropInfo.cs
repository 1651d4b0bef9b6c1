// Stand-in for gong-wpf-dragdrop: what is dragged, over which item, and where it would be inserted.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        object Data { get; }

        object TargetItem { get; }

        /// <summary>The gap before which the item would go: 0 before the first item.</summary>
        int InsertIndex { get; }

        Type DropTargetAdorner { get; set; }

        DragDropEffects Effects { get; set; }
    }
}
