using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The mail server and sender, kept in an XML file.
    /// </summary>
    public interface IMailServiceConfiguration : INotifyPropertyChanged
    {
        string DefaultConfigFileFullPath { get; }

        void Load(string path);

        void Save(string path);
    }
}
