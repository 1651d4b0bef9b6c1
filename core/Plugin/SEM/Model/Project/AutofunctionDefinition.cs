/*
 * Describes one autofunction of a tile set. It is built from the library's info, taking the info's
 * display name and new settings made for the info's type, and it serves as its own description.
 * The selection flags and the tile-list guid raise changes through BindableBase. Settings has no
 * setter, so NotifyChanged lets an owner announce a change made inside the settings object.
 */
using System;
using AutoFunctionLibrarySem.Interfaces.Settings;
using AutoFunctionLibrarySem.Settings;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Autofunctions;

namespace Plugin.SEM.Model.Project
{
    public class AutofunctionDefinition : BindableBase, IAutofunctionDefinition, IAutofunctionDescription
    {
        public AutofunctionDefinition(AutoFunctionInfo info)
        {
            Name = info.DisplayName;
            Settings = AutofunctionSettings.Create(info.Type);
            // Each definition gets a new guid, so two definitions made from the same info still
            // get distinct reduced-area guids.
            ReducedAreaGuid = Guid.NewGuid();
        }

        public string Name { get; }

        public string DisplayName => Name;

        public IAutofunctionDescription AutofunctionDescription => this;

        public ISettings Settings { get; }

        /// <summary>The annotation layer of the part of the frame that the autofunction images.</summary>
        public Guid? ReducedAreaGuid { get; set; }

        public bool AlignSelected { get => Get<bool>(); set => Set(value); }

        public bool BriefSelected { get => Get<bool>(); set => Set(value); }

        public bool LocalSelected { get => Get<bool>(); set => Set(value); }

        public bool OnceSelected { get => Get<bool>(); set => Set(value); }

        public Guid? SelectedTilesListGuid { get => Get<Guid?>(); set => Set(value); }

        public void NotifyChanged()
        {
            OnPropertyChanged(nameof(Settings));
        }
    }
}
