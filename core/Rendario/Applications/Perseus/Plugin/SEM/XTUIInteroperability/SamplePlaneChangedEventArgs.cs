/*
 * Event data telling handlers whether the sample plane is now set or not.
 */
using System;

namespace Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability
{
    public class SamplePlaneChangedEventArgs : EventArgs
    {
        public SamplePlaneChangedEventArgs(bool isSet)
        {
            IsSet = isSet;
        }

        public bool IsSet { get; }
    }
}
