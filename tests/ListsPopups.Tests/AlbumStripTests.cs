/*
 * Checks the paging of the horizontal album strip. The next and previous arrows scroll its inner
 * ScrollViewer by a page of whole albums, and the previous arrow is dimmed while the strip is at
 * its start.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Xunit;
using Zaldalin.Solsavan.HorizontalListBoxControl;

namespace Player.Tests.ListsPopups
{
    public class AlbumStripTests
    {
        [Fact]
        public void ArrowsPageByTheAlbumsInViewAndDimAtTheStart()
        {
            // Ui.Show puts the control on screen so its template parts HorizontalListbox, btnNext
            // and btnPrevious exist.
            var strip = Ui.Show(new HorizontalListboxWithNextPrevious { Items = new ObservableCollection<PlaylistItem>(Enumerable.Range(0, 24).Select(i => new PlaylistItem())) });
            var list = Ui.Part<ListBox>(strip, "HorizontalListbox");
            var next = Ui.Part<Path>(strip, "btnNext");
            var previous = Ui.Part<Path>(strip, "btnPrevious");
            // The list box's first visual child is the ScrollViewer that the arrows move.
            var viewer = (ScrollViewer)VisualTreeHelper.GetChild(list, 0);
            // No layout runs here: these are the sizes it would give, 24 albums of 100, 6.6 in view.
            ((FrameworkElement)viewer.Content).Width = 2400;
            viewer.Width = 660;
            list.Width = 660;
            Assert.Equal(24, list.Items.Count);
            // At offset 0 the previous arrow is at half opacity and next is full.
            Assert.Equal(new[] { 0.5, 1 }, new[] { previous.Opacity, next.Opacity });

            // A page is 6 whole albums, 600 wide, even though 6.6 are in view: two clicks from 0
            // reach 1200.
            Ui.Click(next);
            Ui.Click(next);
            Assert.Equal(1200, viewer.HorizontalOffset);
            Assert.Equal(1, previous.Opacity);

            // Back one page returns to where the last forward page began.
            Ui.Click(previous);
            Assert.Equal(600, viewer.HorizontalOffset);
            Ui.Click(previous);
            // After two backward pages (1200 to 600 to 0) the previous arrow dims again.
            Assert.Equal(0, viewer.HorizontalOffset);
            Assert.Equal(new[] { 0.5, 1 }, new[] { previous.Opacity, next.Opacity });
        }
    }
}
