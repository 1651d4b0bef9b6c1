/*
 * Shared ICommand plumbing for the processing setup commands. The public CanExecute and Execute
 * forward to a RelayCommand, whose predicate calls the subclass's CanExecute and whose action
 * calls its ExecuteAsync. During a run, the tile layer selected when it started is held in a
 * concurrent set, so IsExecuting answers per layer. Each property change on the shared view model
 * goes to the subclass, which decides when to call RaiseCanExecuteChanged.
 */
using Plugin.SEM.Infrastructure.Shared;
using Maps.Plugins.ViewModels;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces;
using Maps.Logging;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public abstract class ProcessingSetupCommandBase : BindableBase, ICommand
    {
        protected const string MessageLoading = "Loading...";
        protected const string MessageNotAvailable = "Processing service is not availabe";
        protected const string MessageResetting = "Reseting...";
        protected const string MessagePausing = "Pausing...";
        protected const string MessageProcessing = "Processing...";
        protected const string MessageNoProcessing = "No plane is being processed";

        private readonly RelayCommand coreCommand;
        private readonly IDispatcherService dispatcherService;

        /// <summary>
        /// A set rather than a flag, so the same command can run for several tile layers and
        /// IsExecuting answers for the currently selected one.
        /// </summary>
        private ConcurrentDictionary<ITileLayer, byte> executingTileLayers = new ConcurrentDictionary<ITileLayer, byte>();
        protected readonly ProcessingSetupViewModel processingSetupViewModel;

        public ProcessingSetupCommandBase(ProcessingSetupViewModel processingSetupViewModel, IDispatcherService dispatcherService)
        {
            this.dispatcherService = dispatcherService;
            this.processingSetupViewModel = processingSetupViewModel;

            coreCommand = new RelayCommand(async (parameter) =>
            {
                // The layer is captured once, so the layer added here is the one removed in
                // finally even if the selection changes during the run.
                var tileLayer = processingSetupViewModel.TileLayer;

                // A null TileLayer makes ConcurrentDictionary.TryAdd throw ArgumentNullException
                // here, outside the try block, so that case is neither logged nor wrapped.
                executingTileLayers.TryAdd(tileLayer, 0);
                // IsExecuting has just changed for the selected layer, and subclasses read it in
                // CanExecute, so both are re-raised before the work starts.
                OnPropertyChanged(nameof(this.IsExecuting));
                RaiseCanExecuteChanged();

                try
                {
                    Log.Write($"[+] Processing setup command {Name} started on {tileLayer.DisplayName}", LogSeverity.Report, "Developer2");
                    await ExecuteAsync();
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Cancellation ends the run quietly. Any other failure is logged and rethrown
                    // wrapped with the command Name, for example "Pause command failed".
                    Log.Write($"Processing setup command failed ({this.GetType().Name}). Exception:\r\n" + ex.ToString(), nameof(LogKind.InternalError), nameof(ProcessingSetupCommandBase));
                    throw new Exception($"{Name} command failed", ex);
                }
                finally
                {
                    // Removes this run's layer, so the layers still running stay executing.
                    executingTileLayers.TryRemove(tileLayer, out _);
                    OnPropertyChanged(nameof(this.IsExecuting));
                    RaiseCanExecuteChanged();
                    Log.Write($"[-] Processing setup command {Name} finished on {tileLayer.DisplayName}", LogSeverity.Report, "Developer2");
                }
            }, (parameter) => this.CanExecute());

            processingSetupViewModel.PropertyChanged += (s, e) =>
            {
                this.OnProcessingSetupViewModelPropertyChanged(e.PropertyName);
            };
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return this.coreCommand.CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this.coreCommand.Execute(parameter);
        }

        /// <summary>
        /// This is set as a side effect of every CanExecute query, so it reflects the last
        /// evaluation. Null means the command can run.
        /// </summary>
        public string CannotExecuteReason { get => Get(); set => Set(value); }

        protected abstract string Name { get; }

        public virtual bool IsExecuting => this.executingTileLayers.Keys.Contains(processingSetupViewModel.TileLayer);

        protected virtual void OnProcessingSetupViewModelPropertyChanged(string propertyName)
        {
        }

        protected virtual bool CanExecute()
        {
            return true;
        }

        protected virtual Task ExecuteAsync()
        {
            return Task.CompletedTask;
        }

        public void RaiseCanExecuteChanged()
        {
            // Raising through the dispatcher with BeginInvoke makes handlers run on the
            // dispatcher's thread even when this is called from view model events or after an
            // await. The caller does not wait for the handlers.
            this.dispatcherService.BeginInvoke(() =>
            {
                this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
