/*
 * Shows arbitrary content as a popup with a title, size and optional close button, switching the
 * ScreenBlockStates visual group between blocked and unblocked. Show raises PopupWindowOpened,
 * fills the dependency properties the template reads, and later widens the content area to fit the
 * measured title. Close reverses this and raises PopupWindowClosed with a result. Template parts
 * are looked up in OnApplyTemplate, so the close button and title block stay null until a template
 * is applied, and each use of them checks for null first. The Tab key is swallowed while
 * ToggleBlockTab has turned blocking on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using System.Windows.Media;
namespace Zaldalin.Solsavan.PopupWindow.Controls
{
    /// <summary>
    /// The state and part names declared here must match the strings in the nested constant
    /// classes, because GoToState and GetTemplateChild look them up by name.
    /// </summary>
    [TemplateVisualState(Name = "ScreenUnblocked", GroupName = "ScreenBlockStates")]
    [TemplateVisualState(Name = "ScreenBlocked", GroupName = "ScreenBlockStates")]
    [TemplatePart(Name = "PopupWindowCloseButton", Type = typeof(ButtonBase))]
    public class PopupWindow : System.Windows.Controls.Control
    {
        #region Visual State Manager Group and Visual State Constants
        /// <summary>
        /// Holds the visual state names passed to VisualStateManager.GoToState, so renaming a state
        /// in the control template must be matched here.
        /// </summary>
        class PopupWindowVisualStates
        {
            public class GroupNames
            {
                public const string ScreenBlockStates = "ScreenBlockStates";
            }

            public class ScreenBlockStates
            {
                public const string ScreenBlocked = "ScreenBlocked";
                public const string ScreenUnblocked = "ScreenUnblocked";
            }
        }
        #endregion

        #region Template Part Name Constants
        /// <summary>
        /// Names looked up by GetTemplateChildren; a template that lacks either part leaves the
        /// matching field null instead of failing.
        /// </summary>
        class PopupWindowTemplateParts
        {
            public const string PopupWindowCloseButton = "PopupWindowCloseButton";
            public const string PopupWindowTitleTextBlock = "PopupWindowTitleTextBlock";
        }
        #endregion

        /// <summary>
        /// Filled from the applied template; stays null until OnApplyTemplate runs, or for good if
        /// the template has no such part.
        /// </summary>
        ButtonBase _windowCloseElement;
        TextBlock _textBlockTitle;
        
        #region Events
        /// <summary>
        /// Raised by Close after the unblocked state is entered, carrying the title and the result
        /// the caller chose.
        /// </summary>
        public event EventHandler<PopupWindowEventArgs> PopupWindowClosed;
        public event EventHandler PopupWindowOpened;
        #endregion

        #region Properties
        private bool _isPopupOpen;
        public bool IsPopupOpen
        {
            get { return _isPopupOpen; }
            set { _isPopupOpen = value; }
        }
        #endregion

        public PopupWindow()
        {
            IsPopupOpen = false;
            DefaultStyleKey = typeof(PopupWindow);
            // Only Tab is swallowed, and only while _isTabBlocked is true; the OR keeps an event
            // that something else already handled marked as handled.
            KeyDown += (sender, e) => e.Handled = e.Handled || (_isTabBlocked && e.Key == Key.Tab);
            // Applying the template here fetches the parts early when the default style is already
            // available, so the first Show can reach the close button and title block.
            ApplyTemplate();
        }

        /// <summary>
        /// Width and height are stored as doubles in the dependency properties; by default the
        /// title is empty and the close button is shown.
        /// </summary>
        public void Show(UIElement content, string title="", int width = 300, int height = 200, bool isCloseable =true)
        {
            IsPopupOpen = true;
            // Handlers run before the new size, content and title are assigned, so they still see
            // the previous values.
            PopupWindowOpened.IfNotNull(i => i.Invoke(this, new EventArgs()));
            PopupWindowWidth = width;
            PopupWindowHeight = height;
            PopupWindowContent = content;
            PopupWindowTitle = title;
            // The measurement is queued on the dispatcher so it runs after the new title has
            // reached the template, and UpdateLayout forces the text block to be measured. The
            // content width becomes the larger of the title's width and PopupWindowWidth: with
            // width 300 and a title measuring 340 it is 340; with a title measuring 120 it stays
            // 300.
            this.Dispatcher.BeginInvoke(()=>
            {
                if (_textBlockTitle != null)
                    _textBlockTitle.UpdateLayout();
                if (_textBlockTitle != null && _textBlockTitle.ActualWidth > PopupWindowWidth)
                {
                    PopupWindowContentWidth = _textBlockTitle.ActualWidth;
                }
                else
                {
                    PopupWindowContentWidth = PopupWindowWidth;
                }
            });
            // Collapsed rather than hidden, so the button takes no layout space; with no close
            // button in the template this step does nothing.
            _windowCloseElement.IfNotNull(i => i.Visibility = isCloseable ? Visibility.Visible : Visibility.Collapsed);
            
            // Entered without transitions, whereas Close animates back to the unblocked state.
            VisualStateManager.GoToState(this, PopupWindowVisualStates.ScreenBlockStates.ScreenBlocked, false);
        }

        #region Initialization
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            GetTemplateChildren();
            // Removing before adding keeps the click handler attached at most once when the
            // template is applied again and yields the same button.
            UninitializeEventHandlers();
            InitializeEventHandlers();
        }

        private void InitializeEventHandlers()
        {
            if (_windowCloseElement != null)
                _windowCloseElement.Click += new RoutedEventHandler(_windowCloseElement_Click);
        }

        private void UninitializeEventHandlers()
        {
            if (_windowCloseElement != null)
                _windowCloseElement.Click -= new RoutedEventHandler(_windowCloseElement_Click);
        }

        private void GetTemplateChildren()
        {
            _windowCloseElement = GetTemplateChild(PopupWindowTemplateParts.PopupWindowCloseButton) as ButtonBase;
            _textBlockTitle = GetTemplateChild(PopupWindowTemplateParts.PopupWindowTitleTextBlock) as TextBlock;

        }
        #endregion

        /// <summary>
        /// The state change and PopupWindowClosed come first, so handlers can still read
        /// PopupWindowContent and see IsPopupOpen as true before both are reset.
        /// </summary>
        public void Close(PopupWindowResultType popupWindowResult=PopupWindowResultType.None)
        {
            VisualStateManager.GoToState(this, PopupWindowVisualStates.ScreenBlockStates.ScreenUnblocked, true);
            if (PopupWindowClosed != null)
                PopupWindowClosed(this, new PopupWindowEventArgs(PopupWindowTitle, popupWindowResult));
            PopupWindowContent = null;
            PopupWindowTitle = string.Empty;
            IsPopupOpen = false;
        }

        /// <summary>
        /// False by default; flipped only by ToggleBlockTab and read by the KeyDown handler set up
        /// in the constructor.
        /// </summary>
        private bool _isTabBlocked;

        /// <summary>
        /// Turns on or off the blocking of the Tab key inside the popup, so that focus cannot be
        /// moved by Tab while it is on.
        /// </summary>
        public void ToggleBlockTab()
        {
            // Each call flips the flag, so two calls restore the previous setting.
            _isTabBlocked = !_isTabBlocked;
        }

        /// <summary>
        /// A click on the template's close button always closes with the None result.
        /// </summary>
        void _windowCloseElement_Click(object sender, RoutedEventArgs e)
        {
            Close(PopupWindowResultType.None);
        }

        #region Dependency Properties
        public bool CloseButtonVisibility
        {
            get { return (bool)GetValue(CloseButtonVisibilityProperty); }
            set { SetValue(CloseButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty CloseButtonVisibilityProperty =
            DependencyProperty.Register("CloseButtonVisibility", typeof(bool), typeof(PopupWindow), new PropertyMetadata(false));
        
        public string PopupWindowTitle
        {
            get { return (string)GetValue(PopupWindowTitleProperty); }
            set { SetValue(PopupWindowTitleProperty, value); }
        }
        public static readonly DependencyProperty PopupWindowTitleProperty =
            DependencyProperty.Register("PopupWindowTitle", typeof(string), typeof(PopupWindow), new PropertyMetadata(string.Empty));
        
        public double PopupWindowHeight
        {
            get { return (double)GetValue(PopupWindowHeightProperty); }
            set { SetValue(PopupWindowHeightProperty, value); }
        }
        /// <summary>
        /// Both size properties default to 300 until Show overwrites them.
        /// </summary>
        public static readonly DependencyProperty PopupWindowHeightProperty =
            DependencyProperty.Register("PopupWindowHeight", typeof(double), typeof(PopupWindow), new PropertyMetadata((double)300));
        
        public double PopupWindowWidth
        {
            get { return (double)GetValue(PopupWindowWidthProperty); }
            set { SetValue(PopupWindowWidthProperty, value); }
        }
        public static readonly DependencyProperty PopupWindowWidthProperty =
            DependencyProperty.Register("PopupWindowWidth", typeof(double), typeof(PopupWindow), new PropertyMetadata((double)300));
        
        public UIElement PopupWindowContent
        {
            get { return (UIElement)GetValue(PopupWindowContentProperty); }
            set { SetValue(PopupWindowContentProperty, value); }
        }
        public static readonly DependencyProperty PopupWindowContentProperty =
            DependencyProperty.Register("PopupWindowContent", typeof(UIElement), typeof(PopupWindow), null);
        
        /// <summary>
        /// Written by the deferred step in Show; its default of 300 applies before the first Show.
        /// </summary>
        public double PopupWindowContentWidth
        {
            get { return (double)GetValue(PopupWindowContentWidthProperty); }
            set { SetValue(PopupWindowContentWidthProperty, value); }
        }
        public static readonly DependencyProperty PopupWindowContentWidthProperty =
            DependencyProperty.Register("PopupWindowContentWidth", typeof(double), typeof(PopupWindow), new PropertyMetadata((double)300));

        #endregion
    }
}
