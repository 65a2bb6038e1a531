/*
 * Loads character data for accounting through the shared CSV loader with its flag set to true.
 * Loading is skipped when interData already holds a non-empty ChrInfoList, so repeated calls do
 * not reload.
 */
using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.Accounting
{
    internal class AccountingOcrResultCSVLoader : IOcrResultFileLoader
    {
        private Mivolix.OCR.Engine.Chrinfo.OcrResultCSVLoader loader_ = new Mivolix.OCR.Engine.Chrinfo.OcrResultCSVLoader();

        public virtual bool LoadData(IntermediateOcredData interData)
        {
            if ( IsLoaded(interData) )
            {
                return true;
            }
            return ( loader_.LoadData(interData, true) );
        }

        public virtual bool IsLoaded(IntermediateOcredData interData)
        {
            if (interData.ChrInfoList != null && interData.ChrInfoList.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
