/*
 * Shows a list of RadioVisited items in lstRadioImages under a header and reports the radios the
 * user picks to subscribers. LinkItemsSource keeps the collection, binds it to the list box and,
 * only at assignment, decides whether the empty-list message shows. SelectedLink reads and writes
 * the list box's selection directly. Its setter raises _selectingFromCode around the write,
 * because SelectionChanged fires during that write and the handler must be able to tell a
 * selection made in code from one made by the user.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.RadioImageListBox.Controls
{
    /// <summary>
    /// A titled list of radios (featured, recently played, bookmarked). Choosing a radio makes it the
    /// SelectedLink and raises ListBoxClick with its URL; setting SelectedLink from code raises
    /// nothing. An empty list shows NoDatamessage instead.
    /// </summary>
    public partial class RadioImageListBoxControl : UserControl
    {
        private ObservableCollection<RadioVisited> _linkItemsSource;
        /// <summary>
        /// True only while the SelectedLink setter assigns SelectedItem; the selection handler
        /// reads it to stay silent for changes made in code.
        /// </summary>
        private bool _selectingFromCode;

        public event EventHandler<CustomEventArgs<string>> ListBoxClick;

        public RadioImageListBoxControl()
        {
            InitializeComponent();
        }

        public string HeaderName
        {
            get { return txtHeaderName.Text; }
            set { txtHeaderName.Text = value; }
        }

        public string NoDatamessage
        {
            get { return txtNoData.Text; }
            set { txtNoData.Text = value; }
        }

        public ObservableCollection<RadioVisited> LinkItemsSource
        {
            get { return _linkItemsSource; }
            set
            {
                _linkItemsSource = value;
                lstRadioImages.ItemsSource = value;
                // Visibility is decided only here, so adding to or removing from the same
                // collection later does not show or hide the message. For example, assigning an
                // empty collection shows the message, and it stays visible after a radio is added;
                // reassign the property to refresh it.
                txtNoData.Visibility = value == null || value.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public RadioVisited SelectedLink
        {
            get { return lstRadioImages.SelectedItem as RadioVisited; }
            set
            {
                _selectingFromCode = true;
                lstRadioImages.SelectedItem = value;
                _selectingFromCode = false;
            }
        }

        private void lstRadioImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A deselection, where SelectedItem becomes null, raises nothing, so subscribers only
            // ever receive the Url of a radio that is actually selected.
            if (!_selectingFromCode && SelectedLink != null)
            {
                ListBoxClick.IfNotNull(handler => handler(this, new CustomEventArgs<string>(SelectedLink.Url)));
            }
        }
    }
}
