/*
 * Shows a web browser inside a templated control, with a brush from the template that draws the
 * browser's content. The constructor creates the browser with a unique name, and OnApplyTemplate
 * looks up the holder grid and the brush. Refresh attaches the browser once, points the brush at
 * it, and then navigates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace Zaldalin.Solsavan.AdvertisementRegion.Controls
{
    [TemplatePart(Name = TemplateParts.WebBrowserHolder, Type = typeof(WebBrowser))]
    public class AdvertisementRegionControl : Control
    {
        private Grid _browserHolder;
        private WebBrowser _browser;
        private WebBrowserBrush _browserBrush;

        public AdvertisementRegionControl()
        {
            DefaultStyleKey = typeof(AdvertisementRegionControl);
            _browser = new WebBrowser();
            // The brush finds its source by this name, so a fresh Guid keeps several controls from
            // sharing one.
            _browser.Name = Guid.NewGuid().ToString();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as-cast gives null when the part is missing or is not a Grid, and Refresh then
            // skips attaching.
            _browserHolder = GetTemplateChild(TemplateParts.WebBrowserHolder) as Grid;
            _browserBrush = GetTemplateChild(TemplateParts.ctrlWebBrowserBrush) as WebBrowserBrush;
        }

        public void Refresh(Uri url)
        {
            // The Contains check stops repeated Refresh calls from adding the browser twice.
            if (_browserHolder != null && !_browserHolder.Children.Contains(_browser))
            {
                _browserHolder.Children.Add(_browser);
                _browserBrush.SourceName = _browser.Name;
            }

            // An empty page is loaded before the new navigation starts.
            _browser.NavigateToString("");
            _browser.Navigate(url);
        }

        public void ToggleBrowserVisibility(bool isBrowserVisible)
        {
            // Both branches redraw the brush before the visibility changes, so the template must
            // supply the brush part.
            if (isBrowserVisible)
            {
                _browserBrush.Redraw();
                _browser.Visibility = Visibility.Visible;
            }
            else
            {
                _browserBrush.Redraw();
                _browser.Visibility = Visibility.Collapsed;
            }
        }

        private class TemplateParts
        {
            public const string WebBrowserHolder = "WebBrowserHolder";
            public const string ctrlWebBrowserBrush = "ctrlWebBrowserBrush";
        }
    }
}
