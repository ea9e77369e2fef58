// Stand-in for the SL4PopupMenu library: a popup menu opened from a trigger element, holding the items
// added to it (and any content given in XAML). Nothing is drawn: an open menu is Visible, a closed one
// Collapsed.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SL4PopupMenu
{
    /// <summary>
    /// A popup menu. A left click on the element named by TriggerName opens it (or closes it when
    /// open); a click on one of its items runs the item's handler and closes it.
    /// </summary>
    public class PopupMenu : ItemsControl
    {
        public event RoutedEventHandler Showing;
        public event RoutedEventHandler Shown;
        public event RoutedEventHandler Closing;

        public PopupMenu()
        {
            Visibility = Visibility.Collapsed;
            Loaded += PopupMenu_Loaded;
        }

        /// <summary>
        /// The x:Name of the element a left click on which opens the menu (set in XAML).
        /// </summary>
        public string TriggerName { get; set; }

        private bool IsOpen
        {
            get { return Visibility == Visibility.Visible; }
        }

        /// <summary>
        /// Adds an item at the end of the menu; clicking it runs clickHandler, then closes the menu.
        /// No separator is drawn, whatever addSeparator says.
        /// </summary>
        public void AddItem(bool addSeparator, PopupMenuItem item, RoutedEventHandler clickHandler)
        {
            item.Click += clickHandler;
            item.Click += (sender, e) => Close();
            Items.Add(item);
        }

        /// <summary>
        /// The menu item at that position among the items added.
        /// </summary>
        public PopupMenuItem PopupMenuItem(int index)
        {
            return Items.OfType<PopupMenuItem>().ElementAt(index);
        }

        private void Open()
        {
            var e = new RoutedEventArgs { OriginalSource = this };
            Showing?.Invoke(this, e);
            Visibility = Visibility.Visible;
            Shown?.Invoke(this, e);
        }

        public void Close()
        {
            if (IsOpen)
            {
                Closing?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
                Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Finds the trigger by name, from the nearest ancestor up, and opens or closes the menu on its
        /// click (a button's Click, else its left mouse button).
        /// </summary>
        private void PopupMenu_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= PopupMenu_Loaded;
            UIElement trigger = null;
            for (var element = Parent as FrameworkElement; element != null && trigger == null && !string.IsNullOrEmpty(TriggerName); element = element.Parent as FrameworkElement)
            {
                trigger = element.FindName(TriggerName) as UIElement;
            }
            RoutedEventHandler toggle = (s, args) =>
            {
                if (IsOpen)
                {
                    Close();
                }
                else
                {
                    Open();
                }
            };
            if (trigger is ButtonBase button)
            {
                button.Click += toggle;
            }
            else if (trigger != null)
            {
                trigger.MouseLeftButtonUp += (s, args) => toggle(s, args);
            }
        }
    }
}
