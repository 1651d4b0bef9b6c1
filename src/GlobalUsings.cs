// The view models name the host's message-dialog namespace both by importing it and, after importing its parent,
// as MessageDialog; this alias lets both forms compile.
global using MessageDialog = Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;

// PublicStates is likewise imported as a namespace and named as a qualifier after importing its parent.
global using PublicStates = Plugin.SEM.Infrastructure.PublicStates;

// The host's IJob is named both after importing its namespace and after importing only that namespace's parent.
global using IJob = Maps.Common.PerseusBase.Jobs.IJob;
