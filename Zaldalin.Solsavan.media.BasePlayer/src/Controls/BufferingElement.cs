/*
 * Defines a templated control that holds buffering progress as a string dependency property. It
 * puts its template into the LoaderElementSpins state as soon as the template is applied. Property
 * changes go from the static callback in the metadata to a per-instance handler, and the nested
 * classes hold the part and state names that the attributes declare.
 */
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.media.BasePlayer.Controls
{
	/// <summary>
	/// This custom control will show buffering progress.
	/// </summary>
	[TemplateVisualState(Name = "LoaderElementSpins", GroupName = "LoaderElementStates")]
	[TemplatePart(Name = "BufferingProgressElement", Type = typeof(TextBlock))]
	[TemplatePart(Name = "LoaderElement", Type = typeof(Grid))]
	[TemplateVisualState(Name = "LoaderElementStill", GroupName = "LoaderElementStates")]
	public class BufferingElement : Control
	{
		/// <summary>
		/// Registered with a default of "0", so a new element reports zero before anything is set;
		/// the value is a string rather than a number.
		/// </summary>
		public static readonly DependencyProperty BufferingProgressPercentsProperty =
			DependencyProperty.Register("BufferingProgressPercents", typeof (string), typeof (BufferingElement),
			                            new PropertyMetadata("0",
			                                                 OnBufferingProgressPercentsPropertyChanged
			                                	));

	    public BufferingElement()
	    {
            // Points the framework at the default style keyed by this type, which is where the
            // template comes from.
            DefaultStyleKey = typeof(BufferingElement);
	    }

	    public override void OnApplyTemplate()
	    {
	        base.OnApplyTemplate();

            this.GoToVisualState("LoaderElementSpins");
	    }

        /// <summary>
        /// The as cast yields null when d is some other DependencyObject, so the instance handler
        /// is reached only through IfNotNull.
        /// </summary>
        private static void OnBufferingProgressPercentsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BufferingElement).IfNotNull(i => i.OnBufferingProgressPercentsPropertyChanged());
        }

        private void OnBufferingProgressPercentsPropertyChanged()
        {
        }

        public string BufferingProgressPercents
        {
            get { return (string) GetValue(BufferingProgressPercentsProperty); }
            set { SetValue(BufferingProgressPercentsProperty, value); }
        }

	    /// <summary>
	    /// These constants repeat the names in the class attributes and must stay in step with them
	    /// and with the template.
	    /// </summary>
	    private class BufferingElementTemplateParts
		{
			internal const string
				BufferingProgressElement = "BufferingProgressElement",
				LoaderElement = "LoaderElement";
		}

	    private class BufferingElementVisualStates
		{
			internal static class GroupNames
			{
				internal const string LoaderElementStates = "LoaderElementStates";
			}
			internal static class LoaderElementStates
			{
				internal const string Still = "LoaderElementStill";
				internal const string Spins = "LoaderElementSpins";
			}
		}
	}
}
