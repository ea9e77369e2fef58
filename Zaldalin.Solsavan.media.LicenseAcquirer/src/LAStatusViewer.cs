/*
 * Shows license acquisition progress by mapping a status string directly onto a visual state of
 * the control's template. Setting LicenseAcquisitionStatus calls GoToVisualState with the string
 * itself, so the value must match one of the declared state names, such as "Acquired" or "Failed",
 * to select that state. Applying the template first moves the control to the Unencrypted state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.media.LicenseAcquirer
{
	[TemplateVisualState(Name = "Acquired", GroupName = "LicenseAcquisitionStates")]
	[TemplateVisualState(Name = "Hidden", GroupName = "LicenseAcquisitionStates")]
	[TemplatePart(Name = "LicenseAcquisitionStatus", Type = typeof (TextBlock))]
	[TemplateVisualState(Name = "Unknown", GroupName = "LicenseAcquisitionStates")]
	[TemplateVisualState(Name = "Unencrypted", GroupName = "LicenseAcquisitionStates")]
	[TemplateVisualState(Name = "Started", GroupName = "LicenseAcquisitionStates")]
	[TemplateVisualState(Name = "Pending", GroupName = "LicenseAcquisitionStates")]
	[TemplateVisualState(Name = "Failed", GroupName = "LicenseAcquisitionStates")]
	public class LAStatusViewer : Control
	{
		/// <summary>
		/// Gets or sets the license acquisition status text.
		/// </summary>
		public static readonly DependencyProperty LicenseAcquisitionStatusProperty = DependencyProperty.Register("LicenseAcquisitionStatus", typeof (string), typeof (LAStatusViewer), new PropertyMetadata( " ", OnLicenseAcquisitionStatusPropertyChanged));

		private static class LAStatusViewerTemplateParts
		{
			internal const string LicenseAcquisitionStatus = "LicenseAcquisitionStatus";
		}

		private class LAStatusViewerVisualStates
		{
			internal static class LicenseAcquisitionStates
			{
				internal const string Started = "Started";
				internal const string Pending = "Pending";
				internal const string Acquired = "Acquired";
				internal const string Failed = "Failed";
				internal const string Hidden = "Hidden";
				internal const string Unencrypted = "Unencrypted";
				internal const string Unknown = "Unknown";
				internal const string Wait = " ";
			}

			internal static class GroupNames
			{
				internal const string LicenseAcquisitionStates = "LicenseAcquisitionStates";
			}
		}

		public LAStatusViewer()
		{
			DefaultStyleKey = typeof (LAStatusViewer);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// This runs on every template application without looking at LicenseAcquisitionStatus,
			// so the current status is not re-applied here.
			this.GoToVisualState(LAStatusViewerVisualStates.LicenseAcquisitionStates.Unencrypted);
		}

       private static void OnLicenseAcquisitionStatusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LAStatusViewer).IfNotNull(i => i.OnLicenseAcquisitionStatusPropertyChanged());
        }

		private void OnLicenseAcquisitionStatusPropertyChanged()
		{
			// The status string is used unchanged as the state name, so setting "Pending" requests
			// the Pending state.
			this.GoToVisualState( LicenseAcquisitionStatus);
		}

		public string LicenseAcquisitionStatus
		{
			get { return (string) GetValue( LicenseAcquisitionStatusProperty); }
			set { SetValue( LicenseAcquisitionStatusProperty, value); }
		}
	}
}
