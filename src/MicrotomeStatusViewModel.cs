/*
 * Shows the state of the microscope's optional slicer as feed and knife positions in millimetre
 * strings, a one-word status and a trouble flag. The constructor reads the device once and, when
 * it is available, subscribes to its position, axis-state and encoder-enabled events. Each handler
 * stores the new value in a field and raises change notifications for the strings built from it.
 * The public strings and flags are computed on read from those cached fields.
 */
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.SAL.OptionalDevices;
using Rendario.Common.Quantities;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels {

    public class MicrotomeStatusViewModel : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChange([CallerMemberName]string propertyName = null)
        { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        private const double m2nm = 1e9;

        private ISlicer slicer;
        private double feed;
        private SlicerAxisState feed_state;
        private double knife;
        private SlicerAxisState knife_state;

        private bool device_available;
        private bool device_enabled;
        private string device_fullreport = "";

        public MicrotomeStatusViewModel() {
            Initialize();
            RefreshView();
        }

        private void Initialize() {

            // With no microscope, or with a slicer that reports itself unavailable, no events are
            // hooked and device_available stays false. The status then reads "Not Available" and
            // IsInTrouble is false.
            if(!SDB.IsMicroscopeAvailable()) return;
            slicer = SDB.Microscope.OptionalDevices.Slicer;

            if(slicer.IsAvailable) {
                device_available = true;
                slicer.Feed.PositionChanged  += Feed_PositionChanged;
                slicer.Knife.PositionChanged += Knife_PositionChanged;

                slicer.Feed.StateChanged  += Feed_StateChanged;
                slicer.Knife.StateChanged += Knife_StateChanged;

                slicer.IsEnabled.ActualValueChanged += IsEnabled_ActualValueChanged;
                // Seeds the fields with the current values so the first display does not wait for
                // an event.
                ReadSlicerStatus();

            }
        }

        private void IsEnabled_ActualValueChanged(object sender, EventArgs<bool> e) {
            device_enabled = e.Data;
            OnPropertyChange(nameof(Status_str));
            OnPropertyChange(nameof(IsInTrouble));
        }

        private void Knife_StateChanged(object sender, EventArgs<SlicerAxisState> e) {
            knife_state = e.Data;
            OnPropertyChange(nameof(Status_str));
            OnPropertyChange(nameof(IsInTrouble));
        }

        private void Feed_StateChanged(object sender, EventArgs<SlicerAxisState> e) {
            feed_state = e.Data;
            OnPropertyChange(nameof(Status_str));
            OnPropertyChange(nameof(IsInTrouble));
        }

        private void ReadSlicerStatus() {
            feed              = slicer.Feed.Position.Value;
            feed_state        = slicer.Feed.State;
            knife             = slicer.Knife.Position.Value;
            knife_state       = slicer.Knife.State;
            device_enabled    = slicer.IsEnabled.ActualValue;
            device_fullreport = MakeFullReport();
        }


        private void RefreshView() {
            OnPropertyChange(nameof(FeedAxis_str));
            OnPropertyChange(nameof(KnifeAxis_str));
            OnPropertyChange(nameof(Status_str));
            OnPropertyChange(nameof(IsInTrouble));
        }

        /// <summary>
        /// A position change refreshes only the axis string; Status_str and the full report are not
        /// re-raised here.
        /// </summary>
        private void Feed_PositionChanged(object sender, EventArgs<Length> e) {
            feed = e.Data.Value;
            OnPropertyChange(nameof(FeedAxis_str));
        }

        private void Knife_PositionChanged(object sender, EventArgs<Length> e) {
            knife = e.Data.Value ;
            OnPropertyChange(nameof(KnifeAxis_str));
        }



        /// <summary>
        /// Scales the raw position by 1000 for the mm label. The space in the format is a literal
        /// and the zero alignment adds no padding, so 0.0012345678 gives "1.234 568 mm".
        /// </summary>
        public string FeedAxis_str => $"{(feed * 1000),0:0.000 000} mm";

        /// <summary>
        /// The knife position keeps one decimal, so 0.01234 gives "12.3 mm".
        /// </summary>
        public string KnifeAxis_str => $"{(knife * 1000),0:0.0} mm";

        public string Status_str {
            get {
                // Each read also rebuilds the stored full report from the current fields as a side
                // effect.
                device_fullreport = MakeFullReport();

                if(!device_available) return "Not Available";
                if(!device_enabled)   return "Encoders Disabled";

                // The checks run in priority order: availability, then encoders, then any axis
                // that is Unknown or NotAvailable. After that, Moving on either axis beats Ready,
                // and Ready on one axis is enough to show "Ready".
                if(feed_state  == SlicerAxisState.NotAvailable ||
                   feed_state  == SlicerAxisState.Unknown||
                   knife_state == SlicerAxisState.NotAvailable ||
                   knife_state == SlicerAxisState.Unknown)         return "Not ready";
                   
                if(feed_state  == SlicerAxisState.Moving  ||
                   knife_state == SlicerAxisState.Moving)           return "Moving";

                if(feed_state  == SlicerAxisState.Ready ||
                   knife_state == SlicerAxisState.Ready)            return "Ready";

                // Reached only by axis states outside those tested above.
                return "Unknown";
            }
        }


        private string MakeFullReport() {
            string report = "";
            string eol = Environment.NewLine;
            report += device_available ? "Available" + eol : "Not Available" + eol;
            // An unavailable device yields just the single availability line.
            if(!device_available) return report;

            report += device_enabled ? "Encoders Enabled" + eol : "Encoders Disabled" + eol;
            report += "feed state: " + feed_state.ToString() + eol;
            report += "feed " + FeedAxis_str + eol;
            report += "knife state: " + knife_state.ToString() + eol;
            report += "knife " + KnifeAxis_str + eol;

            return report;
        }

        public bool IsInTrouble {
            get {
                // Unlike in Status_str, an absent device does not count as trouble, and a Moving
                // axis never does. Disabled encoders do count, as does any axis that is Unknown or
                // NotAvailable.
                if(!device_available) return false;

                if(!device_enabled) return true;

                if(feed_state == SlicerAxisState.Unknown||
                   feed_state == SlicerAxisState.NotAvailable ||
                   knife_state == SlicerAxisState.Unknown||
                   knife_state == SlicerAxisState.NotAvailable) return true;

                return false;
            }
        }


        public bool IsVisible => true;

        public bool IsAvailable => device_available;


    }
}
