namespace ScanManagerReceipt
{
    /// <summary>
    /// The editor field whose OCR area is shown on the preview.
    /// </summary>
    public enum SelectionFieldType
    {
        None,
        Total,
        Tip,
        Tax,
        Hst,
        Pst,
        Gst,
        Qst,
        OtherTax,
        Vendor,
        SalesTax,
        CardType,
        CardNumber,
        IssueDate,
        DueDate,
        InvoiceNo,
        Terms,
        PayAccount,
        Description,
    }

    /// <summary>
    /// How the preview fits its image: not at all (manual scale), whole page, or page width.
    /// </summary>
    public enum PreviewZoomMode
    {
        None,
        Page,
        Width,
    }

    /// <summary>
    /// Whether scans handed over by the scanner app are moved or copied into the image folder.
    /// </summary>
    public enum ImportActionType
    {
        kActionTypeCopy,
        kActionTypeMove,
    }
}
