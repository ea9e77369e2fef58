// Stand-in for the Silverlight runtime (System.Windows.Automation.Peers): the base of the automation
// peers, which hand out the control patterns (only scrolling is asked for here).
namespace System.Windows.Automation.Peers
{
    public enum PatternInterface
    {
        Scroll
    }

    public abstract class AutomationPeer
    {
        /// <summary>
        /// The object that provides the pattern, or null when the peer has none.
        /// </summary>
        public virtual object GetPattern(PatternInterface patternInterface)
        {
            return null;
        }
    }
}
