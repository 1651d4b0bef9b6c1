/*
 * Wraps one length as a bindable menu option whose command asks the parent context menu to
 * snapshot at that length.
 */
using Rendario.Applications.Perseus.Base.Types;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;
using Maps.Common.Extensions;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class SnapshotHereOptionViewModel
    {
        public SnapshotHereOptionViewModel(Length length, ViewerContextMenuViewModel parent)
        {
            // Stored as the Rendario length type so bindings see that type.
            Length = length.ToRendarioType();
            SnapshotHereCommand = new MapsCommand(
                param =>
                {
                    // A non-string command parameter makes this cast throw. The stored length is
                    // converted back to the base type before the call.
                    parent.SnapshotHere((string)param, Length.ToBaseType());
                }, 
                "SnapshotHereCommand",
                false);
        }

        //////////////
        /// Properties

        public Rendario.Types.Length Length { get;  }

        //////////
        /// Commands

        public IMapsCommand SnapshotHereCommand { get; } 
    }
}
