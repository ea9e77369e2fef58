/*
 * Holds one settable object instance; unlike CustomEventArgs, this class does not derive from
 * EventArgs.
 */
namespace Zaldalin.Solsavan.baseplayer.infrastructure.utilities.xap
{
    public class XapLoaderEventArgs
    {
        #region Public Properties

        public object Instance { get; set; }

        #endregion

        #region Construction

        public XapLoaderEventArgs(object instance)
        {
            Instance = instance;
        }

        #endregion
    }
}
