// Stand-in for the Silverlight runtime (System.Windows.Controls): the key virtuals a control overrides;
// they run before the KeyDown/KeyUp handlers.
using System.Windows.Input;

namespace System.Windows.Controls
{
    public abstract partial class Control
    {
        protected virtual void OnKeyDown(KeyEventArgs e)
        {
        }

        protected virtual void OnKeyUp(KeyEventArgs e)
        {
        }

        internal override void OnKey(bool down, KeyEventArgs e)
        {
            if (down)
            {
                OnKeyDown(e);
            }
            else
            {
                OnKeyUp(e);
            }
            base.OnKey(down, e);
        }
    }
}
