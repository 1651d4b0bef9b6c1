using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using System;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    /// <summary>
    /// Represents an AF method selection item
    /// </summary>
    public class AfModeSelectionItem : BindableBase
    {
        #region Properties

        /// <summary>
        /// Gets the display name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets the enum equivalent type
        /// </summary>
        public AligningType? Type { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an instance of AfModeSelectionItem class
        /// </summary>
        public AfModeSelectionItem(string displayName, AligningType? type = null)
        {
            DisplayName = displayName;
            Type = type;
        }

        /// <summary>
        /// DisplayName stays null here, so ToString returns null until a derived constructor
        /// assigns it.
        /// </summary>
        public AfModeSelectionItem(AligningType type)
        {
            Type = type;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Determines if the AF method can be selected for the specified AF definition
        /// </summary>
        public virtual bool CanServe(IAutofunctionDefinition afDef)
        {
            // The same cast is repeated in each check; a definition that does not implement
            // IAutofunctionDefinitionNoExtDep makes it null and the property access throws.
            if (afDef.BriefSelected && Type == AligningType.Brief)
                return true;
            if (afDef.LocalSelected && Type == AligningType.Local)
                return true;
            if (afDef.OnceSelected && Type == AligningType.Once)
                return true;

            return false;
        }

        #endregion
    }

    /// <summary>
    /// Represents the 'None' item
    /// </summary>
    public class AfNoneModeSelectionItem : AfModeSelectionItem
    {
        public AfNoneModeSelectionItem() : base("AfModeSelectionItem.None") { }
    }

    /// <summary>
    /// Represents the 'Ellipsis' item
    /// </summary>
    public class AfEllipsisModeSelectionItem : AfModeSelectionItem
    {
        /// <summary>
        /// Shares CustomTileList with the custom items, so code that picks an item by Type alone
        /// cannot tell the two apart.
        /// </summary>
        public AfEllipsisModeSelectionItem() : base(AligningType.CustomTileList)
        {
            this.DisplayName = "AfModeSelectionItem.CustomTileList...";
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public override bool CanServe(IAutofunctionDefinition afDef)
        {
            // Never matches a definition, so an existing definition selects a concrete tile-list
            // item rather than this entry.
            return false;
        }
    }

    /// <summary>
    /// Represents a custom object selection AF method item
    /// </summary>
    public class AfCustomModeSelectionItem : AfModeSelectionItem, IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets the object list
        /// </summary>
        public Maps.Plugins.Interfaces.ISelectedTileList SelectedTileList { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an instance of AfCustomModeSelectionItem class
        /// </summary>
        public AfCustomModeSelectionItem(Maps.Plugins.Interfaces.ISelectedTileList tileList) : base(AligningType.CustomTileList)
        {
            // The name is copied once; later renames reach the display only through the
            // PropertyChanged handler below.
            this.DisplayName = tileList.Name;
            this.SelectedTileList = tileList;
            // This subscription keeps the item reachable from the tile list until Dispose removes
            // it.
            this.SelectedTileList.PropertyChanged += SelectedTileList_PropertyChanged;
        }

        #endregion

        #region Event Handlers

        private void SelectedTileList_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only renames are forwarded; other tile-list changes are ignored.
                case "Name":
                    this.DisplayName = this.SelectedTileList.Name;
                    // DisplayName has a plain setter without notification, so the change is raised
                    // explicitly for bound views.
                    this.OnPropertyChanged("DisplayName");
                    break;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines if the AF method can be selected for the specified AF definition
        /// </summary>
        public override bool CanServe(IAutofunctionDefinition afDef)
        {
            // Matches by identity rather than by name, so a renamed list still serves a definition
            // pointing at its Guid.
            return this.SelectedTileList.Guid == afDef.SelectedTilesListGuid;
        }

        #endregion

        #region IDisposable Support

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless; the handler is removed only once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.SelectedTileList.PropertyChanged -= SelectedTileList_PropertyChanged;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Disposes the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
