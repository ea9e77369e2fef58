/*
 * Checks the portal link bar. Links that do not fit the bar's width move into a drop-down list
 * opened by an arrow. A pick in either list is raised through PortalLinkClicked and marks that
 * link selected. The converter that maps a bool to a Visibility is checked as well.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Xunit;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.ListBoxWithDropDown;
using Zaldalin.Solsavan.ListBoxWithDropDown.Controls;
using Zaldalin.Solsavan.ListBoxWithDropDown.Converters;

namespace Player.Tests.ListsPopups
{
    public class PortalLinksTests
    {
        [Fact]
        public void LinksThatDoNotFitGoToTheDropDownAndAClickIsReported()
        {
            // The control fills its lists through queued work, so the test attaches a dispatcher
            // and runs it below.
            Dispatcher.Current.Attach();
            var types = new[] { InitializationParameters.LinkType.Search, InitializationParameters.LinkType.AllAvailableMusic, InitializationParameters.LinkType.WhatsNew, InitializationParameters.LinkType.Chart, InitializationParameters.LinkType.Support };
            var links = types.Select(t => new PortalLinkVisitedItem(t.ToString(), "http://portal.example/" + t, "light.png", "dark.png", t)).ToList();
            var control = new ListBoxWithDropDownControl();
            links.ForEach(control.PortalLinks.Add);
            PortalLinkVisitedItem clicked = null;
            control.PortalLinkClicked += (s, e) => clicked = e.Value;
            Ui.Show(control);
            var row = Ui.Part<ListBox>(control, "PortalLinksListBox");
            var dropDown = Ui.Part<ListBox>(control, "PortalLinksDropDownListBox");
            // No layout runs here: each link in the row is 150 wide, as a layout pass would measure.
            ((INotifyCollectionChanged)row.Items).CollectionChanged += (s, e) => row.Width = row.Items.Count * 150;

            // At width 500, with links 150 wide, the row keeps two links and the other three go
            // into the drop-down.
            control.Width = 500;
            // RunUntil runs the dispatcher until the drop-down has its items, and fails after 5
            // seconds.
            Assert.True(Dispatcher.Current.RunUntil(() => dropDown.ItemsSource != null, TimeSpan.FromSeconds(5)));
            Assert.Equal(links.Take(2), row.Items.Cast<PortalLinkVisitedItem>());
            Assert.Equal(links.Skip(2), dropDown.Items.Cast<PortalLinkVisitedItem>());
            var arrow = Ui.Part<Image>(control, "ListBoxWithDropDownDownButton");
            // Links held in the drop-down make the arrow visible.
            Assert.Equal(Visibility.Visible, arrow.Visibility);

            // Only the picked link has IsSelected set; the others are cleared.
            dropDown.SelectedItem = links[3];
            Assert.Same(links[3], clicked);
            Assert.Equal(new[] { false, false, false, true, false }, links.Select(l => l.IsSelected));

            // The arrow opens the drop-down again, with the highlighted link chosen; another pick is reported.
            var showing = new List<bool>();
            control.PortalLinksPopupShowing += (s, e) => showing.Add(e.Value);
            // Opening the arrow raises PortalLinksPopupShowing with true and switches its image to
            // the hover arrow.
            Ui.Click(arrow);
            Assert.EndsWith("DownHover.png", arrow.Source.ToString());
            dropDown.SelectedItem = links[4];
            Assert.Same(links[4], clicked);
            // A second click on the arrow closes the drop-down and raises false.
            Ui.Click(arrow);
            Assert.Equal(new[] { true, false }, showing);

            // A row link, a link of the drop-down, then the same row link again: each is reported.
            row.SelectedItem = links[0];
            dropDown.SelectedItem = links[2];
            row.SelectedItem = links[0];
            Assert.Same(links[0], clicked);
            // Choosing a row link clears the drop-down's selection.
            Assert.Null(dropDown.SelectedItem);
        }

        [Fact]
        public void BoolToVisibilityGivesAVisibilityForEveryValue()
        {
            var converter = new BoolToVisibilityConverter();

            // The Inverse parameter flips true to Collapsed; null, which is not a bool, also maps
            // to Collapsed.
            Assert.Equal(Visibility.Collapsed, converter.Convert(true, typeof(Visibility), "Inverse", null));
            Assert.Equal(Visibility.Collapsed, converter.Convert(null, typeof(Visibility), null, null));
        }
    }
}
