/*
 * Describes one captured span of text through read-only Index, Length and Value.
 */
namespace Mivolix.OCR
{
    public interface IOcrCapture
    {
        int Index { get; }

        int Length { get; }

        string Value { get; }
    }
}
