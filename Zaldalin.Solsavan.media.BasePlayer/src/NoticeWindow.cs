/*
 * Shows a text notice over a loader animation by switching visual states rather than changing
 * child controls directly. Show stores the message in the read-only Notice property and enters
 * NoticeVisible, and Hide enters NoticeHidden. OnApplyTemplate starts the loader spinning and
 * replays a pending Show through the shared flag.
 */
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.media.BasePlayer
{
    [TemplateVisualState(Name = "Spins", GroupName = "LoaderElementStates")]
    [TemplateVisualState(Name = "NoticeVisible", GroupName = "NoticeVisibility")]
    [TemplateVisualState(Name = "NoticeHidden", GroupName = "NoticeVisibility")]
    [TemplateVisualState(Name = "Still", GroupName = "LoaderElementStates")]
    public class NoticeWindow : Control
    {
        /// <summary>
        /// Set by Show and cleared by Hide or after OnApplyTemplate replays the visible state, so a
        /// Show called before the template exists still ends up visible.
        /// </summary>
        private bool _doShowAfterLoad = false;

        public static readonly DependencyProperty NoticeProperty =
            DependencyProperty.Register("Notice", typeof(string), typeof(NoticeWindow),
                                        new PropertyMetadata(string.Empty));

        public NoticeWindow()
        {
            DefaultStyleKey = typeof(NoticeWindow);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Entered on every template application, before the visibility replay, since the two
            // states belong to separate groups.
            this.GoToVisualState("Spins");

            if (_doShowAfterLoad)
            {
                this.GoToVisualState("NoticeVisible");
                _doShowAfterLoad = false;
            }
        }

        public void Show(string msg)
        {
            _doShowAfterLoad = true;
            this.GoToVisualState("NoticeVisible");
            // The private setter makes this the only place the notice text changes, so the text
            // and the visible state are always set together.
            Notice = msg;
        }

        public void Hide()
        {
            _doShowAfterLoad = false;
            this.GoToVisualState("NoticeHidden");
        }

        public string Notice
        {
            get
            {
                return (string) GetValue(NoticeProperty);
            }
            private set
            {
                SetValue(NoticeProperty, value);
            }
        }

        /// <summary>
        /// These names mirror the class attributes and the literals passed to GoToVisualState, so a
        /// rename has to change all of them and the template together.
        /// </summary>
        private class NoticeWindowVisualStates
        {
            public class GroupNames
            {
                public const string NoticeVisibility = "NoticeVisibility";
                public const string LoaderElementStates = "LoaderElementStates";
            }
            public class NoticeVisibility
            {
                public const string NoticeVisible = "NoticeVisible";
                public const string NoticeHidden = "NoticeHidden";
            }
            public class LoaderElementStates
            {
                public const string Spins = "Spins";
                public const string Still = "Still";
            }
        }
    }
}
