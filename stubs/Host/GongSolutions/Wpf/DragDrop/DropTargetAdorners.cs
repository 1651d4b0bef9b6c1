// Stand-in for gong-wpf-dragdrop: the marks a drop target may show; Insert is a line where the item would go.
using System;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DropTargetAdorners
    {
        public static Type Insert { get; } = typeof(InsertionLine);

        private sealed class InsertionLine
        {
        }
    }
}
