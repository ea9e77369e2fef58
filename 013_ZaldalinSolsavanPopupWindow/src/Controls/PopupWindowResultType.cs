namespace Zaldalin.Solsavan.PopupWindow.Controls
{
    /// <summary>
    /// Outcomes a popup can report; None covers closing without any choice.
    /// </summary>
    public enum PopupWindowResultType
    {
        Ok,
        OK = Ok,
        Cancel,
        Submitted,
        Yes,
        No,
        None,
        Close,
        Cross,
        Custom,
        Done,
    }
}
