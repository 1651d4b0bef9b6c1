/*
 * Event data that hands handlers the stage position; the position is fixed when the arguments are
 * made.
 */
using System;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability
{
    public class StagePositionChangedEventArgs : EventArgs
    {
        public StagePositionChangedEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }
}
