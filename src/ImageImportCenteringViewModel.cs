/*
 * Holds the centering option chosen for an image import and a closing flag; Close raises Closing
 * only while the flag is clear, so repeated calls raise the event once until SetClosed resets it.
 */
using Plugin.SEM.Infrastructure.Shared;

using System;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
	public class ImageImportCenteringViewModel : BindableBase, Maps.Plugins.Interfaces.IViewModel, Rendario.Applications.Perseus.Base.Interfaces.IClosing
	{
		public ImageImportCenteringViewModel(CenteringOption initialOption = CenteringOption.CenterAndZoom)
		{
			Option = initialOption;
		}

		public CenteringOption Option
		{
			get { return this.Get(); }
			set { this.Set(value); }
		}

		public bool IsClosing
		{
			get { return this.Get(); }
			private set { this.Set(value); }
		}

		public event EventHandler Closing;

		protected void Close()
		{
			if (!IsClosing)
			{
				IsClosing = true;
				Closing?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Clears the flag so that the next Close call raises Closing again.
		/// </summary>
		public void SetClosed()
		{
			IsClosing = false;
		}
	}
}
