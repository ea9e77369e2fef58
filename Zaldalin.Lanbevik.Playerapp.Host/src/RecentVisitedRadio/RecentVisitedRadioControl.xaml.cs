/*
 * Wraps a header text block, a height-limited list box and a play-all button behind plain
 * properties and two events, so a host can fill, size and select the list without touching the
 * inner controls. LinkItemsSource keeps its own reference to the collection it binds, and
 * ScrollToTop reads that reference. SelectedLink's setter raises a guard flag around its
 * assignment, which the SelectionChanged handler checks to tell code selection from a user's
 * choice.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.RecentVisitedRadio.Controls
{
    /// <summary>
    /// A titled list of radios (recently played, suggested) of limited height, with a "play all"
    /// button (PlayAllClicked). Choosing a radio makes it the SelectedLink and raises ListBoxClick
    /// with its URL; setting SelectedLink from code raises nothing.
    /// </summary>
    public partial class RecentVisitedRadioControl : UserControl
    {
        /// <summary>
        /// The same collection given to the list box, kept so ScrollToTop can reach its first item.
        /// </summary>
        private ObservableCollection<RadioVisited> _linkItemsSource;
        /// <summary>
        /// True only while the SelectedLink setter assigns the list box selection.
        /// </summary>
        private bool _selectingFromCode;

        public event EventHandler<CustomEventArgs<string>> ListBoxClick;
        public event EventHandler PlayAllClicked;

        public RecentVisitedRadioControl()
        {
            InitializeComponent();
        }

        public string HeaderName
        {
            get { return txtHeaderName.Text; }
            set { txtHeaderName.Text = value; }
        }

        public double ControlMaxHeight
        {
            get { return lstRecentRadios.MaxHeight; }
            set { lstRecentRadios.MaxHeight = value; }
        }

        public ObservableCollection<RadioVisited> LinkItemsSource
        {
            get { return _linkItemsSource; }
            set
            {
                _linkItemsSource = value;
                lstRecentRadios.ItemsSource = value;
            }
        }

        public RadioVisited SelectedLink
        {
            get { return lstRecentRadios.SelectedItem as RadioVisited; }
            set
            {
                // Set before the assignment because the list box raises SelectionChanged during
                // it; clearing it afterwards lets later user choices be reported again.
                _selectingFromCode = true;
                lstRecentRadios.SelectedItem = value;
                _selectingFromCode = false;
            }
        }

        /// <summary>
        /// Brings the first radio of the list into view.
        /// </summary>
        public void ScrollToTop()
        {
            // With no collection or an empty one there is no first item, so nothing scrolls.
            if (_linkItemsSource != null && _linkItemsSource.Count > 0)
            {
                lstRecentRadios.ScrollIntoView(_linkItemsSource[0]);
            }
        }

        private void lstRecentRadios_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that leaves nothing selected raises no event.
            if (!_selectingFromCode && SelectedLink != null)
            {
                ListBoxClick.IfNotNull(handler => handler(this, new CustomEventArgs<string>(SelectedLink.Url)));
            }
        }

        private void btnPlayAll_Click(object sender, RoutedEventArgs e)
        {
            PlayAllClicked.IfNotNull(handler => handler(this, EventArgs.Empty));
        }
    }
}
