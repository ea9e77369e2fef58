/*
 * A templated control that lays portal links out in a row and moves the ones that do not fit into
 * a drop-down list opened from a popup menu. After the template is applied, each size change
 * rebuilds both lists on the dispatcher. Links are added to the inline list one by one until its
 * width passes the control's width less 100, the rest become the drop-down's items, and the down
 * button shows only when there are any. A pick in either list raises PortalLinkClicked, then
 * SetSelectedItem highlights the link of that type wherever it sits. The shared
 * _fireSelectionChange flag is cleared before each selection the code makes itself, so those are
 * not reported as clicks. Opening and closing the popup swaps the button image and raises
 * PortalLinksPopupShowing with true or false.
 */
namespace Zaldalin.Solsavan.ListBoxWithDropDown.Controls
{
    using System;
    using System.Windows;
    using System.Linq;
    using System.Windows.Controls;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
    using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
    using System.Windows.Media.Imaging;
    using static Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.InitializationParameters;
    using System.Runtime.CompilerServices;

    public class ListBoxWithDropDownControl : Control, INotifyPropertyChanged
    {
        #region Properties

        #region ListBoxWithDropDownControlStyleParts

        /// <summary>
        /// Names the parts the control template must declare; GetTemplateChildren looks each one up
        /// by this name.
        /// </summary>
        private class ListBoxWithDropDownControlTemplateParts
        {
            public const string PortalLinksListBox = "PortalLinksListBox";
            public const string PortalLinksDropDownListBox = "PortalLinksDropDownListBox";
            public const string LinksVisitedPopupMenuTarget = "LinksVisited_PopupMenuTarget";
            public const string ListBoxWithDropDownDownButton = "ListBoxWithDropDownDownButton";
        }

        #endregion

        #region Triggers

        /// <summary>
        /// Raised with true when the popup menu opens and with false when it closes.
        /// </summary>
        public event EventHandler<CustomEventArgs<bool>> PortalLinksPopupShowing;

        /// <summary>
        /// Raised with the picked link for selections the user makes in either list; selections the
        /// control assigns itself do not raise it.
        /// </summary>
        public event EventHandler<CustomEventArgs<PortalLinkVisitedItem>> PortalLinkClicked;

        #endregion

        private ListBox _portalLinksListBox;
        private ListBox _portalLinksDropDownListBox;
        private Image _listBoxWithDropDownDownButton;
        /// <summary>
        /// First link in PortalLinks of the type last passed to SetSelectedItem, or null; kept so a
        /// rebuild can restore the highlight.
        /// </summary>
        private PortalLinkVisitedItem _selectedItem;
        /// <summary>
        /// Cleared just before each selection the code assigns; the next SelectionChanged then
        /// skips the report and sets it back to true.
        /// </summary>
        private bool _fireSelectionChange = true;

        /// <summary>
        /// Replacing the collection raises PropertyChanged, but the lists themselves are refilled
        /// from it only in SetListBoxes, which runs on a size change.
        /// </summary>
        public ObservableCollection<PortalLinkVisitedItem> PortalLinks
        {
            get { return _portalLinks; }
            set 
            {
                if (_portalLinks != value)
                {
                    _portalLinks = value;
                    OnPropertyChanged("PortalLinks");
                }
            }
        }

        #endregion

        public ListBoxWithDropDownControl()
        {
            this.DefaultStyleKey = typeof(ListBoxWithDropDownControl);
            // Template bindings resolve against the control's own properties, such as PortalLinks.
            this.DataContext = this;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            GetTemplateChildren();
        }

        #region Init

        /// <summary>
        /// The two lists and the popup menu must be present with these types, or the subscriptions
        /// below throw.
        /// </summary>
        private void GetTemplateChildren()
        {
            _portalLinksListBox = GetTemplateChild(ListBoxWithDropDownControlTemplateParts.PortalLinksListBox) as ListBox;
            _portalLinksDropDownListBox = GetTemplateChild(ListBoxWithDropDownControlTemplateParts.PortalLinksDropDownListBox) as ListBox;
            _portalLinksListBox.SelectionChanged += new SelectionChangedEventHandler(_portalLinksListBox_SelectionChanged);
            _portalLinksDropDownListBox.SelectionChanged += new SelectionChangedEventHandler(_portalLinksDropDownListBox_SelectionChanged);
            _listBoxWithDropDownDownButton = GetTemplateChild(ListBoxWithDropDownControlTemplateParts.ListBoxWithDropDownDownButton) as Image;
            var popupMenuTarget = GetTemplateChild(ListBoxWithDropDownControlTemplateParts.LinksVisitedPopupMenuTarget) as SL4PopupMenu.PopupMenu;
            popupMenuTarget.Showing += new RoutedEventHandler(popupMenu_Showing);
            popupMenuTarget.Closing += new RoutedEventHandler(popupMenu_Closing);
            this.SizeChanged += new SizeChangedEventHandler(ListBoxWithDropDownControl_SizeChanged);
            _isCheckSizeChange = true;
            
        }

