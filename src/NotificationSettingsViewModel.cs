/*
 * Lets a settings tab edit e-mail notification settings: the recipient list, the enable flag and
 * the path of the mail service configuration file. ImportSettings copies them from the settings
 * service and Apply writes them back. Edits to these properties, or change events from the shared
 * mail configuration object, set IsDirty, and every IsDirty assignment raises AreSettingsChanged.
 * Setting the configuration path checks that the file exists and reloads the configuration from
 * it. Recipients are kept as one semicolon-separated string, which is parsed for the validation
 * rule, for Apply and before an asynchronous test mail; the send command is disabled while that
 * mail is being sent.
 */
using System;
using System.Windows.Input;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Interfaces;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using System.Collections.Generic;
using Maps.Plugins.ViewModels.Validation.Base;
using System.Linq;
using System.Windows.Forms;
using Maps.Common.Services;
using System.IO;
using System.Net.Mail;
using System.Text.RegularExpressions;
using Maps.LoggingService;
using MapsServices = Maps.Common.Services.MapsServices;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using System.Threading.Tasks;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    /// <summary>
    /// ViewModel to be used for the notifications settings tab. Should be able to alter the AppSettings.
    /// </summary>
    public class NotificationSettingsViewModel : ValidationViewModelBase, ISettings
    {

        #region Fields

        private readonly ISemSettingsService semAppSettingsService;
        private readonly ISemProjectHelper semProjectHelper;
        /// <summary>
        /// Set only for the duration of ImportSettings, so that configuration change events raised
        /// while loading do not mark the settings dirty.
        /// </summary>
        private bool isImporting;
        private string recipientAddresses;
        private string configFileFullPath;
        private bool sendEmailNotifications;
        private bool isDirty;
        private bool isConfigFileValid;
        /// <summary>
        /// Backs the CanExecute of SendTestMailCommand. SendMailExecute sets it first and clears it
        /// on both its early-return path and its normal path.
        /// </summary>
        private bool sendTestMailCommandIsExecuting;
        /// <summary>
        /// Used to delimit recipient addresses in the settings backend
        /// </summary>
        private const char EmailSeparator = ';';
        #endregion

        #region Events

        /// <summary>
        ///     Fired when the settings state changes
        /// </summary>
        public event EventHandler AreSettingsChanged;

        #endregion

        #region Constructors
        /// <summary>
        ///     Constructor.
        /// </summary>
        public NotificationSettingsViewModel(ISemSettingsService semAppSettingsService, ISemProjectHelper semProjectHelper)
        {
            this.semAppSettingsService = semAppSettingsService;
            this.semProjectHelper = semProjectHelper;
            SendTestMailCommand = new MapsCommand(
                SendMailExecute,
                () => !sendTestMailCommandIsExecuting);
            // Only re-raises change notifications for the two properties; their values still come
            // from this view model's own fields.
            semAppSettingsService.PropertyChanged += SemAppSettingsService_PropertyChanged;
            // Every PropertyChanged from this shared configuration object marks the view model
            // dirty unless an import is running.
            MailServiceConfiguration = semProjectHelper.MailService.Configuration;
            MailServiceConfiguration.PropertyChanged += MailServiceConfiguration_PropertyChanged;
            CreateValidationRules();

            OnPropertyChanged("RecipientAddresses");
            OnPropertyChanged("ConfigFileFullPath");
        }

        private void MailServiceConfiguration_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A Load during ImportSettings raises configuration changes that would otherwise leave
            // the settings dirty right after importing.
            if (!isImporting)
            {
                IsDirty = true;
            }
        }

        private void SemAppSettingsService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("RecipientAddresses");
            OnPropertyChanged("SendEmailNotifications");
        }
        #endregion

        #region Properties

        /// <summary>
        /// MailServiceConfiguration
        /// </summary>
        public IMailServiceConfiguration MailServiceConfiguration { get;}

        /// <summary>
        ///     The semicolon-separated list of e-mail addresses to notify
        /// </summary>
        public string RecipientAddresses
        {
            get => recipientAddresses;
            set
            {
                if (recipientAddresses != value)
                {
                    recipientAddresses = value;
                    IsDirty = true;
                    OnPropertyChanged("RecipientAddresses");
                }
            }
        }

        /// <summary>
        ///     The full path of the mail service configuration file
        /// </summary>
        public string ConfigFileFullPath
        {
            get => configFileFullPath;
            set
            {
                if (value != configFileFullPath)
                {
                    configFileFullPath = value;
                    IsDirty = true;
                    OnPropertyChanged("ConfigFileFullPath");
                    // Runs only when the path really changes: it stores the file-exists result in
                    // IsConfigFileValid and loads the file into the shared configuration.
                    ValidateConfigAndReload();
                }
            }
        }

        /// <summary>
        ///     The default full path of the mail service configuration file
        /// </summary>
        public string DefaultConfigFileFullPath => MailServiceConfiguration.DefaultConfigFileFullPath;

        /// <summary>
        ///     If set to true, email notifications are sent
        /// </summary>
        public bool SendEmailNotifications
        {
            get => sendEmailNotifications;
            set
            {
                if (sendEmailNotifications != value)
                {
                    sendEmailNotifications = value;
                    IsDirty = true;
                    OnPropertyChanged("SendEmailNotifications");
                    // RecipientAddresses is re-raised because its validation rule depends on this
                    // flag; when notifications are off, any recipient text passes.
                    OnPropertyChanged("RecipientAddresses");
                }
            }
        }

        /// <summary>
        /// Tries to parse the emails from "RecipientAddresses"
        /// </summary>
        /// <returns>
        /// <see langword="Item1"/> <see langword="bool"/> True: If parsing did not throw exception <br/>
        /// <see langword="Item2"/> <see cref="IEnumerable{T}"/> of <see langword="string"/> : RecipientAddresses split by "EmailSeparator", containing only non-empty items
        /// </returns>
        private (bool success, IEnumerable<string> recipients) TryParseRecipients()
        {
            // MailAddress throws FormatException for bad syntax. Any other exception propagates to
            // the outer catch, which turns the whole result into failure.
            bool IsMailvalid(string address)
            {
                try
                {
                    var _ = new MailAddress(address).Address;
                    return true;
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            try
            {
                if (!string.IsNullOrEmpty(RecipientAddresses))
                {
                    var recipients = RecipientAddresses.Split(
                       new[] { EmailSeparator },
                       StringSplitOptions.RemoveEmptyEntries).Where(s => !Regex.IsMatch(s, @"^\s*$"))
                        .Select(s => Regex.Replace(Regex.Replace(s, @"^\s+", ""), @"\s+$", ""));
                    // The sequence is lazy, so the split and regexes run again each time it is
                    // enumerated. Success needs at least one entry with every entry valid; on
                    // failure the entries are still returned to the caller.
                    return (recipients.Any() && recipients.All(IsMailvalid), recipients);
                }
            }
            catch (Exception)
            {
                return (false, new List<string>(0));
            }
            // Null or empty input yields failure with no recipients.
            return (false, new List<string>(0));
        }

        /// <summary>
        ///     Fires if a notification setting has changed.
        /// </summary>
        private void OnAreSettingsChanged()
        {
            AreSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Returns true if the settings are valid
        /// </summary>
        public bool IsValid => true;

        /// <summary>
        ///     Returns true if the settings have been modified
        /// </summary>
        public bool IsDirty
        {
            get => isDirty;
            set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    OnPropertyChanged("IsDirty");
                }
                // Raised on every assignment, even when the value does not change.
                OnAreSettingsChanged();
            }
        }

        /// <summary>
        ///     <see langword="true" /> if the set <see cref="ConfigFileFullPath"/> is a valid file path
        /// </summary>
        public bool IsConfigFileValid
        {
            get => isConfigFileValid;
            set
            {
                if (value != isConfigFileValid)
                {
                    isConfigFileValid = value;
                    // A change in file validity counts as a modification in its own right.
                    IsDirty = true;
                    //invoke the change of both itself and ConfigFileFullPath, since they are dependent
                    OnPropertyChanged("IsConfigFileValid");
                    // Re-raising the path makes bindings re-evaluate its validation rule.
                    OnPropertyChanged("ConfigFileFullPath");
                }
            }
        }

        private bool ValidateConfigFile()
        {
            // The assignment both stores and returns the result. File.Exists gives false for a
            // null or empty path, so a missing path shows as invalid and may flip IsDirty.
            return IsConfigFileValid = File.Exists(ConfigFileFullPath);
        }

        private void ValidateConfigAndReload()
        {
            if (ValidateConfigFile())
            {
                try
                {
                    // An existing file can still fail to load; that failure marks the path invalid
                    // instead of propagating.
                    MailServiceConfiguration.Load(ConfigFileFullPath);
                }
                catch (Exception)
                {
                    IsConfigFileValid = false;
                    OnPropertyChanged("ValidateConfigAndReload");
                }
            }
        }
        #endregion

        /// <summary>
        ///     Imports the settings configuration data
        /// </summary>
        public void ImportSettings()
        {
            isImporting = true;
            // Joining with "; " round-trips through TryParseRecipients, which trims each entry.
            // The setters called here mark the settings dirty until the reset below.
            RecipientAddresses = string.Join("; ", semAppSettingsService.Settings.EmailNotification.Recipients.ToList());
            SendEmailNotifications = semAppSettingsService.Settings.EmailNotification.Enabled;
            ConfigFileFullPath = semAppSettingsService.Settings.EmailNotification.ConfigFileFullPath;
            // Reloads even when the imported path equals the current one, because the setter skips
            // validation when the value is unchanged.
            ValidateConfigAndReload(); 
            // Clears the dirty state that the property setters above set during the import.
            IsDirty = false;
            isImporting = false;
        }
          
        /// <summary>
        ///     Refreshes the UI settings.
        /// </summary>
        public void RefreshSettings()
        {}

        /// <summary>
        ///     Applies and saves the configuration settings.
        /// </summary>
        /// <returns>The resultiong state</returns>
        public ApplySettingsResult Apply()
        {
            semAppSettingsService.Settings.EmailNotification.Recipients.Clear();
            // Stores the parsed entries whatever the success flag says; an empty or invalid list
            // is written as-is.
            semAppSettingsService.Settings.EmailNotification.Recipients.AddRange(TryParseRecipients().recipients);
            semAppSettingsService.Settings.EmailNotification.Enabled = SendEmailNotifications;
            semAppSettingsService.Settings.EmailNotification.ConfigFileFullPath = ConfigFileFullPath;
            // With a blank path, nothing is saved and the path is marked invalid, yet Apply still
            // reports Ok.
            if (!string.IsNullOrWhiteSpace(ConfigFileFullPath))
            {
                try
                {
                    // On a save failure, Apply returns Failed and leaves IsDirty unchanged. By
                    // that point the notification fields in the settings service have already been
                    // updated.
                    MailServiceConfiguration.Save(ConfigFileFullPath);
                }
                catch (Exception e)
                {
                    IsConfigFileValid = false;
                    Log.Error(this, "Could not save the mail configuration", e);
                    return ApplySettingsResult.Failed;
                }
            }
            else
            {
                IsConfigFileValid = false;
            }
            IsDirty = false;
            return ApplySettingsResult.Ok;
        }

        /// <summary>
        /// The creation of the validation rules
        /// </summary>
        private void CreateValidationRules()
        {
            // The recipient rule passes whenever notifications are disabled; otherwise it requires
            // TryParseRecipients to succeed.
            Rules.Add(
                nameof(RecipientAddresses),
                () => $@"Invalid format. Use this syntax:
example@example.com; example2@example.com;",
                () => !SendEmailNotifications ||TryParseRecipients().success);

            // Because ValidateConfigFile is the rule's predicate, each evaluation of the rule also
            // updates IsConfigFileValid.
            Rules.Add(nameof(ConfigFileFullPath), () => "Configuration file does not exists or is not accessible",
                ValidateConfigFile);
        }

        /// <summary>
        /// <see cref="IMapsCommand"/>: Command associated with the 'Send Test Mail' button
        /// </summary>
        public IMapsCommand SendTestMailCommand { get; }

        /// <summary>
        /// Executed by the ICommand of the button.
        /// In success, sends a test mail to the recipients; in failure, displays an error
        /// message dialog.
        /// </summary>
        private async void SendMailExecute(object args)
        {
            sendTestMailCommandIsExecuting = true;
            // Disables the button at once so the test mail cannot be started twice while one is in
            // progress.
            SendTestMailCommand.RaiseCanExecuteChanged();
            var success = TryParseRecipients();
            var recipients = success.recipients.ToArray();
            // Also rejects a parse that succeeded but produced no addresses.
            if (!success.success || !recipients.Any())
            {
                MapsServices.GetService<IDialogFactoryService>()
                    .CreateSimpleMessageBoxDialog(
                        "Error",
                        $"Cannot send the test email. Invalid format of the recipients.",
                        ButtonPreset.OK,
                        DialogIcon.Error).ShowDialog();
                sendTestMailCommandIsExecuting = false;
                SendTestMailCommand.RaiseCanExecuteChanged();
                return;
            }

            try
            {
                // The body lists every recipient and the local creation time. The subject and the
                // first body line are fixed text.
                await semProjectHelper.MailService.SendAsync("Test email",
                    $@"Test email

Created: {DateTime.Now:d MMMM yyyy HH:mm:ss}
All recipients: {string.Join(", ", recipients)}"
                    , false, recipients, new string[0]);
                // Keeps the command disabled for another 1.5 s after the send completes.
                await Task.Delay(1500);
            }
            catch (Exception e)
            {
                Log.Error(this,"Could not send email", e);
                MapsServices.GetService<IDialogFactoryService>()
                    .CreateSimpleMessageBoxDialog(
                        "Error",
                        $"Cannot send the test email.",
                        ButtonPreset.OK,
                        DialogIcon.Error).ShowDialog();
            }
            // Re-enables the command after a success or a reported failure.
            sendTestMailCommandIsExecuting = false;
            SendTestMailCommand.RaiseCanExecuteChanged();
        }

        private bool SendMailCanExecute(object args)
        {
            return !sendTestMailCommandIsExecuting;
        }

        /// <summary>
        /// Returns an ICommand that opens a FileDialog
        /// </summary>
        public ICommand BrowseConfigFileCommand => new MapsCommand(InvokeOpenFileDialog);

        private void InvokeOpenFileDialog(object parameter)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                RestoreDirectory = true,
                Filter = "Configuration files (*.xml)|*.xml",
                DefaultExt = "xml",
                Multiselect = false,
                Title = "Select configuration file"
            };

            // The parameter is taken as the current path. A non-string parameter becomes null,
            // File.Exists returns false, and the dialog opens without a preset folder or file.
            if (File.Exists(parameter as string))
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(parameter as string) ?? string.Empty;
                openFileDialog.FileName = Path.GetFileName(parameter as string);
            }

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                ConfigFileFullPath = openFileDialog.FileName;
                // Reloads even if the same file was chosen again, because the setter only
                // validates when the path changes.
                ValidateConfigAndReload();
            }
            openFileDialog.Dispose();
        }
    }
}
