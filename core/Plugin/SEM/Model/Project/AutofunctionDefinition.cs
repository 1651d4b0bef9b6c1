using AutoFunctionLibrarySem.Interfaces.Settings;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class AutofunctionDefinition : IAutofunctionDefinition
    {
        public AutofunctionDefinition(ISettings settings)
        {
            Settings = settings;
        }

        public ISettings Settings { get; }

        public bool OnceSelected { get; set; }

        public bool BriefSelected { get; set; }

        public bool LocalSelected { get; set; }
    }
}
