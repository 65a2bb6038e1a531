using Mivolix.OCR.Accounting;

namespace Mivolix.OCR.FileName_Directory
{
    // Set of suggest data for filehandler
    public class FileNameDirectoryOcredData
    {
        //
        //Directory suggest information for the filehandler.
        //Cost is high
        //
        public OcredDataList DirectorySuggestList { get; set; } = null;

        //
        //File Category suggest for the filehandler.
        //Cost is low
        //
        public OcredDataList FileNameSuggestList { get; set; } = null;

        //
        //Date suggest for the filehandler.
        //
        public DateOcredObject DateInfo { get; set; } = null;

        //
        // OCRで読み込んだ文字のリスト
        //
        public OcredDataList AllWords { get; set; } = null;
    }
}
