/*
 * Suggests file names, destination folders, a date and the full word list for a scanned page,
 * using its OCR text. DoAnalyze first stores the current directory, image size and user keywords
 * from the FileNameDirectoryOcrParameter in fields, and the suggestion methods read those fields,
 * so they only work after DoAnalyze has set them. File names come from built-in and user keywords
 * matched in the OCR string; folders come from the names of nearby directories collected by
 * GetTargetFolders. Each match gets its position through ChrInfoList.UpdateOcredObjectRect, and a
 * page whose physical width falls in two narrow millimetre bands also yields Receipt suggestions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using Mivolix.OCR.Engine;
using Mivolix.OCR.Engine.Chrinfo;
using Mivolix.OCR.Intermediate;
using Mivolix.OCR.Analyzer;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.FileName_Directory
{
    internal class FileNameDirectoryAnalyzer : IOcrAnalyzer<FileNameDirectoryOcredData>
    {
        #region private Variables

        /// <summary>
        /// Caps how many directory paths GetTargetFolders collects for matching, which bounds disk
        /// access and the size of the pattern list.
        /// </summary>
        const int MAX_FOLDER_COUNT = 100;

        #endregion

        #region private Variables

        /// <summary>
        /// Set by DoAnalyze from the parameter, and read by GetDirectorySuggestList as the start
        /// point of the folder walk.
        /// </summary>
        private string _currentDirectory;

        /// <summary>
        /// Image width and resolution, set by DoAnalyze; both suggestion methods use them to
        /// compute the page width in millimetres.
        /// </summary>
        private OCRImageSizeInfo _sizeInfo;
        #endregion

        #region public properties
        //
        //Keyword from .mrc file.
        //
        public string[] UserFilenameKeyword { get; set; } = null;
        #endregion

        #region private properties

        //
        //Language list.
        //
        private List<OCRLanguage> Languages
        {
            get;
            set;
        } = new List<OCRLanguage>();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor of <c>FileNameDirectoryAnalyzer</c>.
        /// </summary>
        /// <param name="languages">Array of target languages.</param>
        public FileNameDirectoryAnalyzer(List<OCRLanguage> languages)
        {
            // Must not be null, because strFileNameList calls Contains on it every time it is
            // read.
            this.Languages = languages;
        }

        /// <summary>
        /// A single regex pattern that matches each run of word characters between word boundaries.
        /// The lazy quantifier still spans the whole word, because the match must end at a
        /// boundary. Example: "Total 12.50" yields "Total", "12" and "50".
        /// </summary>
        private readonly string[] strAllWordsExpression = {@"\b(\w)+?\b"};

        /// <summary>
        /// Rebuilt on every read. The four English entries always come first, followed by four
        /// entries for each enabled language in the fixed order of the checks below, so a word can
        /// appear more than once when languages share it. GetFileNameSuggestList relies on each
        /// entry's position to map a match back to its text.
        /// </summary>
        protected string[] strFileNameList
        {
            get
            {
                List<string> templist = new List<string>();

                templist.AddRange(new string[]
                {
                    "Invoice", "Bill", "Contract","Receipt"
                });

                if (Languages.Contains(OCRLanguage.LANG_RUS))
                {
                    templist.AddRange(new string[]
                    {
                        "Выставленныйсчет","банкнота","контракт","Квитанция"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_TUR))
                {
                    templist.AddRange(new string[]
                    {
                        "Fatura","fatura","sözleşme","Fiş"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_GRE))
                {
                    templist.AddRange(new string[]
                    {
                        "Τιμολόγιο","νομοσχέδιο","σύμβαση","Παραλαβή"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_JPN))
                {
                    templist.AddRange(new string[]
                    {
                        "請求書","勘定書","契約書","領収書"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_KRN))
                {
                    templist.AddRange(new string[]
                    {
                        "송장","표로","계약서","영수증"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_CHS))
                {
                    templist.AddRange(new string[]
                    {
                        "发票","法案","合同","收据"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_CHT))
                {
                    templist.AddRange(new string[]
                    {
                        "發票","法案","合同","收據"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_FRE))
                {
                    templist.AddRange(new string[]
                    {
                        "Factured'achat","projetdeloi","contrat","Lereçu",
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_GER))
                {
                    templist.AddRange(new string[]
                    {
                        "Rechnung","Rechnung","Vertrag","Quittung"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_SPA))
                {
                    templist.AddRange(new string[]
                    {
                        "Factura","proyectodeley","contrato","Recibo"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_ITA))
                {
                    templist.AddRange(new string[]
                    {
                        "Fattura","fattura","contratto","Ricevuta",
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_POR))
                {
                    templist.AddRange(new string[]
                    {
                        "Fatura","projetodelei","contrato","Recibo"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_DUT))
                {
                    templist.AddRange(new string[]
                    {
                        "Factuur","Bill","contract","Bon"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_NOR))
                {
                    templist.AddRange(new string[]
                    {
                        "Faktura","regning","Kontrakts","Kvittering"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_SWE))
                {
                    templist.AddRange(new string[]
                    {
                        "Faktura","räkning","kontrakt","Mottagande"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_FIN))
                {
                    templist.AddRange(new string[]
                    {
                        "Lasku","lasku","sopimus","kuitti"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_UKR))
                {
                    templist.AddRange(new string[]
                    {
                        "рахунок-фактура","банкнота","контракт","розписка"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_POL))
                {
                    templist.AddRange(new string[]
                    {
                        "Faktura","rachunek","umowa","Paragon"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_CZH))
                {
                    templist.AddRange(new string[]
                    {
                        "Faktura","směnka","smlouva","Účtenka"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_HUN))
                {
                    templist.AddRange(new string[]
                    {
                        "Számla","számla","szerződés","Nyugta"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_ROM))
                {
                    templist.AddRange(new string[]
                    {
                        "Facturafiscala","proiectdelege","contract","primire"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_SLK))
                {
                    templist.AddRange(new string[]
                    {
                        "faktúra","zmenka","zmluva","príjem"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_DAN))
                {
                    templist.AddRange(new string[]
                    {
                        "Faktura","regning","Kontrakt","Kvittering"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_VIE))
                {
                    templist.AddRange(new string[]
                    {
                        "Hóađơn","hóađơn","hợpđồng","Biênlai"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_ARA))
                {
                    templist.AddRange(new string[]
                    {
                        "فاتورة","مشروعقانون","عقد","إيصال"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_MLY))
                {
                    templist.AddRange(new string[]
                    {
                        "invois","RangUndang-Undang","kontrak","penerimaan"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_THA))
                {
                    templist.AddRange(new string[]
                    {
                        "ใบแจ้งหนี้","บิล","สัญญา","ใบเสร็จรับเงิน"
                    });
                }

                if (Languages.Contains(OCRLanguage.LANG_HEB))
                {
                    templist.AddRange(new string[]
                    {
                        "חשבונית","ביל","חוזה","קַבָּלָה"
                    });
                }

                // Convert into array
                return templist.ToArray();
            }
        }
        #endregion

        #region IOcrAnalyzer implementation

        /// <summary>
        /// Accepts only intermediate data produced by OcrEngine; null, or data from any other
        /// engine type, returns false without loading.
        /// </summary>
        public bool LoadIntermediateData(ref IntermediateOcredData interData)
        {
            if (interData == null)
            {
                return false;
            }

            if (interData?.EngineType == typeof(OcrEngine))
            {
                FileNameDirectoryOcrResultCSVLoader loader = new FileNameDirectoryOcrResultCSVLoader();
                return loader.LoadData(interData);
            }

            return false;
        }

        /// <summary>
        /// Perform file name and directory analysis.
        /// </summary>
        /// <param name="ocrInterData"></param>
        /// <returns>Analysis result.</returns>
        public FileNameDirectoryOcredData DoAnalyze(IntermediateOcredData ocrInterData)
        {
            // A parameter of any other type returns this object with every list and DateInfo left
            // null. The fields keep whatever values an earlier call set.
            FileNameDirectoryOcredData ocredData = new FileNameDirectoryOcredData();

            if (ocrInterData.OcrParameter is FileNameDirectoryOcrParameter paramInfo)
            {
                // These three fields must be set before the Get…SuggestList calls below, which
                // read them instead of taking parameters. The analyzer therefore holds per-call
                // state, and one instance should not run two analyses at once.
                _currentDirectory = paramInfo.CurrentDirectory;
                _sizeInfo = paramInfo.OCRImageSizeInfo;
                UserFilenameKeyword = paramInfo.UserFilenameKeyword;

                //Analyze fileName and category
                ocredData.FileNameSuggestList = GetFileNameSuggestList(ocrInterData.ChrInfoList, ocrInterData.OcredString);

                //Let's find target folder list for evaluation 
                ocredData.DirectorySuggestList = GetDirectorySuggestList(ocrInterData.ChrInfoList, ocrInterData.OcredString);

                //Get all words
                ocredData.AllWords = GetAllWords(ocrInterData.ChrInfoList, ocrInterData.OcredString);

                //Analyze date
                var dateAnalyzer = new FilenameDateAnalyzer(Languages);
                // DateInfo is assigned only when the date analyzer finds something; otherwise it
                // stays null.
                var dateInfo     = dateAnalyzer.AnalyzeMethod(ocrInterData.ChrInfoList, ocrInterData.OcredString);
                if (dateInfo != null)
                {
                    ocredData.DateInfo = dateInfo;
                }
            }

            return ocredData;
        }
        #endregion

        #region private Methods

        /// <summary>
        /// Matches every keyword in the OCR string and returns one object per match, whose Value is
        /// the keyword text rather than the matched text. Pages of the narrow widths also get a
        /// Receipt entry with no position.
        /// </summary>
        private OcredDataList GetFileNameSuggestList(ChrInfoList charInfoList, string ocredString)
        {
            OcredDataList ocredDataList = new OcredDataList();

            //Get file name search list
            List<string> serachList = strFileNameList.ToList();
            // nameList starts as a copy so that user keywords can be appended to both lists in
            // step. A match's KeywordIndex then picks from nameList the same entry that produced
            // it in serachList.
            List<string> nameList = new List<string>(serachList);

            //User's keyword

            if( UserFilenameKeyword != null )
            {
                foreach (var keyword in UserFilenameKeyword)
                {
                    var keyword_extracted = keyword;

                    // Only the part before the first underscore is used. Example: the keyword
                    // "Tax_A1" adds the escaped pattern "Tax" and the name "Tax".
                    if( keyword.Contains("_") )
                    {
                        keyword_extracted = keyword.Substring( 0, keyword.IndexOf("_") );
                    }
                    // The keyword is escaped before it joins the pattern list, so characters such
                    // as "." or "(" match literally, while nameList keeps the raw text.
                    serachList.Add( OcrHelper.ExcapeExpressionString(keyword_extracted) );
                    nameList.Add( keyword_extracted );
                }
            }
            var foundObject = OcrHelper.SearchStrings(ocredString, serachList.ToArray(),
                null, null);

            foreach (var item in foundObject)
            {
                var obj = item.OcredObj;
                // Replaces the matched text with the list entry, so a match found through an
                // escaped user pattern reports the unescaped keyword.
                obj.Value = nameList.ElementAt(item.KeywordIndex);

                // The object's rectangle is filled in from the character list before the check,
                // and the object is then added unless the list already contains it.
                charInfoList.UpdateOcredObjectRect(obj);
                if (!ocredDataList.OcredList.Contains(obj))
                {
                    ocredDataList.Add(obj);
                }
            }

            //The filename for receipt
            if( _sizeInfo.resolution > 0 )
            {
                // Width in pixels divided by dots per inch gives inches, and times 25.4 gives
                // millimetres. Example: 945 px at 300 dpi is 3.15 in, about 80.0 mm, inside the
                // 78–82 band; 1370 px at 600 dpi is about 58.0 mm, inside 56–60; 1654 px at 600
                // dpi is about 70.0 mm and adds nothing. The resolution check above prevents
                // division by zero.
                var        _verticalMortion = ((float)_sizeInfo.width / (float)_sizeInfo.resolution) * 25.4f;
                if( ((_verticalMortion >= 56)&&(_verticalMortion <= 60)) ||
                    ((_verticalMortion >= 78)&&(_verticalMortion <= 82)) )
                {
                    // This entry has zero coordinates because it comes from the page width, not
                    // from text. It is added even when a keyword match for Receipt already exists.
                    OcredObject ocredObject = new OcredObject("Receipt", 0,0,0,0,0,0);
                    ocredDataList.Add(ocredObject);
                }
            }

            return ocredDataList;
        }

        /// <summary>
        /// Finds names of nearby folders in the OCR string and returns one object per match, whose
        /// Value is the full folder path. Pages of the narrow widths also get every collected path
        /// that contains "Receipt".
        /// </summary>
        private OcredDataList GetDirectorySuggestList(ChrInfoList charInfoList, string ocredString)
        {
            OcredDataList ocredDataList = new OcredDataList();

            List<string> folderlest = GetTargetFolders(_currentDirectory, MAX_FOLDER_COUNT);
            List<string> searchList = new List<string>();

            // Excape folderlest
            foreach (string path in folderlest)
            {
                // Only the last path segment is searched, escaped so that folder names with regex
                // characters match literally. Index i in searchList still matches index i in
                // folderlest, which the Value assignment below relies on.
                searchList.Add(Regex.Escape(Path.GetFileName(path)));
            }

            // The callback is true only for matched text longer than three characters, so a
            // three-letter folder name such as "Tax" fails it.
            var foundObject = OcrHelper.SearchStrings(ocredString, searchList.ToArray(),
                null, (ref CFoundObject canInfo) => canInfo.OcredObj.Value.Length > 3);

            foreach (var item in foundObject)
            {
                var obj = item.OcredObj;
                // Unlike the file-name list, matches are added without a duplicate check, so a
                // folder named twice in the text appears twice.
                obj.Value = folderlest.ElementAt(item.KeywordIndex);

                charInfoList.UpdateOcredObjectRect(obj);
                ocredDataList.Add(obj);
            }

            //The folder for receipt
            if( _sizeInfo.resolution > 0 )
            {
                var        _verticalMortion = ((float)_sizeInfo.width / (float)_sizeInfo.resolution) * 25.4f;
                if( ((_verticalMortion >= 56)&&(_verticalMortion <= 60)) ||
                    ((_verticalMortion >= 78)&&(_verticalMortion <= 82)) )
                {
                    // The test is a case-sensitive substring search over the full path, so a
                    // parent folder named "Receipt" makes every path below it qualify.
                    foreach( string path in (folderlest.Where( path => path.IndexOf("Receipt") != -1 )) )
                    {
                        OcredObject ocredObject = new OcredObject(path,0,0,0,0,0,0);
                        ocredDataList.Add(ocredObject);
                    }
                }
            }

            return ocredDataList;
        }

        /// <summary>
        /// Returns every word of the OCR string, in match order, as an object positioned through
        /// the character list.
        /// </summary>
        private OcredDataList GetAllWords(ChrInfoList charInfoList, string ocredString)
        {
            var result = new OcredDataList();

            foreach (var item in OcrHelper.SearchStrings(ocredString, strAllWordsExpression, null, null))
            {
                var obj = item.OcredObj;
                charInfoList.UpdateOcredObjectRect(obj);
                result.Add(obj);
            }

            return result;
        }
        /// <summary>
        /// Climbs at most two levels above root, stopping one level early whenever the next parent
        /// is missing or read-only. A missing or read-only root is returned as is.
        /// </summary>
        private static string GetSuggestDirectoryWin(string root)
        {
            //
            //If given path is not existed, skip search.
            //
            if (Directory.Exists(root) == false ) {return root;}

            //
            //Get information to root directory.
            //
            var fileInfo = new FileInfo(root);
            //
            //If failed to get file information, skip search.
            //
            if (fileInfo == null) { return root; }

            //
            //Avoid to searching Read only directory.
            //
            if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) { return root; }

            var ParentDir = Directory.GetParent(root);
            if ((ParentDir == null)||
                ((ParentDir.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
            {
                // 親が取れない($/以降が重複)もしくは、読み込み専用は指定不可
                return root;
            }

            var BaseDir = Directory.GetParent(ParentDir.FullName);
            if ((BaseDir == null)||
                ((BaseDir.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
            {
                // 親が取れない($/以降が重複)もしくは、読み込み専用は指定不可
                return ParentDir.FullName;
            }

            return BaseDir.FullName;
        }

        /// <summary>
        /// The same two-level climb, keyed on IsSpecial instead of read-only attributes. Example:
        /// for ".../Documents/Work/Tax" the parent Work is kept, but the grandparent Documents is
        /// special, so ".../Documents/Work" is returned.
        /// </summary>
        private static string GetSuggestDirectoryMac(string root)
        {
            //
            //If given path is a special directory, skip search.
            //
            if (IsSpecial(root)) { return root; }  // HOMEディレクトリ

            var ParentDir = Directory.GetParent(root);

            if ((ParentDir == null)||IsSpecial(ParentDir.FullName)) // HOMEディレクトリ
            {
                // 親が取れない($/以降が重複)もしくは、読み込み専用は指定不可
                return root;
            }

            var BaseDir = Directory.GetParent(ParentDir.FullName);

            if ((BaseDir == null)||IsSpecial(BaseDir.FullName)) //  HOMEディレクトリ、ROOT
            {
                // 親が取れない($/以降が重複)もしくは、読み込み専用は指定不可
                return ParentDir.FullName;
            }

            return BaseDir.FullName;
        }

        // 指定階層数分までのディレクトリ一覧を取得します
        public static List<string> GetDirectoriesWithMaxNum(string root,int MaxCount)
        {
            //
            //Prepare resulting list.
            //
            List<string> targetLIst = new List<string>();

            // The walk starts from this widened root rather than the given one, so folders beside
            // the original one are listed too.
            root = GetSuggestDirectoryMac(root);

            //
            // Add root dir to the searchLIst.
            //
            var serachList = new System.Collections.Generic.Stack<string>(20);

            //
            //If root directory is not existed, return empty list.
            //
            if (Directory.Exists(root) == false){return(targetLIst); }

            //
            //Add root as the first target.
            //

            serachList.Push(root);

            //
            //Iterate to search
            //
            while (serachList.Count > 0)
            {
                //
                //Get another directory and search it.
                //
                string currentDir = serachList.Pop();

                //
                //Get all sub-directories, if they are accessible.
                //
                string[] subDirs;
                // Unreadable or vanished directories are skipped rather than ending the walk;
                // other exceptions propagate.
                try
                {
                    subDirs = Directory.GetDirectories(currentDir);
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                catch (DirectoryNotFoundException)
                {
                    continue;
                }

                //
                //Search sub-directory to find
                //
                foreach (string selectedDir in subDirs)
                {
                    // Each child is both recorded and pushed for a later visit. Because the stack
                    // pops the last pushed child first, the walk goes depth-first into the
                    // last-listed child.
                    serachList.Push(selectedDir);
                    //
                    //Add to the resulting list.
                    //
                    targetLIst.Add(selectedDir);
                    // A MaxCount of 0 means no limit. Otherwise the list is returned as soon as it
                    // reaches MaxCount, possibly midway through one directory's children.
                    if( MaxCount != 0)
                    {
                        //
                        //Return early.
                        //
                        //We need to avoid the massive number of folder access.
                        if (targetLIst.Count >= MaxCount) return targetLIst;
                    }
                }
            }

            //
            //Return resulting list.
            //
            return targetLIst;
        }

        //
        //ユーザの親ディレクトリ以下のフォルダ名を取得する
        //(親ディレクトリの一つ上の階層と一つ上の階層が自分の親)
        private List<string> GetTargetFolders( string dirPath, int MaxCount, bool hidden = false )
        {
            // Collects directory paths outward from dirPath in rings: its children and
            // grandchildren, the parent's children and their children, the parent itself, then the
            // grandparent's children and their children. Collection stops once MaxCount is
            // reached.
            List<string>   folderList = new List<string>();

            // Set only when the count has reached MaxCount; it skips the remaining rings and
            // triggers the trim at the end.
            bool isRunning = false;

            //
            // 直下の階層
            //
            var folderList1 = GetChild(dirPath, hidden);


            //
            // Folder名が無い場合
            //
            folderList.AddRange(folderList1);
            if (folderList.Count >= MaxCount)
            {
                   isRunning= true;
            }
            else
            {
                    //
                    // 指定したフォルダの直下のフォルダ
                    //
                    foreach (string userfolder in folderList1)
                    {
                        // Grandchildren are appended directly, while later rings use Union so that
                        // overlapping rings add no path twice.
                        List<string> folderList2 = GetChild(userfolder, hidden);
                        folderList.AddRange(folderList2);
                        if (folderList.Count >= MaxCount)
                        {
                            isRunning = true;
                            break;
                        }
                    }

                    //ユーザディレクトリまで
                    if (isRunning == false)
                    {

                        //
                        // 親ディレクトリ
                        //
                        DirectoryInfo fparent = null;
                        try
                        {
                            // A root directory has no parent, so the list gathered so far is
                            // returned; a failure here does the same.
                            fparent = System.IO.Directory.GetParent( dirPath );
                            if (fparent == null)
                            {
                                //無し
                                return(folderList);
                            }
                        }
                        catch
                        {
                            return folderList;
                        }


                        //親ディレクトリ以下のディレクトリリスト
                        List<string> folderListParent = GetChild( fparent.ToString(), hidden );

                        //自分と自分の友達追加
                        folderList = folderList.Union(folderListParent).ToList();
                        if (folderList.Count >= MaxCount)
                        {
                            isRunning = true;
                        }
                        else
                        {
                            // 親の兄弟以下のフォルダ 
                            foreach (string child in folderListParent)
                            {
                                // dirPath's children were collected in the first ring, so dirPath
                                // is skipped here, matched by string comparison.
                                if(child.CompareTo(dirPath) != 0)
                                {
                                    List<string> folderList3 = GetChild(child, hidden);
                                    folderList = folderList.Union( folderList3 ).ToList();
                                    if (folderList.Count >= MaxCount)
                                    {
                                        isRunning = true;
                                        break;
                                    }
                                }
                            }

                            if (isRunning == false)
                            {
                                // The parent itself is listed only after its subtree has been
                                // searched without reaching the cap.
                                folderList.Add(fparent.ToString());

                                //
                                // 親ハ友達
                                //
                                DirectoryInfo fparent2 = null;
                                try
                                {
                                    fparent2 = System.IO.Directory.GetParent(fparent.ToString());
                                    if (fparent2 == null)
                                    {
                                        //無し
                                        return folderList;
                                    }
                                }
                                catch
                                {
                                    return folderList;
                                }

                                // The grandparent's children include the parent just added, and
                                // Union keeps it only once.
                                List<string> folderListParent2 = GetChild(fparent2.ToString(), hidden);
                                folderList
                                  = folderList.Union(folderListParent2).ToList();
                                if (folderList.Count >= MaxCount)
                                {
                                    isRunning = true;
                                }
                                else
                                {
                                    // 親のまた兄弟以下のフォルダ 
                                    foreach (string child2 in folderListParent2)
                                    {
                                        // The parent's subtree was searched above, so it is
                                        // skipped here.
                                        if (child2.CompareTo(fparent.ToString()) != 0)
                                        {
                                            List<string> folderList3 = GetChild(child2, hidden);
                                            folderList 
                                              = folderList.Union(folderList3).ToList();
                                            if (folderList.Count >= MaxCount)
                                            {
                                                isRunning = true;
                                                break;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
            }

            //
            // MaxCount以上だったら的なリストを返す
            //
            if (isRunning == true)
            {
                // Example: with MaxCount 100 and 137 collected paths, 37 are removed from index
                // 100 onward, keeping the first 100 in collection order. isRunning is set only
                // once the count has reached MaxCount, and nothing is added after that, so
                // removenum is never negative.
                int removenum = folderList.Count - MaxCount;
                folderList.RemoveRange(MaxCount,removenum);//超えた分だけ消す
            }

            return folderList;
        }

        //
        // 現在のフォルダを印下のフォルダを取得
        //
        private List<string> GetChild(string dirPath, bool hidden = false)
        {
            // Returns the immediate subdirectories of dirPath, leaving out read-only and hidden
            // ones when hidden is false. Any exception ends the listing and returns what was
            // gathered so far, which is empty when dirPath itself cannot be enumerated.
            List<string> dirlist = new List<string>();

            try
            {
                var dirLists = new List<string>(Directory.EnumerateDirectories(dirPath));


                foreach (var dirpath in dirLists)
                {
                    if (hidden == false)
                    {
                        //"."footerは排除
                        DirectoryInfo FDirInfo = new DirectoryInfo(dirpath);
                        if (((FDirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) ||
                            ((FDirInfo.Attributes & FileAttributes.Hidden)    == FileAttributes.Hidden))
                        {
                            continue;
                        }
                    }

                    //ディレクトリがメンバに追加
                    dirlist.Add(dirpath);
                }
            }
            catch (ArgumentNullException)
            {
            }
            catch(UnauthorizedAccessException)
            {
                //アクセス権限のないフォルダは無視する
            }
            catch(DirectoryNotFoundException)
            {
            }
            catch(Exception)
            {
            }
            return dirlist;
        }

        //指定するパスが開始ディレクトリと同じか判定
        //inFilePath 判定するパス
        //trueなら同じ
        internal static bool IsSpecial(string inFilePath) {
            // True for the home directory, or for a path whose last segment equals one of the
            // fixed names exactly, including case.
            if (IsHomeDirectory(inFilePath) == true) {
                //開始位置と同じなら処理中止
                return (true);
            }
            string Name = Path.GetFileName(inFilePath);
            string[] keyword = { "Documents", "Pictures", "Desktop","Library","Downloads","Users"};
            foreach (string key in keyword) {
                if (key == Name) {
                    return (true);
                }
            }
            return (false);
        }

        internal static bool IsHomeDirectory(string inFilePath) {
            // Both paths are normalised with GetFullPath and compared as plain strings; an unset
            // or empty HOME makes every path non-home.
            string SearchHomeDir = System.IO.Path.GetFullPath(inFilePath);
            string homeVariable = Environment.GetEnvironmentVariable("HOME");
            if (string.IsNullOrEmpty(homeVariable))
            {
                return (false);
            }
            string exHomeDir = System.IO.Path.GetFullPath(homeVariable);
            if (SearchHomeDir == exHomeDir)
            {
                //開始位置と同じなら処理中止
                return (true);
            }
            return (false);
        }

        #endregion
    }

}
