/*
 * Copies an autofunction's settings from the same-named autofunction in the active template. The
 * copy goes one of two ways: either everything except the reduced-area use and location, or only
 * those two. When there is no usable template, a fresh settings object from the autofunction
 * library stands in. Both update methods cast the settings to IReducedAreaSettings and notify the
 * definition afterwards.
 */
using System.Linq;
using AutoFunctionLibrarySem.Interfaces.Structures;
using AutoFunctionLibrarySem.Settings;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Gives an autofunction the settings of the same autofunction in the current template: the host's active
    /// tile-set template, or the autofunction library's own settings when there is none.
    /// </summary>
    public class AutofunctionsManager
    {
        private readonly ITileSetTemplatesService templatesService;

        public AutofunctionsManager(ITileSetTemplatesService templatesService)
        {
            this.templatesService = templatesService;
        }

        /// <summary>
        /// The reduced area's use and location are saved before CopyFrom and put back after it;
        /// without this the template's area would overwrite the one set for this tile set.
        /// </summary>
        public void UpdateAfSettingsAccordingToCurrentTemplate(IAutofunctionDefinition definition)
        {
            var reducedArea = (IReducedAreaSettings)definition.Settings;
            var (isUsed, location) = (reducedArea.IsUsed, reducedArea.Location);
            definition.Settings.CopyFrom(TemplateSettings(definition));
            (reducedArea.IsUsed, reducedArea.Location) = (isUsed, location);
            definition.NotifyChanged();
        }

        /// <summary>
        /// The counterpart of the method above: only the reduced area is taken from the template,
        /// and every other setting stays as it is.
        /// </summary>
        public void UpdateAfRaSettingsAccordingToCurrentTemplate(IAutofunctionDefinition definition)
        {
            var template = (IReducedAreaSettings)TemplateSettings(definition);
            var reducedArea = (IReducedAreaSettings)definition.Settings;
            reducedArea.IsUsed = template.IsUsed;
            reducedArea.Location = template.Location;
            definition.NotifyChanged();
        }

        /// <summary>
        /// The match is by Name, and the first one wins. A missing template, a template whose
        /// parameters are not SemAcquisitionParameters, or no same-named autofunction all give new
        /// library settings of the definition's own Type.
        /// </summary>
        private AutoFunctionLibrarySem.Interfaces.Settings.ISettings TemplateSettings(IAutofunctionDefinition definition)
        {
            var template = templatesService.ActivateTemplate?.PluginParametersObject as SemAcquisitionParameters;
            return template?.AutofunctionsDefinitions.FirstOrDefault(d => d.Name == definition.Name)?.Settings
                ?? AutofunctionSettings.Create(definition.Settings.Type);
        }
    }
}
