using System.Windows.Controls;

namespace Zaldalin.Solsavan.Resource
{
    /// <summary>
    /// Holds the tree icons: each key of Resources is a DataTemplate drawing one small icon (normal,
    /// active and preparing states of the radio, streaming and bookmark nodes, and the other roots).
    /// The same instance serves each key, so callers compare icons by reference.
    /// </summary>
    public partial class Icons : UserControl
    {
        public Icons()
        {
            InitializeComponent();
        }
    }
}
