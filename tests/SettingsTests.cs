/*
 * Tests the SEM plugin's settings pages against the fixture's shared SemAppSettings. Each page
 * follows one cycle: ImportSettings copies stored values into the page, edits mark it dirty and
 * are checked against ranges, out-of-range values throw ValidationException, and Apply writes the
 * values back and clears the dirty flag. Other tests check that pages follow changes made directly
 * to the settings. They also cover the clear commands for calibration values and the notification
 * page's recipient checks, configuration file and test mail, which goes to a local SMTP sink.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        private readonly Started started = new Started();

        /// <summary>
        /// The live settings object: pages read from it, and Apply writes into it.
        /// </summary>
        private SemAppSettings Settings => started.Plugin.SettingsService.Settings;

        /// <summary>
        /// Single throws unless the plugin registers exactly one page of type T.
        /// </summary>
        private T Page<T>() => started.Plugin.SettingsPages.OfType<T>().Single();

        [Fact]
        public void MicroscopePageImportsValidatesAndApplies()
        {
            // The stored values are set before the import, so that ImportSettings can be seen
            // copying them.
            Settings.Stage.SettlingTime_ms = 200;
            Settings.Instrument.NavCamIsExternal = true;
            var page = Page<MicroscopeSettingsViewModel>();
            var changes = 0;
            page.AreSettingsChanged += (s, e) => changes++;

            page.ImportSettings();
            Assert.Equal(200, page.StageSettleDelay);
            Assert.True(page.NavCamIsExternal);
            // Importing doesn't count as an edit.
            Assert.False(page.IsDirty);

            page.StageSettleDelay = 500;
            // An optics delay of 60000 is accepted here, while a stage delay of 60001 is rejected
            // in the next test.
            page.OpticsSettleDelay = 60000;
            page.ElectronBeamWakeUpTime = 30;
            page.CriticalTileAcquisitionTime = TimeSpan.FromSeconds(90);
            page.StabilizeToSem = true;
            Assert.True(page.IsValid && page.IsDirty);
            // The edits raised AreSettingsChanged at least once.
            Assert.True(changes > 0);
            page.Apply();

            Assert.Equal(500, Settings.Stage.SettlingTime_ms);
            // The optics delay maps to the acquisition settling time, and the wake-up time maps to
            // the instrument's value in seconds.
            Assert.Equal(60000, Settings.Acquisition.SettlingTime_ms);
            Assert.Equal(30, Settings.Instrument.ElectronBeamWakeUpTime_s);
            Assert.Equal(TimeSpan.FromSeconds(90), Settings.Acquisition.CriticalTileAcquisitionTime);
            Assert.True(Settings.Stabilization.StabilizeToSem);
            Assert.False(page.IsDirty);
        }

        [Fact]
        public void ADelayOutOfRangeIsRejectedAndLeavesThePageInvalidUntilAGoodOne()
        {
            var page = Page<MicroscopeSettingsViewModel>();
            page.ImportSettings();

            // A rejected value throws and marks the page invalid without marking it dirty, and the
            // delay stays at 0.
            Assert.Throws<ValidationException>(() => page.StageSettleDelay = 60001);
            Assert.False(page.IsValid);
            Assert.False(page.IsDirty);
            Assert.Equal(0, page.StageSettleDelay);
            Assert.Throws<ValidationException>(() => page.OpticsSettleDelay = -1);
            Assert.Throws<ValidationException>(() => page.ElectronBeamWakeUpTime = -1);

            // Good values restore validity and leave the page dirty.
            page.StageSettleDelay = 0;
            page.OpticsSettleDelay = 10;
            Assert.True(page.IsValid);
            Assert.True(page.IsDirty);
        }

        [Fact]
        public void StabilizeToSemShowsOnAVolumeScope()
        {
            var page = Page<MicroscopeSettingsViewModel>();
            // The option is hidden until the microscope is a volume scope. The page follows the
            // change without a new import.
            Assert.False(page.StabilizeToSemVisible);
            started.Microscope.IsVolumeScope = true;
            Assert.True(page.StabilizeToSemVisible);
        }

        [Fact]
        public void ClearCommandsWorkOnlyWhileThereIsSomethingToClear()
        {
            var page = Page<MicroscopeSettingsViewModel>();
            started.Microscope.SetHfwCorrectionMultiplier(BeamType.Electron, 1.05);
            started.Microscope.SetScanRotationCalibrationOffset(BeamType.Electron, new Angle(2, AngleUnit.Degrees));
            started.Host.ImageData.HasNavigationImageAlignment = true;
            // RefreshSettings reads the microscope's calibration values into the page.
            page.RefreshSettings();
            // The multiplier 1.05 shows here as 5. After clearing, the multiplier 1 shows as 0.
            Assert.Equal(5, page.HfwCorrectionValue.RawValue, 9);
            Assert.Equal(2, page.ScanRotationAlignmentValue.Degrees);
            Assert.True(page.ClearHfwCorrectionValueCommand.CanExecute(null));
            Assert.True(page.ClearScanRotationAlignmentValueCommand.CanExecute(null));
            Assert.True(page.ClearNavCamAlignmentEnabled);

            page.ClearHfwCorrectionValueCommand.Execute(null);
            page.ClearScanRotationAlignmentValueCommand.Execute(null);
            // Each clear command resets its value and then disables itself.
            page.ClearNavCamAlignmentCommand.Execute(null);

            Assert.Equal(1, started.Microscope.GetHfwCorrectionMultiplier(BeamType.Electron));
            Assert.Equal(0, page.HfwCorrectionValue.RawValue, 9);
            // After clearing, the microscope has no scan rotation offset, which the page shows as
            // 0 degrees.
            Assert.Null(started.Microscope.GetScanRotationCalibrationOffset(BeamType.Electron));
            Assert.Equal(0, page.ScanRotationAlignmentValue.Degrees);
            Assert.False(page.ClearHfwCorrectionValueCommand.CanExecute(null));
            Assert.False(page.ClearScanRotationAlignmentValueCommand.CanExecute(null));
            Assert.False(started.Host.ImageData.HasNavigationImageAlignment);
            Assert.False(page.ClearNavCamAlignmentEnabled);
        }

        [Fact]
        public void AdvancedPageImportsAndAppliesTheServiceAddresses()
        {
            var page = Page<AdvancedSettingsViewModel>();
            page.ImportSettings();
            // Import copies the XTUI address from the settings and the processing port from the
            // host service.
            Assert.Equal(Settings.XtuiSettings.ServiceAddress, page.XTUIAddress);
            Assert.Equal(started.Host.ProcessingService.ServicePort, page.ProcessingServicePort);
            Assert.False(page.IsDirty);

            page.XTUIAddress = "127.0.0.1";
            page.XTUIPort = 7000;
            page.ProcessingServicePort = 9000;
            // This flag is stored as SuspendProcessingWhenManualStop.
            page.ProcessingAfterStopEnabled = true;
            Assert.True(page.IsDirty);
            page.Apply();

            Assert.Equal("127.0.0.1", Settings.XtuiSettings.ServiceAddress);
            Assert.Equal(7000, Settings.XtuiSettings.ServicePort);
            Assert.Equal(9000, started.Host.ProcessingService.ServicePort);
            Assert.True(Settings.Processing.SuspendProcessingWhenManualStop);
            Assert.False(page.IsDirty);
        }

        [Fact]
        public void AdvancedPageReraisesTheStopFlagWhenProcessingSettingsAreReplaced()
        {
            var page = Page<AdvancedSettingsViewModel>();
            var changed = new List<string>();
            page.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Replacing the whole Processing object, not only a flag on it, must still raise
            // PropertyChanged for the page's flag.
            Settings.Processing = new ProcessingSettings();

            Assert.Contains(nameof(page.ProcessingAfterStopEnabled), changed);
        }

        [Fact]
        public void NotificationPageValidatesRecipientsWhileSendingAndTheConfigurationFile()
        {
            var page = Page<NotificationSettingsViewModel>();
            // Errors are read through IDataErrorInfo, where an empty string means valid.
            var errors = (IDataErrorInfo)page;
            page.RecipientAddresses = "one@example.com; not an address";
            // Recipients are not checked while notifications are off.
            Assert.Equal("", errors[nameof(page.RecipientAddresses)]);

            page.SendEmailNotifications = true;
            Assert.StartsWith("Invalid format.", errors[nameof(page.RecipientAddresses)]);
            // Spaces around addresses and a trailing separator are accepted.
            page.RecipientAddresses = " one@example.com ;two@example.com; ";
            Assert.Equal("", errors[nameof(page.RecipientAddresses)]);

            page.ConfigFileFullPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // A path to a file that doesn't exist is rejected.
            Assert.Equal("Configuration file does not exists or is not accessible", errors[nameof(page.ConfigFileFullPath)]);
            Assert.False(page.IsConfigFileValid);
        }

        [Fact]
        public void NotificationPageLoadsTheConfigurationWhenThePathChangesAndSavesItOnApply()
        {
            var page = Page<NotificationSettingsViewModel>();
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, "<MailService SmtpServer=\"127.0.0.1\" SmtpPort=\"2525\" Sender=\"scope@example.com\"/>");
            // The page keeps one configuration object, which loading a new path fills in.
            var configuration = (MailServiceConfiguration)page.MailServiceConfiguration;

            // Setting the path loads the file, so the port 2525 appears at once.
            page.ConfigFileFullPath = path;
            Assert.Equal(2525, configuration.SmtpPort);
            page.SendEmailNotifications = true;
            page.RecipientAddresses = " one@example.com ; two@example.com";
            configuration.Sender = "microscope@example.com";
            // Apply splits and trims the recipients, stores the path and writes the configuration
            // back to the file with its new sender.
            page.Apply();

            Assert.Equal(new[] { "one@example.com", "two@example.com" }, Settings.EmailNotification.Recipients);
            Assert.True(Settings.EmailNotification.Enabled);
            Assert.Equal(path, Settings.EmailNotification.ConfigFileFullPath);
            Assert.Contains("microscope@example.com", File.ReadAllText(path));
            Assert.False(page.IsDirty);

            // A path inside a folder that doesn't exist makes Apply fail and keeps the page dirty.
            page.ConfigFileFullPath = Path.Combine(path + ".missing", "mail.xml");
            Assert.Equal(ApplySettingsResult.Failed, page.Apply());
            Assert.True(page.IsDirty);
            File.Delete(path);
        }

        [Fact]
        public void ATestMailGoesToTheConfiguredServer()
        {
            // A local SMTP listener on its own port. Mail completes with the text of the received
            // message.
            var sink = new SmtpSink();
            var page = MailPage(sink.Port, "one@example.com; two@example.com");

            page.SendTestMailCommand.Execute(null);

            // Waits up to ten seconds for the mail to arrive.
            Assert.True(sink.Mail.Wait(10000));
            Assert.Contains("Subject: Test email", sink.Mail.Result);
            Assert.Contains("All recipients: one@example.com, two@example.com", sink.Mail.Result);
            // The command is re-enabled once sending is done.
            Assert.True(Started.WaitFor(() => page.SendTestMailCommand.CanExecute(null)));
            Assert.Empty(started.Host.Dialogs.Shown);
        }

        [Fact]
        public void ATestMailToBadRecipientsOrAMissingServerShowsAnError()
        {
            // The test expects no server on port 1.
            var page = MailPage(1, "not an address");

            page.SendTestMailCommand.Execute(null);
            // Invalid recipients are caught before sending: the dialog is shown at once, and the
            // command stays enabled.
            Assert.Equal("Cannot send the test email. Invalid format of the recipients.", started.Host.Dialogs.Shown.Single().Text);
            Assert.True(page.SendTestMailCommand.CanExecute(null));

            page.RecipientAddresses = "one@example.com";
            page.SendTestMailCommand.Execute(null);
            // With a valid recipient, the send failure arrives asynchronously as a second dialog.
            Assert.True(Started.WaitFor(() => started.Host.Dialogs.Shown.Count == 2));
            Assert.Equal("Cannot send the test email.", started.Host.Dialogs.Shown[1].Text);
            Assert.True(Started.WaitFor(() => page.SendTestMailCommand.CanExecute(null)));
        }

        [Fact]
        public void AmiraPageMirrorsTheProcessingFlags()
        {
            var page = Page<AmiraSettingsViewModel>();
            // The page reads the live settings, not an imported copy.
            Settings.Processing.LiveTrackerEnabled = true;
            Assert.True(page.LiveTrackerEnabled);

            // A replaced Processing object is followed too, and flags left unset on it read false.
            Settings.Processing = new ProcessingSettings { GenerateAmiraInfoFiles = true };
            Assert.True(page.GenerateInfoFiles);
            Assert.False(page.LiveTrackerEnabled);

            page.ImportSettings();
            page.LiveTrackerEnabled = true;
            page.AmiraPrecomputeEnabled = true;
            page.GenerateInfoFiles = false;
            Assert.True(page.IsDirty);
            page.Apply();
            Assert.True(Settings.Processing.LiveTrackerEnabled);
            Assert.True(Settings.Processing.AmiraPrecomputeEnabled);
            Assert.False(Settings.Processing.GenerateAmiraInfoFiles);
            Assert.False(page.IsDirty);
        }

        [Fact]
        public void TilePreviewPageAppliesEachBeamsGrabSettings()
        {
            var page = Page<SemTilePreviewSettingsViewModel>();
            var electron = page.ElectronBeamSettings;
            Assert.True(electron.Enabled);
            // The electron beam offers 6144 × 4096 but not 4096 × 4096.
            Assert.DoesNotContain(new ScanResolution(4096, 4096), electron.AvailableResolutions);
            Assert.Contains(new ScanResolution(6144, 4096), electron.AvailableResolutions);

            electron.ScanResolution = new ScanResolution(1536, 1024);
            electron.DwellTime = new Dwell(3, TimeUnit.MicroSeconds);
            page.IonBeamSettings.NumberOfFrames = 4;
            Assert.True(page.IsDirty);
            page.Apply();

            var electronPreview = Settings.PreviewSettings.First(p => p.BeamType == BeamType.Electron);
            Assert.Equal(new ScanResolution(1536, 1024), electronPreview.ScanResolution);
            Assert.Equal(3e-6, electronPreview.DwellTime.RawValue, 12);
            // The ion frame count is stored as ReferenceNumberOfFrames of the ion preview
            // parameters.
            Assert.Equal(4, Settings.PreviewSettings.First(p => p.BeamType == BeamType.Ion).MeaSettings.ReferenceNumberOfFrames);
            Assert.False(page.IsDirty);
        }

        [Fact]
        public void GrabSettingsRejectDwellAndFramesOutOfRange()
        {
            var electron = Page<SemTilePreviewSettingsViewModel>().ElectronBeamSettings;
            // Changing the resolution first makes these settings dirty, so they stay dirty after
            // the rejections below, unlike the microscope page.
            electron.ScanResolution = new ScanResolution(1536, 1024);

            // 40 ns and 2 ms are both outside the dwell range, and 0 and 257 are outside the frame
            // range. 256 is accepted.
            Assert.Throws<ValidationException>(() => electron.DwellTime = new Dwell(40, TimeUnit.NanoSeconds));
            Assert.False(electron.IsValid);
            Assert.True(electron.IsDirty);
            Assert.Throws<ValidationException>(() => electron.DwellTime = new Dwell(2, TimeUnit.MilliSeconds));
            Assert.Throws<ValidationException>(() => electron.NumberOfFrames = 257);
            Assert.Throws<ValidationException>(() => electron.NumberOfFrames = 0);
            electron.NumberOfFrames = 256;
            Assert.True(electron.IsValid);
            // After the rejections, the dwell is 1e-6.
            Assert.Equal(1e-6, electron.DwellTime.RawValue, 12);
        }

        [Fact]
        public void TilePreviewPageRebuildsWhenThePreviewSettingsAreReplaced()
        {
            var page = Page<SemTilePreviewSettingsViewModel>();
            var ion = new SemAcquisitionParameters(BeamType.Ion) { ScanResolution = new ScanResolution(3072, 2048) };

            // Replacing the list rebuilds the beam settings from the new ion parameters.
            Settings.PreviewSettings = new List<Plugin.SEM.Interfaces.ISemAcquisitionParameters> { new SemAcquisitionParameters(BeamType.Electron), ion };

            Assert.Equal(new ScanResolution(3072, 2048), page.IonBeamSettings.ScanResolution);
        }

        private NotificationSettingsViewModel MailPage(int port, string recipients)
        {
            var page = Page<NotificationSettingsViewModel>();
            var configuration = (MailServiceConfiguration)page.MailServiceConfiguration;
            configuration.SmtpServer = "127.0.0.1";
            configuration.SmtpPort = port;
            page.SendEmailNotifications = true;
            page.RecipientAddresses = recipients;
            return page;
        }
    }
}
