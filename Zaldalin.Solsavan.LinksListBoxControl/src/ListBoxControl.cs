using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Solsavan.LinksListBoxControl.Controls
{
    [TemplatePart(Name = "LinksListBox", Type = typeof(ListBox))]
    [TemplatePart(Name = "ListBoxContainer", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "imgShowHidePannel", Type = typeof(Image))]
    public class ListBoxControl : Control, INotifyPropertyChanged
    {
        #region FileEditor-Specific
        private ObservableCollection<LinkVisited> _linkItemsSource = new ObservableCollection<LinkVisited>();
        private LinkVisited _selectedLink = new LinkVisited();
        private LinkVisited _previousLink = new LinkVisited();
        private int _selectedIndex = 0;
        /// <summary>
        /// This is a one-shot suppression flag. Set it to false just before changing the selection
        /// from code to keep that change from raising ListBoxClick.
        /// </summary>
        public bool FireSelectionchanged = true;
        #endregion
        

        #region Private Variables

        private bool toggleState;
        private Image imgShowHide;
        private ScrollViewer listBoxContainer;
        /// <summary>
        /// True from a selection change that raised ListBoxClick until the next mouse-up, which
        /// belongs to the same click and so raises nothing.
        /// </summary>
        private bool selectionReported;
        #endregion

        #region Public Variables

        public ListBox linkListBox;
        public event EventHandler<CustomEventArgs<string>> ListBoxClick;

        public ObservableCollection<LinkVisited> LinkItemsSource
        {
            get
            {
                return this._linkItemsSource;
            }
            set
            {
                // Notification is raised only when the new value differs by !=.
                if (_linkItemsSource != value)
                {
                    _linkItemsSource = value;
                    OnPropertyChanged("LinkItemsSource");
                }

            }
        }
        public LinkVisited SelectedLink
        {
            get
            {
                return _selectedLink;
            }
            set
            {
                if (_selectedLink != value)
                {
                    _selectedLink = value;
                    OnPropertyChanged("SelectedLink");
                }

            }
        }
        public LinkVisited PreviousLink
        {
            get
            {
                return _previousLink;
            }
            set
            {
                if (_previousLink != value)
                {
                    _previousLink = value;
                    OnPropertyChanged("PreviousLink");
                }
            }
        }
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                if (_selectedIndex != value)
                {
                    _selectedIndex = value;
                    OnPropertyChanged("SelectedIndex");
                }

            }
        }
        #endregion

        #region Ctor
        /// <summary>
        /// Initializes a new instance of the ListBoxControl class.
        /// </summary>
        public ListBoxControl()
        {
            this.DefaultStyleKey = typeof(ListBoxControl);
            // Bindings in the template with no explicit source resolve against this control's own
            // properties, such as LinkItemsSource.
            this.DataContext = this;
            Loaded += ListBoxControl_Loaded;
        }
        void ListBoxControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This looks up the template parts and wires their handlers once the control is in the
            // visual tree.
            ApplyTemplate();
        }
        #endregion
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The `as` casts yield null when a part is missing or has another type. The lines
            // below dereference all three parts, so the template must supply each one with the
            // declared name and type.
            imgShowHide = GetTemplateChild("imgShowHidePannel") as Image;
            listBoxContainer = GetTemplateChild("ListBoxContainer") as ScrollViewer;

            imgShowHide.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/collapse.PNG", UriKind.Relative));
            ToolTipService.SetToolTip(imgShowHide, ApplicationStrings.CollapseText);

            linkListBox = GetTemplateChild("LinksListBox") as ListBox;
            this.linkListBox.SelectionChanged += new SelectionChangedEventHandler(linkListBox_SelectionChanged);
            this.linkListBox.MouseLeftButtonUp += new MouseButtonEventHandler(linkListBox_MouseLeftButtonUp);
            this.imgShowHide.MouseLeftButtonUp += new MouseButtonEventHandler(imgShowHide_MouseLeftButtonUp);
        }
        void imgShowHide_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // When toggleState is false the list is shown and the icon offers collapse. The
            // Visibility switch below only stays in step with toggleState if the container starts
            // out Visible.
            if (toggleState)
            {
                imgShowHide.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/collapse.PNG", UriKind.Relative));
                ToolTipService.SetToolTip(imgShowHide, ApplicationStrings.CollapseText);
            }
            else
            {
                imgShowHide.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/expand.PNG", UriKind.Relative));
                ToolTipService.SetToolTip(imgShowHide, ApplicationStrings.ExpandText);
            }
            toggleState = !toggleState;
            if (listBoxContainer.Visibility == Visibility.Collapsed)
                listBoxContainer.Visibility = Visibility.Visible;
            else
                listBoxContainer.Visibility = Visibility.Collapsed;
        }
        void linkListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
           if (!selectionReported)
               OnSelectionChanged();
           selectionReported = false;
        }
        void linkListBox_SelectionChanged(object sender, EventArgs e)
        {
           selectionReported = FireSelectionchanged && linkListBox.SelectedItem != null;
           OnSelectionChanged();
        }
        /// <summary>
        /// Both the SelectionChanged and MouseLeftButtonUp handlers call this; a click that also
        /// changes the selection is reported once, by SelectionChanged. A click on the item that is
        /// already selected arrives only through MouseLeftButtonUp.
        /// </summary>
        void OnSelectionChanged()
        {
            if (FireSelectionchanged)
            {
                if (linkListBox.SelectedItem != null)
                {
                      // Every item in the list must be a LinkVisited, because the cast throws for
                      // any other type.
                      ListBoxClick.IfNotNull(handler => handler(this, new CustomEventArgs<string>(((LinkVisited)linkListBox.SelectedItem).Url)));
                }
            }
            else
            {
                FireSelectionchanged = true;
            }
        }
        /// <summary>
        /// Which links the list shows.
        /// </summary>
        public LinkViewTypes ListType { get; set; }

        /// <summary>
        /// What a click on a link does.
        /// </summary>
        public ListItemModes Task { get; set; }

        private Style _itemContainerStyle;

        /// <summary>
        /// The style of the list's items, handed to the template's list box.
        /// </summary>
        public Style ItemContainerStyle
        {
            get { return _itemContainerStyle; }
            set
            {
                _itemContainerStyle = value;
                if (linkListBox != null)
                {
                    linkListBox.ItemContainerStyle = value;
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

    /// <summary>
    /// The links a list shows: the recently visited ones.
    /// </summary>
    public enum LinkViewTypes
    {
        Recent
    }

    /// <summary>
    /// What a click on a listed link does: it is acted on.
    /// </summary>
    public enum ListItemModes
    {
        Actionable
    }
}
