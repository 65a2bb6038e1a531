/*
 * Loads character data through the shared CSV loader with its flag set to false, loading again on
 * every call with no already-loaded check.
 */
using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.FileName_Directory
{
    internal class FileNameDirectoryOcrResultCSVLoader : IOcrResultFileLoader
    {
        private Mivolix.OCR.Engine.Chrinfo.OcrResultCSVLoader loader_ = new Mivolix.OCR.Engine.Chrinfo.OcrResultCSVLoader();

        public bool LoadData(IntermediateOcredData interData)
        {
            return ( loader_.LoadData(interData, false) );
        }
    }
}
