namespace Mivolix.OCR
{
    /// <summary>
    /// Step passed as the count of ValueCheckDelegate: 0 once the page type was checked, 1 once the
    /// recognised data was loaded for analysis.
    /// </summary>
    public enum ValueCheckStep
    {
        SCANNED = 0,
        ANALYZED_OR_SCANNED = 1,
    }
}
