// The first commit names the host's message-dialog namespace both by importing it and, after importing its parent,
// as MessageDialog; this alias lets both forms compile.
global using MessageDialog = Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