        #endregion

        #region EventHanlding
        private bool _isCheckSizeChange = true;
        /// <summary>
        /// The flag is false while a rebuild is pending, so size changes caused by the rebuild
        /// itself do not start another one.
        /// </summary>
        void ListBoxWithDropDownControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_isCheckSizeChange)
            {
                SetListBoxes();
            }            
        }        

        /// <summary>
        /// A user pick in the overflow list is reported first, then its type is highlighted;
        /// SetSelectedItem may change the lists' selections again, and those nested changes are not
        /// reported.
        /// </summary>
        void _portalLinksDropDownListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_portalLinksDropDownListBox.SelectedItem != null && _fireSelectionChange)
            {
                var linkVisited = _portalLinksDropDownListBox.SelectedItem as PortalLinkVisitedItem;
                
                PortalLinkClicked.IfNotNull(k => k(this, new CustomEventArgs<PortalLinkVisitedItem>(linkVisited)));                 
                
                SetSelectedItem(linkVisited.Type);
            }
            // Reset on every change, so one cleared flag swallows exactly one selection change.
            _fireSelectionChange = true;
        }


        /// <summary>
        /// Same as the drop-down handler, for the links shown inline.
        /// </summary>
        void _portalLinksListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_portalLinksListBox.SelectedItem != null && _fireSelectionChange)
            {
                var linkVisited = _portalLinksListBox.SelectedItem as PortalLinkVisitedItem;

                PortalLinkClicked.IfNotNull(k => k(this, new CustomEventArgs<PortalLinkVisitedItem>(linkVisited)));
                
                SetSelectedItem(linkVisited.Type);
            }
            _fireSelectionChange = true;
        }

        void popupMenu_Closing(object sender, RoutedEventArgs e)
        {
            _listBoxWithDropDownDownButton.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/Down.png", UriKind.Relative));
            PortalLinksPopupShowing.IfNotNull(k => k(this, new CustomEventArgs<bool>(false)));
        }

        void popupMenu_Showing(object sender, RoutedEventArgs e)
        {
            _listBoxWithDropDownDownButton.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/DownHover.png", UriKind.Relative));

            if (_portalLinksDropDownListBox.ItemsSource != null)
            {
                // SetListBoxes assigns a List of PortalLinkVisitedItem as ItemsSource, so the cast
                // yields that list.
                var portalLinks = _portalLinksDropDownListBox.ItemsSource as System.Collections.Generic.List<PortalLinkVisitedItem>;
                if (portalLinks.Any(x => x.IsSelected == true && x != _portalLinksDropDownListBox.SelectedItem))
                {
                   // Preselects the highlighted link in the drop-down without reporting it as a
                   // click; not when it is selected there already, as no change would reset the flag.
                   _fireSelectionChange = false;
                   _portalLinksDropDownListBox.SelectedItem = portalLinks.Where(x => x.IsSelected == true).FirstOrDefault();
                }
                
            }
            
            PortalLinksPopupShowing.IfNotNull(k => k(this, new CustomEventArgs<bool>(true)));    
        }

        #endregion

        /// <summary>
        /// Refills both lists from PortalLinks to fit the control's current width.
        /// </summary>
        private void SetListBoxes()
        {   
            // Blocks further size-triggered rebuilds until the deferred work below finishes.
            _isCheckSizeChange = false;
            if (_portalLinksListBox != null && _portalLinksDropDownListBox != null)
            {
                // Clearing Items throws while a list uses ItemsSource, as the drop-down does after
                // the first rebuild; the exception is ignored and its ItemsSource is replaced
                // below.
                try
                {
                    _portalLinksListBox.Items.Clear();
                    _portalLinksDropDownListBox.Items.Clear();
                }
                catch (Exception)
                {
                      
                }
                // Deferred to the dispatcher so the rebuild runs after the current size-change
                // handling returns.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Layout is refreshed first so the ActualWidth values read below reflect the
                    // emptied lists.
                    _portalLinksListBox.UpdateLayout();
                    _portalLinksDropDownListBox.UpdateLayout();
                    this.UpdateLayout();

                    var tempPortalLinks = PortalLinks.ToList();
                    int count = tempPortalLinks.Count;
                    // Each fitting link is removed from tempPortalLinks, and i and count step back
                    // with it, so the loop always examines the first link still left and stops at
                    // the first one that does not fit. Example: with ActualWidth 500 the limit is
                    // 400; if links bring the inline list to 150, 300 and then 450, the first two
                    // stay inline and the third and every later link go to the drop-down.
                    for (int i = 0; i < count; i++)
                    {
                        var link = tempPortalLinks[i];
                        _portalLinksListBox.Items.Add(link);
                        // Measures the list with the new link so ActualWidth includes it.
                        _portalLinksListBox.UpdateLayout();
                        if (_portalLinksListBox.ActualWidth > this.ActualWidth - 100)
                        {
                            _portalLinksListBox.Items.Remove(link);
                            break;
                        }   
                        else
                        {
                            i--;
                            count--;
                            tempPortalLinks.Remove(link); 
                        }
                        _portalLinksListBox.UpdateLayout();
                    }
                    // What remains, meaning the first link that did not fit and all after it,
                    // fills the drop-down; it is empty when every link fits.
                    _portalLinksDropDownListBox.ItemsSource = tempPortalLinks;
                       

                    // The down button appears only when something overflowed.
                    if (tempPortalLinks.Count > 0)
                    {
                        _listBoxWithDropDownDownButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _listBoxWithDropDownDownButton.Visibility = Visibility.Collapsed;
                    }
                    // Clearing the lists dropped their selections, so the highlight is restored
                    // from the remembered link's type.
                    if (_selectedItem != null)
                    {
                        SetSelectedItem(_selectedItem.Type);
                    }

                    // Once the rebuild is done, size changes may rebuild again, and a flag left
                    // cleared by an assignment that changed nothing is reset.
                    _isCheckSizeChange = true;
                    _fireSelectionChange = true;
                }  
                ));                         
            }
        }

        /// <summary>
        /// Highlights the first link of the given type in whichever list holds it and clears
        /// IsSelected, and the list's selection, on all others. With no matching link, nothing
        /// stays selected and _selectedItem becomes null.
        /// </summary>
        public void SetSelectedItem(LinkType type)
        {

            // A Subscription request highlights the Video link, e.g.
            // SetSelectedItem(LinkType.Subscription) marks the link whose Type is Video.
            if (type == LinkType.Subscription)
                type = LinkType.Video;

           if (PortalLinks != null && PortalLinks.Count > 0 && PortalLinks.Where(x => x.Type == type).Any())
            {
                _selectedItem = PortalLinks.Where(x => x.Type == type).FirstOrDefault();
            }
            else
            {
                _selectedItem = null;
            }
            // Both lists are walked, because after a rebuild a link sits in only one of them; any
            // exception is swallowed, and the flag is still reset below.
            try
            {
               
                if (_portalLinksListBox != null && _portalLinksDropDownListBox != null)
                {
                    if (_portalLinksListBox.Items != null && _portalLinksListBox.Items.Count > 0)
                    {
                        foreach (var link in _portalLinksListBox.Items)
                        {
                            var linkItem = link as PortalLinkVisitedItem;
                            if (linkItem.Type == type)
                            {
                                // Cleared so the assignment is not reported as a click; if the
                                // link is already selected, no SelectionChanged occurs and the
                                // reset after the loops restores the flag.
                                _fireSelectionChange = false;
                                linkItem.IsSelected = true;
                                _portalLinksListBox.SelectedItem = linkItem;
                            }
                            else
                            {
                                linkItem.IsSelected = false;
                                // A link no longer highlighted is unselected too, so a click on
                                // it later is a selection change again.
                                if (_portalLinksListBox.SelectedItem == linkItem)
                                    _portalLinksListBox.SelectedItem = null;
                            }
                        }
                    }

                    if (_portalLinksDropDownListBox.Items != null && _portalLinksDropDownListBox.Items.Count > 0)
                    {
                        foreach (var link in _portalLinksDropDownListBox.Items)
                        {
                            var linkItem = link as PortalLinkVisitedItem;
                            if (linkItem.Type == type)
                            {
                                _fireSelectionChange = false;
                                linkItem.IsSelected = true;
                                _portalLinksDropDownListBox.SelectedItem = linkItem;
                            }
                            else
                            {
                                linkItem.IsSelected = false;
                                // A link no longer highlighted is unselected too, so a click on
                                // it later is a selection change again.
                                if (_portalLinksDropDownListBox.SelectedItem == linkItem)
                                    _portalLinksDropDownListBox.SelectedItem = null;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                 
            }
            // Covers assignments that caused no selection change, since those leave the flag
            // cleared.
            _fireSelectionChange = true;
        }

        /// <summary>
        /// The index in PortalLinks of the highlighted link, -1 for none; setting it highlights that
        /// link as SetSelectedItem does (an index outside the links is ignored).
        /// </summary>
        public int SelectedIndex
        {
            // _selectedItem may belong to a collection that has since been replaced; IndexOf then
            // also gives -1.
            get { return PortalLinks == null || _selectedItem == null ? -1 : PortalLinks.IndexOf(_selectedItem); }
            set
            {
                if (PortalLinks != null && value >= 0 && value < PortalLinks.Count)
                {
                    SetSelectedItem(PortalLinks[value].Type);
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Starts empty, so the first rebuild has a collection to copy.
        /// </summary>
        private ObservableCollection<PortalLinkVisitedItem> _portalLinks = new ObservableCollection<PortalLinkVisitedItem>();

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
