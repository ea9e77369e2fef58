/*
 * A templated authentication window control, plus a static slot holding a license acquirer
 * instance. When a template is applied, the control detaches from the previous close button, looks
 * up the content grid and close button by part name, and attaches its click handler to the new
 * button. A click on that button is re-raised as CloseAuthenticationWindow. The loading text and
 * the two visibility values are dependency properties that this code never reads, so what they
 * change depends on how the template binds them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using System.Windows.Controls.Primitives;

namespace Zaldalin.Solsavan.media.LicenseAcquirer
{
    public static class AuthenticationWindowInterface
    {
        /// <summary>
        /// A single process-wide slot that any code can set or replace; every reader sees the last
        /// value assigned, and it is null until something sets it.
        /// </summary>
        public static SolsavanLicenseAcquirer LicenseAcquirer { get; set; }   
    }

    [TemplatePart(Name = "AuthWindowContentHolderElement", Type = typeof(Grid))]
    [TemplatePart(Name = "AuthWindowContentElement", Type = typeof(Grid))]
    [TemplatePart(Name = "AuthWindowLoadingElement", Type = typeof(Grid))]
    [TemplatePart(Name = "AuthWindowCloseElement", Type = typeof(ButtonBase))]
    [TemplatePart(Name = AuthenticationWindow.AuthenticationWindowTemplateParts.AuthWindowBlockElement, Type = typeof(Grid))]
    public class AuthenticationWindow : Control
    {
        /// <summary>
        /// Remembers the close button of the currently applied template so the click handler can be
        /// detached from it when the template is replaced; it is null before a template is applied
        /// or when that part is missing.
        /// </summary>
        ButtonBase _authWindowCloseElement;

        public static readonly DependencyProperty AuthWindowLoadingElementVisibilityProperty = DependencyProperty.Register("AuthWindowLoadingElementVisibility", typeof(Visibility), typeof(AuthenticationWindow), new PropertyMetadata(Visibility.Visible));
        /// <summary>
        /// This default text applies until something sets the property; none of these three
        /// properties has a change callback here.
        /// </summary>
        public static readonly DependencyProperty AuthWindowLoadingTextProperty = DependencyProperty.Register("AuthWindowLoadingText", typeof(string), typeof(AuthenticationWindow), new PropertyMetadata("Please wait while we load authentication window."));
        public static readonly DependencyProperty AuthWindowContentHolderVisibilityProperty = DependencyProperty.Register("AuthWindowContentHolderVisibility", typeof(Visibility), typeof(AuthenticationWindow), new PropertyMetadata(Visibility.Visible));

        public event EventHandler CloseAuthenticationWindow;

        private static class AuthenticationWindowTemplateParts
        {
            internal const string AuthWindowContentHolderElement = "AuthWindowContentHolderElement";
            internal const string AuthWindowContentElement = "AuthWindowContentElement";
            internal const string AuthWindowLoadingElement = "AuthWindowLoadingElement";
            internal const string AuthWindowCloseElement = "AuthWindowCloseElement";
            internal const string AuthWindowBlockElement = "AuthWindowBlockElement";
        }

        /// <summary>
        /// Lets outside code reach the template's content grid; it is null before the first
        /// template is applied, or when the part is absent or is not a Grid.
        /// </summary>
        public Grid AuthWindowContentElement { get; private set; }

        public AuthenticationWindow()
        {
            // Makes the framework find this control's default style, and with it the template, by
            // the AuthenticationWindow type.
            DefaultStyleKey = typeof(AuthenticationWindow);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Order matters: the handler is removed from the old button before the parts are
            // fetched again, then added to the new one, so no button keeps or doubles it.
            UninitializeTemplateChildren();
            GetTemplateChildren();
            InitializeTemplateChildren();
        }

        private void InitializeTemplateChildren()
        {
            _authWindowCloseElement.IfNotNull(i => i.Click += AuthWindowCloseElement_Click);          
        }
        private void UninitializeTemplateChildren()
        {
            _authWindowCloseElement.IfNotNull(i => i.Click -= AuthWindowCloseElement_Click);      
        }
        private void GetTemplateChildren()
        {
            // The as casts yield null instead of throwing when a part is missing or has another
            // type, which is why the attach and detach steps go through IfNotNull.
            AuthWindowContentElement = GetTemplateChild("AuthWindowContentElement") as Grid;
            _authWindowCloseElement = GetTemplateChild("AuthWindowCloseElement") as ButtonBase;
        }

        public Visibility AuthWindowLoadingElementVisibility
        {
            get { return (Visibility)GetValue(AuthWindowLoadingElementVisibilityProperty); }
            set { SetValue(AuthWindowLoadingElementVisibilityProperty, value); }
        }
        public string AuthWindowLoadingText
        {
            get { return (string)GetValue(AuthWindowLoadingTextProperty); }
            set { SetValue(AuthWindowLoadingTextProperty, value); }
        }
        public Visibility AuthWindowContentHolderVisibility
        {
            get { return (Visibility)GetValue(AuthWindowContentHolderVisibilityProperty); }
            set { SetValue(AuthWindowContentHolderVisibilityProperty, value); }
        }

        private void AuthWindowCloseElement_Click(object sender, RoutedEventArgs e)
        {
            // The sender passed on is the close button, not this control, so a handler that needs
            // the window must capture it itself.
            CloseAuthenticationWindow.IfNotNull(i => i(sender, e));
        }
    }
}
