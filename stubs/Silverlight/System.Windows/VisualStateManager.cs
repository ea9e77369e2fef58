// Stand-in for the Silverlight runtime (System.Windows): the visual state manager records the state
// each control asked for; nothing is animated.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace System.Windows
{
    public class VisualStateManager : DependencyObject
    {
        private static readonly ConditionalWeakTable<Control, List<string>> _states = new ConditionalWeakTable<Control, List<string>>();

        /// <summary>
        /// Records the state as the control's current one; true, as no template refuses it here.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            if (control == null || string.IsNullOrEmpty(stateName))
            {
                return false;
            }
            _states.GetOrCreateValue(control).Add(stateName);
            return true;
        }

        /// <summary>
        /// The states the control went to, the latest last (read by the launcher and the tests).
        /// </summary>
        public static IList<string> GetStateHistory(Control control)
        {
            return _states.GetOrCreateValue(control);
        }
    }
}
