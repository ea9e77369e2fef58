/*
 * Checks the link list control. Choosing a link raises ListBoxClick with the link's Url, a
 * selection made with FireSelectionchanged off is shown without being reported, and the header
 * icon collapses and expands the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Xunit;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.LinksListBoxControl.Controls;

namespace Player.Tests.ListsPopups
{
    public class LinksListTests
    {
        [Fact]
        public void ListBoxClickCarriesTheLinksAddressButNotASelectionMadeByCode()
        {
            var home = new LinkVisited { Title = "Home", Url = "http://portal.example/UserHome.do" };
            var charts = new LinkVisited { Title = "Charts", Url = "http://portal.example/chartAction.do?action=chart" };
            var control = new ListBoxControl { LinkItemsSource = new ObservableCollection<LinkVisited> { home, charts } };
            string clicked = null;
            control.ListBoxClick += (s, e) => clicked = e.Value;
            Ui.Show(control);

            // As the page history does: the selection moves without loading the page again.
            control.FireSelectionchanged = false;
            control.SelectedLink = home;
            // SelectedLink is applied to the inner linkListBox, yet no ListBoxClick was raised.
            Assert.Same(home, control.linkListBox.SelectedItem);
            Assert.Null(clicked);

            // A selection made on the inner list box afterwards is reported again, so the flag
            // covers only the SelectedLink change.
            control.linkListBox.SelectedItem = charts;
            Assert.Equal(charts.Url, clicked);
        }

        [Fact]
        public void AClickOnALinkIsReportedOnceWhetherOrNotItWasSelected()
        {
            var home = new LinkVisited { Title = "Home", Url = "http://portal.example/UserHome.do" };
            var charts = new LinkVisited { Title = "Charts", Url = "http://portal.example/chartAction.do?action=chart" };
            var control = new ListBoxControl { LinkItemsSource = new ObservableCollection<LinkVisited> { home, charts } };
            var clicked = new List<string>();
            control.ListBoxClick += (s, e) => clicked.Add(e.Value);
            Ui.Show(control);

            // The second click hits the item that is already selected, so no selection change
            // occurs, yet it still counts as a click.
            Ui.Click(Ui.Item(control.linkListBox, charts));
            Ui.Click(Ui.Item(control.linkListBox, charts));

            Assert.Equal(new[] { charts.Url, charts.Url }, clicked);
        }

        [Fact]
        public void CollapseIconHidesAndShowsTheList()
        {
            // A default control with no links: only the collapse icon and its container matter
            // here.
            var control = Ui.Show(new ListBoxControl());
            var icon = Ui.Part<Image>(control, "imgShowHidePannel");
            var container = Ui.Part<ScrollViewer>(control, "ListBoxContainer");

            // Each click toggles the container and swaps the icon to the image for the opposite
            // action.
            Ui.Click(icon);
            Assert.Equal(Visibility.Collapsed, container.Visibility);
            Assert.EndsWith("expand.PNG", icon.Source.ToString());
            Ui.Click(icon);
            Assert.Equal(Visibility.Visible, container.Visibility);
            Assert.EndsWith("collapse.PNG", icon.Source.ToString());
        }
    }
}
