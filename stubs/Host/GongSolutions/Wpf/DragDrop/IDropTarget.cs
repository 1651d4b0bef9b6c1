// Stand-in for gong-wpf-dragdrop, which the package registry here does not serve: a list that takes dropped items.
namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }
}
