/*
 * WPF user control whose constructor loads its markup-defined visual content.
 */
using System.Windows.Controls;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class Splash : UserControl
    {
        public Splash()
        {
            InitializeComponent();
        }
    }
}
