/*
 * A templated control shows a horizontal list box of PlaylistItem entries, with two Path shapes
 * that page it left and right. OnApplyTemplate finds the three named template parts and wires
 * their handlers. A click on a list entry is reported through AlbumSelectionChanged, and the
 * selection is then cleared. Each page step uses the list box's automation scroll provider to work
 * out the full content width and a page of whole items, then moves the first ScrollViewer inside
 * the list box. After each step and on every resize, each button is either dimmed (opacity 0.5,
 * arrow cursor) or enabled (opacity 1, hand cursor) from the current scroll percent.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Extensions;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Solsavan.HorizontalListBoxControl
{
    public class HorizontalListboxWithNextPrevious : Control, INotifyPropertyChanged
    {
        #region Template Parts
        /// <summary>
        /// Holds the names of the template elements that GetTemplateChildren looks up. The private
        /// constructor keeps the holder from being instantiated.
        /// </summary>
        private class HorizontalListboxWithNextPreviousTemplateParts
        {
            public const string AlbumsListBox = "HorizontalListbox";
            public const string NextButton = "btnNext";
            public const string PreviousButton = "btnPrevious";

            private HorizontalListboxWithNextPreviousTemplateParts()
            {
            }
        }
        #endregion

        #region Variable Declarations

        /// <summary>
        /// Backs Items. It starts as an empty collection rather than null.
        /// </summary>
        ObservableCollection<PlaylistItem> _items = new ObservableCollection<PlaylistItem>();

        /// <summary>
        /// Raised with the chosen PlaylistItem each time the list box selection becomes non-null.
        /// </summary>
        public event EventHandler<CustomEventArgs<PlaylistItem>> AlbumSelectionChanged;

        private ListBox listBoxitems;
        /// <summary>
        /// The paging buttons are Path shapes rather than Buttons, so clicks are handled through
        /// MouseLeftButtonUp.
        /// </summary>
        private Path btnprevious;
        private Path btnNext;

        #endregion

        #region Properties

        public ObservableCollection<PlaylistItem> Items
        {
            get { return _items; }
            set
            {
                // Only a different reference raises PropertyChanged. Assigning the same collection
                // again does nothing.
                if (_items != value)
                {
                    _items = value;
                    OnPropertyChanged("Items");
                }
            }
        }

        #endregion

        #region Constructors
        public HorizontalListboxWithNextPrevious()
        {
            // Sets the default style key to this type so the control's default template is used.
            // DataContext = this lets template bindings reach Items directly.
            DefaultStyleKey = typeof(HorizontalListboxWithNextPrevious);
            DataContext = this;
        }
        #endregion

        #region Template Events
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Template parts only exist once the template is applied, so lookup and handler wiring
            // happen here.
            GetTemplateChildren();
        }
        #endregion

        #region Methods
        /// <summary>
        /// The template must supply all three parts with these exact types. A missing or
        /// differently typed part is null after the as-cast, and the handler wiring below throws.
        /// </summary>
        private void GetTemplateChildren()
        {
            btnprevious = GetTemplateChild(HorizontalListboxWithNextPreviousTemplateParts.PreviousButton) as Path;
            btnNext = GetTemplateChild(HorizontalListboxWithNextPreviousTemplateParts.NextButton) as Path;
            listBoxitems = GetTemplateChild(HorizontalListboxWithNextPreviousTemplateParts.AlbumsListBox) as ListBox;

            btnprevious.MouseLeftButtonUp += btnprevious_MouseLeftButtonUp;
            btnNext.MouseLeftButtonUp += btnNext_MouseLeftButtonUp;
            listBoxitems.SelectionChanged += listBoxitems_SelectionChanged;
            listBoxitems.SizeChanged += listBoxitems_SizeChanged;
        }

        void listBoxitems_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A resize changes how much of the strip is visible, so the list is rewound to the
            // start and both button states are recomputed.
            ResetScroll();
        }

        void listBoxitems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises SelectionChanged again with no selection,
            // and this check keeps that second pass from firing the event. Clearing the selection
            // also lets the same item be picked twice in a row.
            if (listBoxitems.SelectedItem != null)
            {
                AlbumSelectionChanged.IfNotNull(i => i(this, new CustomEventArgs<PlaylistItem>(listBoxitems.SelectedItem as PlaylistItem)));
                listBoxitems.SelectedItem = null;
            }
        }

        /// <summary>
        /// Pages right by a whole number of items, using the ScrollViewer found among the list
        /// box's descendants.
        /// </summary>
        void btnNext_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var scrollViewer = new ScrollViewer();
            var scrollviewers = listBoxitems.Descendents().OfType<ScrollViewer>();
            var scrollprovider = GetScrollProvider(listBoxitems);
            if (scrollviewers != null && scrollprovider != null && scrollprovider.HorizontallyScrollable)
            {
                // HorizontalViewSize is the visible share in percent, so this scales the width up
                // to roughly the full strip. For example, 600 wide at 50 gives 1200, and 12 items
                // give 1200/12 = 100 each, so visibleItemCount is 6 whole items.
                var fullWidth = listBoxitems.ActualWidth * 100 / scrollprovider.HorizontalViewSize;
                var visibleItemCount = Convert.ToInt32(Math.Floor(listBoxitems.ActualWidth / (fullWidth / Items.Count)));
                if (scrollviewers != null)
                {
                    scrollViewer = scrollviewers.FirstOrDefault();
                    // One page is the whole visible items times the per-item width, e.g. 6 * 100 =
                    // 600. The target offset is capped at fullWidth.
                    double widthToScroll = fullWidth / Items.Count * visibleItemCount;
                    // Example with a 600 page and a fullWidth of 1200: offset 400 moves to 1000,
                    // while offset 700 would reach 1300 and is set to 1200 instead.
                    if (scrollViewer.HorizontalOffset + widthToScroll < fullWidth)
                    {
                        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + widthToScroll);
                    }
                    else
                    {
                        scrollViewer.ScrollToHorizontalOffset(fullWidth);
                    }
                }
            }
            // Both buttons are refreshed after the move so they match the new position.
            SetbtnNext();
            SetbtnPrevious();
        }

        /// <summary>
        /// Forces layout first so the peer reports current sizes. An existing automation peer is
        /// reused, otherwise one is created. The result is null when the peer has no scroll
        /// pattern.
        /// </summary>
        private static IScrollProvider GetScrollProvider(ListBox lstbox)
        {
            lstbox.UpdateLayout();
            AutomationPeer peer = FrameworkElementAutomationPeer.FromElement(lstbox) ??
                                  FrameworkElementAutomationPeer.CreatePeerForElement(lstbox);
            return peer.GetPattern(PatternInterface.Scroll) as IScrollProvider;
        }

        /// <summary>
        /// Mirrors the next handler: it pages left by the same whole-item width and stops at offset
        /// 0.
        /// </summary>
        void btnprevious_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var scrollViewer = new ScrollViewer();
            var scrollviewers = listBoxitems.Descendents().OfType<ScrollViewer>();
            IScrollProvider scrollprovider = GetScrollProvider(listBoxitems);
            if (scrollviewers != null && scrollprovider != null && scrollprovider.HorizontallyScrollable)
            {
                double fullWidth = listBoxitems.ActualWidth * 100 / scrollprovider.HorizontalViewSize;
                // Whole visible items, as for next, so back and forth pages meet.
                int visibleItemCount = Convert.ToInt32(Math.Floor(listBoxitems.ActualWidth / (fullWidth / Items.Count)));
                if (scrollviewers != null)
                {
                    scrollViewer = scrollviewers.FirstOrDefault();

                    double widthToScroll = fullWidth / Items.Count * visibleItemCount;
                    // Example with a 600 page: offset 900 moves to 300, while offset 500 would go
                    // negative and is set to 0.
                    if (scrollViewer.HorizontalOffset - widthToScroll > 0)
                    {
                        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - widthToScroll);
                    }
                    else
                    {
                        scrollViewer.ScrollToHorizontalOffset(0);
                    }
                }
            }
            SetbtnNext();
            SetbtnPrevious();
        }

        /// <summary>
        /// Public, so a host can rewind the strip from outside. It always dims previous, scrolls to
        /// the start, and enables next only when the content is wider than the view.
        /// </summary>
        public void ResetScroll()
        {
            if (btnprevious != null)
            {
                btnprevious.Opacity = 0.5;
                btnprevious.Cursor = Cursors.Arrow;
            }
            if (btnNext != null)
            {
                var scrollprovider = GetScrollProvider(listBoxitems);
                if (scrollprovider != null && scrollprovider.HorizontallyScrollable)
                {
                    // Arguments are horizontal then vertical percent. -1 is the automation
                    // no-scroll value, so the vertical position stays as it is.
                    scrollprovider.SetScrollPercent(0, -1);
                    // A view size of 100 means the whole strip already fits, so there is nothing
                    // to page to.
                    if (scrollprovider.HorizontalViewSize == 100)
                    {
                        btnNext.Opacity = 0.5;
                        btnNext.Cursor = Cursors.Arrow;
                    }
                    else
                    {
                        btnNext.Opacity = 1;
                        btnNext.Cursor = Cursors.Hand;
                    }

                }
                else
                {
                    btnNext.Opacity = 0.5;
                    btnNext.Cursor = Cursors.Arrow;
                }
            }
        }

        private void SetbtnNext()
        {
            if (btnNext != null)
            {
                // Layout is forced so the scroll percent reflects the offset that was just
                // requested.
                listBoxitems.UpdateLayout();
                var scrollprovider = GetScrollProvider(listBoxitems);
                // Next stays enabled until the scroll percent reaches 100, the right end of the
                // strip.
                if (scrollprovider != null
                    && scrollprovider.HorizontallyScrollable && scrollprovider.HorizontalScrollPercent < 100)
                {
                    btnNext.Opacity = 1;
                    btnNext.Cursor = Cursors.Hand;
                }
                else
                {
                    btnNext.Opacity = 0.5;
                    btnNext.Cursor = Cursors.Arrow;
                }

            }
        }

        private void SetbtnPrevious()
        {
            if (btnprevious != null)
            {
                listBoxitems.UpdateLayout();
                var scrollprovider = GetScrollProvider(listBoxitems);
                // Previous is enabled once the strip has moved away from the start, which is a
                // percent above 0.
                if (scrollprovider != null && scrollprovider.HorizontallyScrollable && scrollprovider.HorizontalScrollPercent > 0)
                {
                    btnprevious.Opacity = 1;
                    btnprevious.Cursor = Cursors.Hand;
                }
                else
                {
                    btnprevious.Opacity = 0.5;
                    btnprevious.Cursor = Cursors.Arrow;
                }
            }
        }

        #endregion

        #region NotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Within this class only the Items setter calls this.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


    }
}
