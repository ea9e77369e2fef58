using System.Windows.Controls;
using System.Windows.Input;

namespace Zaldalin.Solsavan.DataGridPlayList
{
    /// <summary>
    /// this is a custom dataGrid. the main purpose of this class is to disable the using of the enter key.
    /// Overriding the OnKeyDown method marks the enter key as handled in the playlist.
    /// </summary>
    public class CustomDataGrid : DataGrid
    {
        /// <summary>
        /// this method deals with the keyDown event on the grid
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
            }
            // The Enter key is marked handled before the base call, so the DataGrid sees it as
            // already dealt with and does not act on it; keys other than Enter pass through
            // unchanged.
            base.OnKeyDown(e);
        }
    }
}
