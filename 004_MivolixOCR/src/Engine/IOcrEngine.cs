using Mivolix.OCR.Intermediate;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.Engine
{
    /// <summary>
    /// Runs OCR on a target and returns the intermediate result data.
    /// </summary>
    public interface IOcrEngine
    {
        /// <summary>
        /// OCR処理の実行
        /// </summary>
        /// <param name="target">OCR処理の対象</param>
        /// <param name="parameter">OCR処理のパラメータ</param>
        /// <returns>OCR処理結果</returns>
        IntermediateOcredData DoOcr(string target, OcrParameter parameter);
    }
}
