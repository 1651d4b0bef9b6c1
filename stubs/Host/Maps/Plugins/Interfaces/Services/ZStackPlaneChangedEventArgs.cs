// Stand-in for the host's plug-in SDK: the plane that the z-stack browser now shows; a plug-in may label it.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public class ZStackPlaneChangedEventArgs : EventArgs
    {
        public ZStackPlaneChangedEventArgs(ITileLayer tileLayer, int newPlaneIndex)
        {
            TileLayer = tileLayer;
            NewPlaneIndex = newPlaneIndex;
        }

        public ITileLayer TileLayer { get; }

        public int NewPlaneIndex { get; }

        public string PlaneText { get; private set; }

        public int PlaneTextPosition { get; private set; }

        public void SetNewPlaneText(string text, int position)
        {
            PlaneText = text;
            PlaneTextPosition = position;
        }
    }
}
