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
        // A page's data form submitted (the report-a-bug page's "Done") closes its popup with Ok.
        Done = Ok,
    }
}
