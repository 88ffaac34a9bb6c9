/*
 * Keeps the application's settings as seven in-memory objects and moves five of them to and from
 * XML files with XmlSerializer. Calibration has its own load and save by full path, and the
 * linkage object is never loaded or saved here. A set of linear lookups answers questions against
 * whatever has been loaded, matching strings exactly and case-sensitively and returning the first
 * hit, or null, -1, "", "---" or false on a miss. Detector type ids are handled as a two-character
 * file type prefix followed by a two-character suffix. Failures are reported by a false return
 * plus the text in ERR_MSG, which every instance method shares. Calling fixSpell on a directory
 * before loadConfig and loadDetector lets the corrected element names reach the deserializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace clsImgAggrPrj
{
    /// <summary>
    /// One instance owns the whole settings set; the public fields are read and replaced directly
    /// by callers, and the load methods swap in freshly deserialized objects rather than updating
    /// the existing ones.
    /// </summary>
    public class clsConfigProcess  : ICloneable
    {
        /// <summary>
        /// Every settings field starts as an empty object, so the lookups can run on empty lists
        /// before any file is loaded instead of failing on null.
        /// </summary>
        public clsConfigProcess()
        {
            CONFIG_INFO = new clsConfig();
            FACILITY_INFO = new clsFacilities();
            DETECTOR_INFO = new clsDetectors();
            CALIBRANT_INFO = new clsCalibrants();
            SYSTEM_INFO = new clsSystemConfig();
            CALIBRATION_INFO = new clsCalibration();
            LINKAGE_INFO = new clsLinkageConfig();
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the instance; it drops the references to the
        /// seven settings objects and then asks for a collection.
        /// </summary>
        ~clsConfigProcess()
        {
            CONFIG_INFO = null;
            FACILITY_INFO = null;
            DETECTOR_INFO = null;
            CALIBRANT_INFO = null;
            SYSTEM_INFO = null;
            CALIBRATION_INFO = null;
            LINKAGE_INFO = null;

            GC.Collect();
        }

        /// <summary>
        /// Each settings object is copied through its own Clone, so the result does not share those
        /// parts with this instance; the string arrays and CODE_CUSTOM come from the new instance's
        /// field initializers rather than from this one. The initializer runs after the
        /// parameterless constructor, so the empty objects it creates are replaced at once.
        /// </summary>
        public clsConfigProcess Clone()
        {
            return new clsConfigProcess
            {
                CONFIG_INFO = CONFIG_INFO.Clone(),
                FACILITY_INFO = FACILITY_INFO.Clone(),
                DETECTOR_INFO = DETECTOR_INFO.Clone(),
                CALIBRANT_INFO = CALIBRANT_INFO.Clone(),
                CALIBRATION_INFO = CALIBRATION_INFO.Clone(),
                SYSTEM_INFO = SYSTEM_INFO.Clone(),
                LINKAGE_INFO = LINKAGE_INFO.Clone(),
                ERR_MSG= ERR_MSG
            };
        }
        /// <summary>
        /// Explicit ICloneable implementation: it returns the typed copy as object, so callers
        /// holding the concrete type get clsConfigProcess without a cast.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// The file names are appended directly to the path argument of the load and save methods,
        /// so that argument must be a directory ending in a path separator; without one the name is
        /// glued onto the last folder name.
        /// </summary>
        private const string CONFIG_FILE_NAME = "config.xml";
        private const string DETECTOR_FILE_NAME = "detector.xml";
        private const string CALIBRANT_FILE_NAME = "calibrant.xml";
        private const string SYSTEM_FILE_NAME = "system.xml";
        private const string FACILITY_FILE_NAME = "facility.xml";
        /// <summary>
        /// Placeholder returned by getCalibrantName when no calibrant id matches.
        /// </summary>
        private const string DEF_STR = "---";

        /// <summary>
        /// config.xml 情報クラス
        /// </summary>
        public clsConfig CONFIG_INFO;

        /// <summary>
        /// facility.xml 情報クラス
        /// </summary>
        public clsFacilities FACILITY_INFO; // default new

        /// <summary>
        /// detector.xml 情報クラス
        /// </summary>
        public clsDetectors DETECTOR_INFO;

        /// <summary>
        /// calibrant.xml 情報クラス
        /// </summary>
        public clsCalibrants CALIBRANT_INFO; // default new

        /// <summary>
        /// system.xml 情報クラス
        /// </summary>
        public clsSystemConfig SYSTEM_INFO; // default new

        /// <summary>
        /// calibration.xml 情報クラス
        /// </summary>
        public clsCalibration CALIBRATION_INFO;

        /// <summary>
        /// システム連携情報クラス
        /// </summary>
        public clsLinkageConfig LINKAGE_INFO;

        /// <summary>
        /// 集積計算方法(設定ファイルの順序と同一)
        /// </summary>
        public string[] CONFIG_OUTPUT_TYPE = { "Q [A-1]", "Q [nm-1]", "S [A-1]", "S [nm-1]", "d [A]", "d [nm]", "2Theta [degree]", "r [mm]" };

        /// <summary>
        /// カウンターファイル分割文字
        /// </summary>
        public string[,] COUNTERFILE_SPLIT_CHAR = { { "TAB", "\t" }, { "Comma", "," } };

        /// <summary>
        /// スペル修正情報
        /// </summary>
        private stSpellFix[] CONFIG_SPELLFIX = {
            new stSpellFix {sFileName=CONFIG_FILE_NAME,bTag=true,sFix="img_extension",sMiss="img_extention",},
            new stSpellFix {sFileName=DETECTOR_FILE_NAME,bTag=true,sFix="img_extension",sMiss="img_extention",},
        };

        /// <summary>
        /// 装置種類のカスタム設定文字列
        /// </summary>
        public string CODE_CUSTOM = "99";

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string ERR_MSG = "";

        /// <summary>
        /// Hands out the same fixed name that loadConfig and saveConfig append to their directory
        /// path, so callers can build an identical full path.
        /// </summary>
        public string ConfileName
        {
            get
            {
                return CONFIG_FILE_NAME;
            }
        }

        /// <summary>
        /// 施設情報ファイル名を返します。
        /// </summary>
        public string FacilityName
        {
            get
            {
                return FACILITY_FILE_NAME;
            }
        }

        /// <summary>
        /// 装置情報ファイル名を返します。
        /// </summary>
        public string DetectorFileName
        {
            get
            {
                return DETECTOR_FILE_NAME;
            }
        }

        /// <summary>
        /// calibrant情報ファイル名を返します。
        /// </summary>
        public string CalibrantFileName
        {
            get
            {
                return CALIBRANT_FILE_NAME;
            }
        }

        /// <summary>
        /// system情報ファイル名を返します。
        /// </summary>
        public string SystemFileName
        {
            get
            {
                return SYSTEM_FILE_NAME;
            }
        }

        /// <summary>
        /// ファイル存在チェック
        /// </summary>
        /// <param name="file">ファイル名</param>
        /// <returns>存在フラグ true:あり false:なし</returns>
        private bool chkFileExists(string file)
        {
            // Clearing first keeps an older message from surviving a successful check; on failure
            // the message carries the full path it tried, on its own line.
            ERR_MSG = "";
            if (clsCommonUtil.chkFileExists(file) == false)
            {
                ERR_MSG = "Error: File does not exist.\r\n[" + file + "]";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 装置情報ファイル情報内からファイル情報を取得する。
        /// </summary>
        /// <param name="sEqual">探索名</param>
        /// <param name="emSearch">探索項目</param>
        /// <returns>検索結果(失敗時nothing)</returns>
        public clsFileType getFileType(string sEqual,emFileTypeSearch emSearch)
        {
            // Stays null when nothing matches, which callers such as getImageExtension test for.
            clsFileType ret = null;

            for (int i = 0; i < DETECTOR_INFO.FileType.Count; i++)
            {
                String chk = "";
                switch (emSearch)
                {
                    case emFileTypeSearch.Name:
                        chk = DETECTOR_INFO.FileType[i].Name;
                        break;
                    case emFileTypeSearch.Id:
                        chk = DETECTOR_INFO.FileType[i].Id;
                        break;
                }

                // The comparison is exact and case-sensitive, and the first matching entry wins.
                if (chk.Equals(sEqual))
                {
                    // A clone is returned, so a caller that edits the result does not change
                    // DETECTOR_INFO; compare GetDetectorFileType, which returns the stored entry
                    // itself.
                    ret = DETECTOR_INFO.FileType[i].Clone();
                    break;
                }                
            }
            return ret;
        }

        /// <summary>
        /// 指定したタイプのカテゴリを返します。見つからなかったら、nullを返す
        /// </summary>
        /// <param name="iType"></param>
        /// <returns></returns>
        public clsCategoryItem getCategoryItem(string sCategoryType)
        {
            // Returns the stored category object itself, not a copy, so changes a caller makes to
            // it land directly in CONFIG_INFO.Categories; null means no category has that Type.
            clsCategoryItem ret = null;

            for (int i = 0; i < CONFIG_INFO.Categories.Count; i++)
            {
                if (sCategoryType.Equals(CONFIG_INFO.Categories[i].Type))
                {
                   
                    ret = CONFIG_INFO.Categories[i];
                    break;
                }
            }
            return ret;
        }


        /// <summary>
        /// 指定装置IDの拡張子情報配列を返します。
        /// </summary>
        /// <param name="sFileType"></param>
        /// <param name="emSearch"></param>
        /// <returns></returns>
        public string[] getImageExtension(string sFileType,emFileTypeSearch emSearch)
        {
            // The result is never null: a file type that is not found, or one with an empty
            // extension string, gives an empty array. getImgExtension returns null for an empty
            // string, and the ?? turns that into an empty list.
            List<string> files = new List<string>();
            files.Clear();
            clsFileType ftype = getFileType(sFileType, emSearch);
            if (ftype != null)
            {
                string extension = ftype.ImgExtension;
                // For an ImgExtension of "tif, img" this yields {"tif", "img"}, since
                // getImgExtension splits on commas and trims each part.
                files = new List<String>(getImgExtension(extension) ?? new string[0]);
            }
            return files.ToArray();
        }

        /// <summary>
        /// 画像ファイルの拡張子配列を取得する。
        /// </summary>
        /// <param name="extensions"></param>
        /// <returns></returns>
        public string[] getImgExtension(string extensions)
        {
            // Returns null, not an empty array, when the input is empty, so callers have to test
            // for null. Empty pieces are kept: "a,,b" gives {"a", "", "b"}.
            string[] str = null;
            if (extensions.Length > 0)
            {
                str = extensions.Split(',');
            }
            if (str != null)
            {
                for (int i = 0; i < str.Length; i++)
                {
                    // Trimming removes the blanks around each comma, so "a, b" and "a,b" produce
                    // the same entries.
                    str[i] = str[i].Trim();
                }
            }
            return str;
        }

        /// <summary>
        /// 装置IDから拡張子を返します。
        /// </summary>
        /// <param name="sFileTypeId"></param>
        /// <returns></returns>
        public string getExtensionToFileTypeId(string sFileTypeId)
        {
            // Returns the raw comma-separated extension string of the first file type with this
            // Id, or "" if none matches; getImgExtension turns it into an array.
            String ret = "";
            for (int i=0;i< DETECTOR_INFO.FileType.Count ; i++)
            {
                if (sFileTypeId.Equals(DETECTOR_INFO.FileType[i].Id))
                {
                    ret = DETECTOR_INFO.FileType[i].ImgExtension;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 施設IDから施設情報を返します。
        /// </summary>
        /// <param name="sFacilityId"></param>
        /// <returns></returns>
        public bool getFacilityInfo(string equal ,emFacilitySearch flg, ref clsFacility retFacility)
        {
            // An empty key returns false without searching. On a miss retFacility is left exactly
            // as the caller passed it, so callers must rely on the return value, not on the ref
            // argument. On a hit it receives the stored facility object, not a copy.
            bool ret = false;
            if (equal.Length > 0)
            {
                for (int i = 0; i < FACILITY_INFO.Facility.Count; i++)
                {
                    // 探索キー毎条件探索
                    bool bCheckFlg = false;
                    if (flg == emFacilitySearch.Name)
                    {
                        // The Name, Id and Extension modes all compare exactly; any other mode
                        // leaves the flag false for every entry, so the method returns false.
                        bCheckFlg = equal.Equals(FACILITY_INFO.Facility[i].Name);
                    }
                    else if (flg == emFacilitySearch.Id)
                    {
                        bCheckFlg = equal.Equals(FACILITY_INFO.Facility[i].Id);
                    }
                    else if (flg == emFacilitySearch.Extension)
                    {
                        bCheckFlg = equal.Equals(FACILITY_INFO.Facility[i].Extension);
                    }

                    if (bCheckFlg)
                    {
                        // 一致するデータが発見されたら抜ける
                        retFacility = FACILITY_INFO.Facility[i];
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// カウンターファイルIDから施設IDを取得します。
        /// </summary>
        public string getFacilityIdToCount(string CountId)
        {
            // A counter file id must be exactly four characters, and its first two are taken as
            // the facility id: "0103" gives "01". Any other length gives "", which
            // getCounterFileInfo treats as not found.
            string ret = "";
            if (CountId.Length == 4)
            {
                ret = CountId.Substring(0, 2);
            }
            return ret;
        }

        /// <summary>
        /// カウンターファイルIDから情報を取得します。
        /// </summary>
        /// <param name="sCounterId"></param>
        /// <returns></returns>
        public bool getCounterFileInfo(string sEqual, emCounterFileSearch emSearch, ref clsCounterFile retCounter)
        {
            // Works in two steps. First it finds a facility id, either from the id prefix or by
            // finding the first facility that has a counter file with that name. Then it looks the
            // facility up again by that id and searches its counter files.
            bool bFlg = false;
            String sFid = "";
            clsFacility cFacility = null;
            switch (emSearch)
            {
                case emCounterFileSearch.Id:
                    // For an id search the facility comes only from the prefix; the facility list
                    // is not scanned, so an id whose prefix names no facility is simply not found.
                    sFid = getFacilityIdToCount(sEqual);
                    break;
                case emCounterFileSearch.Name:
                    bool bFacilityFlg = false;
                    for (int i = 0; i < FACILITY_INFO.Facility.Count; i++)
                    {
                        cFacility = FACILITY_INFO.Facility[i];
                        for (int j = 0; j < cFacility.CounterFile.Count; j++)
                        {
                            // Only the first facility that has a counter file with this name is
                            // used, even if later facilities have one with the same name.
                            if (sEqual.Equals(cFacility.CounterFile[j].Name))
                            {
                                bFacilityFlg = true;
                                break;
                            }
                        }
                        if (bFacilityFlg)
                        {
                            sFid = cFacility.Id;
                            break;
                        }
                    }
                    if (!bFacilityFlg)
                    {
                        // When no facility matched, cFacility still holds the last facility
                        // visited, so it is reset; sFid stays "" and the check below skips the
                        // second step.
                        cFacility = null;
                    }
                    break;
            }
            // The && short-circuits, so getFacilityInfo only runs with a non-empty id. It
            // reassigns cFacility only when it finds the facility.
            if (sFid.Length > 0 && getFacilityInfo(sFid, emFacilitySearch.Id, ref cFacility))
            {
                for (int i = 0; i < cFacility.CounterFile.Count; i++)
                {
                    // The search mode chosen above decides whether a counter file entry is matched
                    // by Id or by Name; retCounter receives the stored entry itself.
                    if (emSearch.Equals(emCounterFileSearch.Id))
                    {
                        // Idを検索
                        if (sEqual.Equals(cFacility.CounterFile[i].Id)==false)
                        {
                            continue;
                        }
                        retCounter = cFacility.CounterFile[i];
                        bFlg = true;
                        break;
                    }
                    else if (emSearch.Equals(emCounterFileSearch.Name))
                    {
                        // nameを検索
                        if (sEqual.Equals(cFacility.CounterFile[i].Name))
                        {
                            retCounter = cFacility.CounterFile[i];
                            bFlg = true;
                            break;
                        }
                    }
                }
            }
            return bFlg;
        }

        /// <summary>
        /// 施設IDとカウンター項目名からカウンターファイルIDを取得する。
        /// </summary>
        /// <param name="sFacilityId"></param>
        /// <param name="sColName"></param>
        /// <returns></returns>
        public string getCounterFileId(string sFacilityId, string sColName)
        {
            // Returns "" when either the facility id or the column name is not found; otherwise it
            // returns the Id of the first counter file in that facility whose Name matches
            // exactly.
            String ret = "";
            clsFacility cFacility = null;

            if (getFacilityInfo(sFacilityId, emFacilitySearch.Id, ref cFacility))
            {
                for (int i = 0; i < cFacility.CounterFile.Count; i++)
                {
                    if (sColName.Equals(cFacility.CounterFile[i].Name))
                    {
                        ret = cFacility.CounterFile[i].Id;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 施設IDとカウンター項目名からカウンター情報を取得する。
        /// </summary>
        /// <param name="sFacilityId"></param>
        /// <param name="sColName"></param>
        /// <param name="retCounter"></param>
        /// <returns></returns>
        public bool getCounterFileInfoToColName(string sFacId, string sColName, ref clsCounterFile retCounter)
        {
            bool bRet = false;
            // The placeholder object is replaced by the stored facility when the lookup succeeds;
            // on a miss it is never read, because the loop runs only after a successful lookup.
            clsFacility cFacility = new clsFacility();

            if (getFacilityInfo(sFacId, emFacilitySearch.Id, ref cFacility))
            {
                for (int i = 0; i < cFacility.CounterFile.Count; i++)
                {
                    if (sColName.Equals(cFacility.CounterFile[i].Name))
                    {
                        // The caller receives the stored counter file entry, not a copy;
                        // retCounter is left untouched when nothing matches.
                        retCounter = cFacility.CounterFile[i];
                        bRet = true;
                        break;
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// キャリブラント名を返します。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string getCalibrantName(string id)
        {
            // Starts from "---", so both an empty calibrant list and an unknown id give the
            // placeholder rather than an empty string.
            string ret = DEF_STR;
            if (CALIBRANT_INFO.Calibrant.Count > 0)
            {
                for (int i = 0; i < CALIBRANT_INFO.Calibrant.Count; i++)
                {
                    if (id.Equals(CALIBRANT_INFO.Calibrant[i].Id))
                    {
                        ret = CALIBRANT_INFO.Calibrant[i].Name;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// ファイルタイプIDを渡し、detector.xml内のFileType配列のインデックス番号を返します。
        /// </summary>
        /// <param name="FileType"></param>
        /// <returns></returns>
        public int getFileTypeIdx(string FileType)
        {
            // Returns the position in DETECTOR_INFO.FileType, or -1. The position holds only until
            // sortFileType or a reload changes the list.
            int index = -1;

            for (int i = 0; i < DETECTOR_INFO.FileType.Count; i++)
            {
                if (FileType.Equals(DETECTOR_INFO.FileType[i].Id))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// 装置タイプIDを渡し、detector.xml内のDetectorType配列のインデックス番号を返します。
        /// 詳細描画は、FileTypeのIdが必要です。
        /// </summary>
        /// <param name="DecType"></param>
        /// <returns></returns>
        public int getDetectorTypeIdx(string DecType)
        {
            // The first two characters are taken as the file type id, so an id shorter than two
            // characters throws ArgumentOutOfRangeException. The result is a position inside that
            // file type's DetectorType list, not a global one, and is meaningful only together
            // with the file type's own index.
            int index = -1;
            string sFileType = DecType.Substring(0, 2);
            for (int i = 0; i < DETECTOR_INFO.FileType.Count; i++)
            {
                if (sFileType.Equals(DETECTOR_INFO.FileType[i].Id))
                {
                    for (int j = 0; j < DETECTOR_INFO.FileType[i].DetectorType.Count; j++)
                    {
                        if (DecType.Equals(DETECTOR_INFO.FileType[i].DetectorType[j].Id))
                        {
                            index = j;
                            break;
                        }
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// ファイルタイプと幅、高さを渡して
        /// detector.xml内のDetectorType配列のインデックス番号を返します。
        /// </summary>
        /// <param name="DecType"></param>
        /// <returns></returns>
        public int getDetectorTypeIdx(string sFileType,long lWidth, long lHeight)
        {
            // Picks the first detector type in the given file type whose pixel size matches
            // exactly. For example, with 1024x1024 at position 0 and 2048x2048 at position 1,
            // passing 2048 and 2048 returns 1; -1 means no match.
            int index = -1;
            for (int i = 0; i < DETECTOR_INFO.FileType.Count; i++)
            {
                if (sFileType.Equals(DETECTOR_INFO.FileType[i].Id))
                {
                    for (int j = 0; j < DETECTOR_INFO.FileType[i].DetectorType.Count; j++)
                    {
                        if (DETECTOR_INFO.FileType[i].DetectorType[j].Width == lWidth
                            && DETECTOR_INFO.FileType[i].DetectorType[j].Height == lHeight)
                        {
                            index = j;
                            break;
                        }
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// ファイルIDと装置IDから装置種類IDを返す。
        /// </summary>
        /// <param name="FileId"></param>
        /// <param name="DetecId"></param>
        /// <returns></returns>
        public string getDetectorTypeId(int FileId, int DetecId)
        {
            // Both arguments are list positions, for example from getFileTypeIdx and
            // getDetectorTypeIdx, and they are not range-checked: out-of-range values throw from
            // the List indexer. The stored Id is then cut down to its last two characters.
            String sType = DETECTOR_INFO.FileType[FileId].DetectorType[DetecId].Id;
            return getDetectorTypeId(sType);
        }

        /// <summary>
        /// ファイルIDと装置IDから装置種類IDを返す。
        /// </summary>
        /// <param name="sType"></param>
        /// <returns></returns>
        public string getDetectorTypeId(string type)
        {
            // Keeps the last two characters: "0103" gives "03". A string shorter than two
            // characters throws ArgumentOutOfRangeException.
            return type.Substring(type.Length - 2);
        }

        /// <summary>
        /// 装置種類がカスタム設定かどうかチェックする。
        /// </summary>
        /// <param name="type"></param>
        /// <returns>true:カスタム</returns>
        public Boolean checkDetectorTypeCustom(string type)
        {
            // Compares the two-character suffix with CODE_CUSTOM. With the default "99", "0199" is
            // custom and "0103" is not.
            Boolean flg = false;
            String sDid = getDetectorTypeId(type);
            if (CODE_CUSTOM.Equals(sDid))
            {
                flg = true;
            }
            return flg;
        }

        /// <summary>
        /// 装置種類からファイルＩＤを取得する。
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public string getFileTypeIdToDetectorType(string type)
        {
            // The counterpart of getDetectorTypeId: "0103" gives "01", which is then used to look
            // up the owning file type.
            return type.Substring(0, 2);
        }

        /// <summary>
        /// 装置情報ファイル情報内から装置情報を取得する。
        /// </summary>
        /// <param name="sEqual"></param>
        /// <param name="emSearch"></param>
        /// <returns></returns>
        public clsFileType GetDetectorFileType(string obj,emDetectorTypeSearch emSearch)
        {
            // Finds the first file type whose Id or Name matches exactly and returns the stored
            // object, not a clone, so edits to the result change DETECTOR_INFO directly.
            clsFileType ret = null;
            int iIndex = -1;
            for (int i = 0; i < DETECTOR_INFO.FileType.Count; i++)
            {
                bool eqFlg = false;
                switch (emSearch)
                {
                    case emDetectorTypeSearch.Id:
                        if (obj.Equals(DETECTOR_INFO.FileType[i].Id))
                        {
                            iIndex = i;
                            eqFlg = true;
                        }
                        break;
                    case emDetectorTypeSearch.Name:
                        if (obj.Equals(DETECTOR_INFO.FileType[i].Name))
                        {
                            iIndex = i;
                            eqFlg = true;
                        }
                        break;
                }
                if (eqFlg)
                {
                    break;
                }
            }
            // iIndex stays -1 unless a match set it, so this range check is what turns "not found"
            // into a null result.
            if (iIndex >= 0 && iIndex < DETECTOR_INFO.FileType.Count)
            {
                ret = DETECTOR_INFO.FileType[iIndex];
            }

            return ret;
        }

        /// <summary>
        /// IDから装置情報を取得する
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public clsDetectorType getDetectorType(string type)
        {
            // Splits a combined id into its prefix and suffix and lets the two-argument overload
            // join them again. For "0103", file type "01" is searched for a detector type with Id
            // "0103".
            String sFid = getFileTypeIdToDetectorType(type);
            String sDid = getDetectorTypeId(type);
            return getDetectorType(sFid, sDid);
        }

        /// <summary>
        /// 装置情報から装置情報を取得する。
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="DetecId"></param>
        /// <returns></returns>
        public clsDetectorType getDetectorType(string fileId, string DetecId)
        {
            // Only the first file type whose Id equals fileId is searched. The detector type's Id
            // must equal the prefix and suffix joined together, and a clone is returned so the
            // caller cannot change DETECTOR_INFO through it.
            clsDetectorType ret = null;
            for (int i = 0; i < DETECTOR_INFO.FileType.Count; i++)
            {
                if (fileId.Equals(DETECTOR_INFO.FileType[i].Id))
                {
                    for (int j = 0; j < DETECTOR_INFO.FileType[i].DetectorType.Count; j++)
                    {
                        if ((fileId + DetecId).Equals(DETECTOR_INFO.FileType[i].DetectorType[j].Id))
                        {
                           
                            ret = DETECTOR_INFO.FileType[i].DetectorType[j].Clone();
                            break;
                        }
                    }
                    // This leaves the outer loop after the first matching file type whether or not
                    // a detector type was found in it, so later file types with the same Id are
                    // never examined.
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 個別集積出力フラグ取得
        /// </summary>
        /// <param name="process"></param>
        public bool getPrcIndiv(int process)
        {
            // Tests bit value 1 of the process flags: 1 and 3 give true, 0 and 2 give false.
            // getPrcAverage tests bit value 2 of the same number, so both outputs can be on
            // together.
            bool ret = false;
            if ((process & 1) > 0)
            {
                // 個別集積出力
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// 総括集積出力フラグ取得
        /// </summary>
        /// <param name="process"></param>
        public bool getPrcAverage(int process)
        {
            // Bit value 2: process 2 or 3 gives true, 0 or 1 gives false.
            bool ret = false;
            if ((process & 2) > 0)
            {
                // 総括集積出力
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// 指定の集積計算タイプを返します。
        /// </summary>
        /// <param name="emtype"></param>
        /// <returns></returns>
        public string getOutputType(emOutputType emtype)
        {
            // The enum's integer value is used directly as an index into CONFIG_OUTPUT_TYPE, so
            // the array order and the enum numbering must stay aligned. None and values at or past
            // the array length return "Unkown".
            string ret = "Unkown";
            // 0:None 除外
            if (emtype != emOutputType.None 
                && ((int)emtype) < CONFIG_OUTPUT_TYPE.Count())
            {
                ret = CONFIG_OUTPUT_TYPE[(int)emtype];

            }
            return ret;
        }

        /// <summary>
        /// 指定の集積計算タイプを返します。
        /// </summary>
        /// <param name="emtype"></param>
        /// <returns></returns>
        public emOutputType getOutputTypeToString(string sOutput)
        {
            emOutputType ret = emOutputType.None;
            // An exact, case-sensitive match against the display strings. Any string not in the
            // array maps to emOutputType.None, and a match is cast back to the enum by its array
            // position.
            int iPos = Array.IndexOf(CONFIG_OUTPUT_TYPE, sOutput);
            if (iPos >= 0)
            {
                ret = (emOutputType)iPos;
            }
            return ret;
        }
        /// <summary>
        /// 設定タイプチェック
        /// </summary>
        /// <param name="iTarget"></param>
        /// <param name="emType"></param>
        /// <returns></returns>
        public bool checkSettingType(int iTarget, emSettingType emType)
        {
            // A bitmask test. If a setting type had the value 4, iTarget 5 (binary 101) would give
            // true and iTarget 2 (binary 010) false. Any overlapping bit counts, so combined flags
            // in emType match when either bit is set.
            bool ret = false;
            if ((iTarget & (int)emType) > 0)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// カウンターファイル分割文字を返します。
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Char getCountFileSplitChar(int type)
        {
            // The argument is a row of COUNTERFILE_SPLIT_CHAR: 0 is tab and 1 is comma. Other
            // values throw IndexOutOfRangeException, and Convert.ToChar needs the stored string to
            // be exactly one character.
            return Convert.ToChar(COUNTERFILE_SPLIT_CHAR[type, 1]);
        }

        /// <summary>
        /// 指定したIdから分割名と文字列を返します。
        /// </summary>
        /// <param name="id"></param>
        /// <param name="retName"></param>
        /// <param name="retSplit"></param>
        /// <returns></returns>
        public bool getCountFileSplit(int id, ref string retName, ref Char retSplit)
        {
            // The outputs are reset first, but the method never returns false: an id outside the
            // table throws IndexOutOfRangeException instead.
            retName = "";
            retSplit = '\0';
            retName = COUNTERFILE_SPLIT_CHAR[id, 0];
            retSplit = Convert.ToChar(COUNTERFILE_SPLIT_CHAR[id, 1]);
            return true;
        }
        /// <summary>
        /// 共通情報取得
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool loadConfig(string path)
        {
            // Reads directory + "config.xml". A missing file returns false with ERR_MSG set by
            // chkFileExists. A read or XML error also returns false and leaves the previous
            // CONFIG_INFO in place, because the field is assigned only after Deserialize succeeds.
            bool bRet = false;
            FileStream fs = null;
            string file = path + CONFIG_FILE_NAME;
            if (chkFileExists(file) == false)
            {
                return bRet;
            }
            try
            {
                //<Read>************:
                fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // FileShare.ReadWrite lets the file be opened even while another process holds it
                // open for writing.
                XmlSerializer serializer = new XmlSerializer(typeof(clsConfig));
                CONFIG_INFO = (clsConfig)serializer.Deserialize(fs);
                bRet = true;
            }
            catch (Exception ex)
            {
                ERR_MSG = ex.Message;
            }
            finally
            {
                // The stream is closed on both the success and the failure paths, so the file is
                // not left locked after a deserialization error.
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// 共通情報書込み
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool saveConfig(string path)
        {
            // Overwrites directory + "config.xml" as UTF-8 without a byte-order mark. The writer
            // is created inside the try, so a missing directory or locked file turns into false
            // plus ERR_MSG. ERR_MSG is only written on failure, so read it only after a false
            // return.
            bool bRet = false;
            XmlSerializer serializer = null;
            StreamWriter sw = null;
            try
            {
                //<Save>************:
                serializer = new XmlSerializer(typeof(clsConfig));
                // Passing false as the second argument truncates any existing file rather than
                // appending to it; the UTF8Encoding(false) suppresses the byte-order mark.
                sw = new StreamWriter(path + CONFIG_FILE_NAME, false, new UTF8Encoding(false));
                //シリアル化し XML ファイルに保存します
                serializer.Serialize(sw, CONFIG_INFO);
                bRet = true;
            }
            catch (Exception ex)
            {
                ERR_MSG = ex.Message;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                    sw = null;
                }
                if (serializer != null)
                {
                    serializer = null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// 装置情報情報取得
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool loadDetector(string path)
        {
            // Same read pattern as loadConfig, for directory + "detector.xml"; DETECTOR_INFO is
            // replaced only when deserialization succeeds.
            bool bRet = false;
            FileStream fs = null;
            string file = path + DETECTOR_FILE_NAME;
            if (chkFileExists(file) == false)
            {
                return bRet;
            }
            try
            {
                //<Read>************:
                fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                XmlSerializer serializer = new XmlSerializer(typeof(clsDetectors));
                DETECTOR_INFO = (clsDetectors)serializer.Deserialize(fs);
                bRet = true;
            }
            catch (Exception ex)
            {
                ERR_MSG = ex.Message;
            }
            finally
            {
                if(fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// 装置情報情報書込み
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool saveDetector(string path)
        {
            // Writes directory + "detector.xml" as UTF-8 without a byte-order mark.
            bool bRet = false;
            XmlSerializer serializer = new XmlSerializer(typeof(clsDetectors));
            // The writer is opened before the try block, so a failure to create the file reaches
            // the caller as an exception; only serialization errors become a false return with
            // ERR_MSG set.
            StreamWriter sw = new StreamWriter(path + DETECTOR_FILE_NAME, false, new UTF8Encoding(false));
            try
            {
                //<Save>************:
                //シリアル化し XML ファイルに保存します
                serializer.Serialize(sw, DETECTOR_INFO);
                bRet = true;
            }
            catch (Exception ex)
            {
                ERR_MSG = ex.Message;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                    sw = null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// 施設情報情報取得
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool loadFacility(string path)
        {
            // Same read pattern as loadConfig, for directory + "facility.xml". All facility and
            // counter file lookups read the object this replaces.
            bool bRet = false;
            FileStream fs = null;
            string file = path + FACILITY_FILE_NAME;
            if (chkFileExists(file) == false)
            {
                return bRet;
            }
            try
            {
                //<Read>************:
                fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                XmlSerializer serializer = new XmlSerializer(typeof(clsFacilities));
                FACILITY_INFO = (clsFacilities)serializer.Deserialize(fs);
                bRet = true;
            }
            catch (Exception ex)
            {
                ERR_MSG = ex.Message;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// 施設情報情報書込み
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool saveFacility(string path)
        {
            // Writes directory + "facility.xml". As with saveDetector, the writer is opened
            // outside the try, so an open failure throws instead of returning false.
            bool bRet = false;
            XmlSerializer serializer = new XmlSerializer(typeof(clsFacilities));
            StreamWriter sw = new StreamWriter(path + FACILITY_FILE_NAME, false, new UTF8Encoding(false));
            try
            {
                //<Save>************:
                //シリアル化し XML ファイルに保存します
                serializer.Serialize(sw, FACILITY_INFO);
                bRet = true;
            }
            catch (Exception ex)
            {
                ERR_MSG = ex.Message;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                    sw = null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// システム情報ファイル読み込み
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool loadSystem(string path)
        {
            // Same read pattern as loadConfig, for directory + "system.xml"; SYSTEM_INFO keeps its
            // previous value on any failure.
            bool bRet = false;
            FileStream fs = null;
            string file = path + SYSTEM_FILE_NAME;
            if (chkFileExists(file) == false)
            {
                return bRet;
            }
            try
            {
                //<Read>************:
                fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                XmlSerializer serializer = new XmlSerializer(typeof(clsSystemConfig));
                SYSTEM_INFO = (clsSystemConfig)serializer.Deserialize(fs);
                bRet = true;
            }
            catch (Exception ex)
            {
                ERR_MSG = ex.Message;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// システム情報ファイル書込み
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool saveSystem(string path)
        {
            // Same write pattern as saveConfig: both the serializer and the writer are created
            // inside the try, so every failure becomes false plus ERR_MSG.
            bool bRet = false;
            XmlSerializer serializer = null;
            StreamWriter sw = null;
            try
            {
                //<Save>************:
                serializer = new XmlSerializer(typeof(clsSystemConfig));
                sw = new StreamWriter(path + SYSTEM_FILE_NAME, false, new UTF8Encoding(false));
                //シリアル化し XML ファイルに保存します
                serializer.Serialize(sw, SYSTEM_INFO);
                bRet = true;
            }
            catch (Exception ex)
            {
                ERR_MSG = ex.Message;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                    sw = null;
                }
                if (serializer != null)
                {
                    serializer = null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// スペル修正処理
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public bool fixSpell(String sPath)
        {
            // For each CONFIG_SPELLFIX entry, it reads the file as Shift_JIS text, replaces the
            // misspelled element name, and writes the file back as UTF-8 without a byte-order
            // mark. A missing file or an exception marks the result false and moves on to the next
            // entry, so one bad file does not stop the others.
            bool bRet = true;
            ERR_MSG = "";
            // With no entries the method does nothing and reports success.
            if (CONFIG_SPELLFIX.Length > 0)
            {
                StreamReader sReader = null;
                StreamWriter sWriter = null;
                for (int i = 0; i < CONFIG_SPELLFIX.Length; i++)
                {
                    // sPath is joined straight to the file name, so it needs a trailing separator
                    // just like the load methods.
                    string file = sPath + CONFIG_SPELLFIX[i].sFileName;
                    try
                    {
                        //ファイル存在チェック
                        if (chkFileExists(file) == false)
                        {
                            bRet = false;
                            continue;
                        }
                        //「config.xml」ファイルを読み込み、開く
                        sReader = new StreamReader(file, Encoding.GetEncoding("Shift_JIS"));
                        //ファイルの内容をすべて読み込む
                        String sText = sReader.ReadToEnd();
                        // The reader is closed and cleared before any writing, so the same file
                        // can be reopened for overwrite below; the finally block then has nothing
                        // left to close on the normal path.
                        sReader.Close();
                        sReader = null;

                        String sMiss = CONFIG_SPELLFIX[i].sMiss;
                        if (CONFIG_SPELLFIX[i].bTag)
                        {
                            // Prefixing "<" confines the match to element names, so the same word
                            // in text content or attribute values is not touched:
                            // "<img_extention>" becomes "<img_extension>".
                            sMiss = "<" + sMiss;
                        }
                        //修正対象文字入っていたら
                        if (sText.IndexOf(sMiss) > 0)
                        {
                            String sFix = CONFIG_SPELLFIX[i].sFix;
                            if (CONFIG_SPELLFIX[i].bTag)
                            {
                                sFix = "<" + sFix;
                            }
                            sText = sText.Replace(sMiss, sFix);
                            if (CONFIG_SPELLFIX[i].bTag)
                            {
                                // Closing tags start with "</", which the "<"-prefixed search
                                // above does not match, so they need this second replacement:
                                // "</img_extention>" becomes "</img_extension>".
                                sText = sText.Replace("</" + CONFIG_SPELLFIX[i].sMiss, "</" + CONFIG_SPELLFIX[i].sFix);
                            }
                            //読み込んだ文字列を「config.xml」ファイルに書き込む
                            sWriter = new StreamWriter(file, false, new UTF8Encoding(false));
                            sWriter.Write(sText);
                            sWriter.Close();
                            sWriter = null;
                        }
                        continue;
                    }
                    catch (Exception e)
                    {
                        // Messages are appended one per line so several failing files can be
                        // reported together.
                        ERR_MSG += "- " + e.Message + "\r\n";
                        bRet = false;
                        continue;
                    }
                    finally
                    {
                        //ファイルを閉じる
                        if (sReader != null)
                        {
                            // Reached when an exception interrupted reading or writing; closing
                            // here releases the file handle before the next entry is processed.
                            sReader.Close();
                            sReader = null;
                        }
                        if (sWriter != null)
                        {
                            sWriter.Close();
                            sWriter = null;
                        }
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// calibrant情報情報読込み
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool loadCalibrant(string path)
        {
            // Same read pattern as loadConfig, for directory + "calibrant.xml"; getCalibrantName
            // and sortCalibrant work on the object this replaces.
            bool bRet = false;
            FileStream fs = null;
            String file = path + CALIBRANT_FILE_NAME;

            //<Read>************:
            if (chkFileExists(file) == false)
            {
                return bRet;
            }

            try
            {
                fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                XmlSerializer serializer = new XmlSerializer(typeof(clsCalibrants));
                CALIBRANT_INFO = (clsCalibrants)serializer.Deserialize(fs);
                bRet = true;
            }
            catch (Exception ex)
            {
                ERR_MSG = ex.Message;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// calibrant情報情報書込み
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool saveCalibrant(string path)
        {
            // Writes directory + "calibrant.xml"; the writer is opened outside the try, so a
            // failure to create the file throws rather than returning false.
            bool bRet = false;

            XmlSerializer serializer = new XmlSerializer(typeof(clsCalibrants));
            StreamWriter sw = new StreamWriter(path + CALIBRANT_FILE_NAME, false, new UTF8Encoding(false));
            
            try
            {
                //<Save>************:
                //シリアル化し XML ファイルに保存します
                serializer.Serialize(sw, CALIBRANT_INFO);
                bRet = true;
            }
            catch (Exception ex)
            {
                ERR_MSG = ex.Message;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                    sw = null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// calibrant.xmlの項目をIdで整列する。
        /// </summary>
        public void sortCalibrant()
        {
            // Sorts in place by the numeric value of Id, so "2" comes before "10", where a string
            // sort would put "10" first. A non-numeric Id throws FormatException from int.Parse.
            // List.Sort is not stable, so entries with equal ids may swap places.
            CALIBRANT_INFO.Calibrant.Sort(CompareCalibrantByID);
        }

        /// <summary>
        /// calibrantをIdで比較する。
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static int CompareCalibrantByID(clsCalibrantItem a, clsCalibrantItem b)
        {
            // Returns a negative value when a sorts first, zero when the ids are equal and a
            // positive value otherwise: ids "3" and "7" give -4.
            return int.Parse(a.Id) - int.Parse(b.Id);
        }
        /// <summary>
        /// detector.xmlのFileTypeをIdで整列する。
        /// </summary>
        public void sortFileType()
        {
            // Reorders DETECTOR_INFO.FileType in place, so indices obtained earlier from
            // getFileTypeIdx no longer point at the same entries.
            DETECTOR_INFO.FileType.Sort(CompareFileTypeByID);
        }

        /// <summary>
        /// FileTypeをIdで比較する。
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static int CompareFileTypeByID(clsFileType a, clsFileType b)
        {
            return int.Parse(a.Id) - int.Parse(b.Id);
        }

        /// <summary>
        /// detectorTypeを整列する。
        /// </summary>
        /// <param name="idx">fileTypeインデックス</param>
        public void sortDetectorType(int idx)
        {
            // idx is a position in DETECTOR_INFO.FileType, for example from getFileTypeIdx; -1 or
            // any other out-of-range value throws ArgumentOutOfRangeException.
            DETECTOR_INFO.FileType[idx].DetectorType.Sort(CompareDetectorTypeByID);
        }

        /// <summary>
        /// DetectorTypeをIdで比較する。
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static int CompareDetectorTypeByID(clsDetectorType a, clsDetectorType b)
        {
            // Detector type ids are parsed whole, so "0103" compares as 103 and "0110" as 110.
            // Within one file type all ids share the same prefix, so the order follows the
            // two-digit suffix.
            return int.Parse(a.Id) - int.Parse(b.Id);
        }

        /// <summary>
        /// calibration設定ファイル読込み
        /// </summary>
        /// <param name="info"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool loadCalibration(string file)
        {
            // Unlike the other load methods, this one takes a complete file path, not a directory,
            // and no fixed file name is appended.
            bool bRet = false;
            FileStream fs = null;

            //<Read>************:
            if (chkFileExists(file) == false)
            {
                return bRet;
            }

            try
            {
                fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                XmlSerializer serializer = new XmlSerializer(typeof(clsCalibration));
                CALIBRATION_INFO = (clsCalibration)serializer.Deserialize(fs);
                bRet = true;
            }
            catch (Exception ex)
            {
                ERR_MSG = ex.Message;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// calibration設定ファイル書込み
        /// </summary>
        /// <param name="info"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool saveCalibration(string file)
        {
            // Takes a complete file path, like loadCalibration. The writer is opened before the
            // try, so a failure to create the file throws to the caller.
            bool bRet = false;
            XmlSerializer serializer = new XmlSerializer(typeof(clsCalibration));
            StreamWriter sw = new StreamWriter(file, false, new UTF8Encoding(false));
            try
            {
                //<Save>************:
                //シリアル化し XML ファイルに保存します
                serializer.Serialize(sw, CALIBRATION_INFO);
                bRet = true;
            }
            catch (Exception ex)
            {
                ERR_MSG = ex.Message;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                    sw = null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Configクラスにcalibration情報をコピーする。
        /// </summary>
        public void setConfCali()
        {
            // The calibration values are copied onto a clone, and CONFIG_INFO is then replaced by
            // a new clsConfig built from that clone. References to the old CONFIG_INFO, or to
            // objects reached through it such as categories from getCategoryItem, no longer follow
            // later changes.
            clsConfig cConfig = CONFIG_INFO.Clone();

            cConfig.WaveLength = CALIBRATION_INFO.WaveLength;
            cConfig.Distance = CALIBRATION_INFO.Distance;
            // The Calibrant and Center values are assigned as they are; whether they are shared
            // with CALIBRATION_INFO depends on their types, which this class does not copy.
            cConfig.Calibrant = CALIBRATION_INFO.Calibrant;
            cConfig.Center = CALIBRATION_INFO.Center;
            cConfig.SlopeH = CALIBRATION_INFO.SlopeH;
            cConfig.SlopeV = CALIBRATION_INFO.SlopeV;
            CONFIG_INFO = new clsConfig(cConfig);
        }

        /// <summary>
        /// Configクラスに強度補正情報をコピーする。
        /// </summary>
        public void setConversionFactorInfo(int iConversionFactorType, double dConversionFactor)
        {
            // Unlike setConfCali, this writes into the existing CONFIG_INFO object, so anyone
            // holding a reference to it sees the new values.
            this.CONFIG_INFO.ConversionFactorType = iConversionFactorType;
            this.CONFIG_INFO.ConversionFactor = dConversionFactor;
        }
        /// <summary>
        /// カウンターファイル情報定義を追加します。
        /// </summary>
        /// <param name="strFile"></param>
        public void setCounterFile(String[] arrCounterFile)
        {
            // Replaces the whole counter file list with the given files in their given order; an
            // empty array leaves an empty list.
            if (this.CONFIG_INFO.CounterFiles == null)
            {
                CONFIG_INFO.CounterFiles = new List<clsCounterFileItem>();
            }
            this.CONFIG_INFO.CounterFiles.Clear();
            for (int i=0;i< arrCounterFile.Length; i++)
            {

                clsCounterFileItem info = new clsCounterFileItem();
                // Numbers are 1-based and padded to at least two digits: the first file is "01",
                // the tenth "10", and a hundredth would be "100".
                info.No= String.Format("{0:00}", (i+1));
                info.File = arrCounterFile[i];
                this.CONFIG_INFO.CounterFiles.Add(info);
            }
        }

        /// <summary>
        /// categoryの格納データを追加する。
        /// </summary>
        /// <param name="cItem"></param>
        /// <param name="Type"></param>
        public void setCategoryDataItem(clsCategoryItem cItem)
        {
            // Inserts or replaces by Type. A new Type is appended at the end, and an existing one
            // is replaced at its current position, so the list order stays the same. The caller's
            // object is stored as it is, not copied.
            if (this.CONFIG_INFO.Categories == null)
            {
                CONFIG_INFO.Categories = new List<clsCategoryItem>();
            }

            // 存在探索
            int position = -1;
            for (int i=0; i < CONFIG_INFO.Categories.Count; i++)
            {
                // If the list holds A, B, C and cItem.Type is B, position becomes 1, and the item
                // replaces the B entry there.
                if (cItem.Type.Equals( CONFIG_INFO.Categories[i].Type ))
                {
                    position = i;
                    break;
                }
            }

            if(position < 0)
            {
                // いなかったら追加
                this.CONFIG_INFO.Categories.Add(cItem);
            }
            else
            {
                // いたら置き換え
                this.CONFIG_INFO.Categories.RemoveAt(position);
                this.CONFIG_INFO.Categories.Insert(position, cItem);
            }
        }

        /// <summary>
        /// 施設情報の列項目情報を変更する。
        /// </summary>
        /// <param name="sFacilityName"></param>
        /// <param name="cmbCol0"></param>
        /// <param name="cmbCol1"></param>
        public Boolean setFacilityColInfo(string sFacilityName, string sCol0Name, string sCol1Name)
        {

            // Resolves a facility name and two counter column names to ids and writes all three
            // into CONFIG_INFO only if every lookup succeeds. On any miss it returns false and
            // leaves the configuration unchanged.
            bool flg = true;
            String sFacilityId = "";
            String sCounter0 = "";
            String sCounter1 = "";

            clsFacility cFacility = new clsFacility();
            if (getFacilityInfo(sFacilityName, emFacilitySearch.Name, ref cFacility))
            {
                sFacilityId = cFacility.Id;

                clsCounterFile cCounter = null;
                // Each column is resolved within the chosen facility only, so a name that exists
                // only in another facility counts as not found.
                if (getCounterFileInfoToColName(sFacilityId, sCol0Name, ref cCounter))
                {
                    sCounter0 = cCounter.Id;
                }
                else
                {
                    flg = false;
                }

                // Reset before the second lookup, because getCounterFileInfoToColName leaves the
                // ref argument unchanged on a miss and the first result would otherwise remain.
                cCounter = null;
                if (getCounterFileInfoToColName(sFacilityId, sCol1Name, ref cCounter))
                {
                    sCounter1 = cCounter.Id;
                }
                else
                {
                    flg = false;
                }
            }
            else
            {
                flg = false;
            }

            if (flg)
            {
                //設定反映
                CONFIG_INFO.FacilityId = sFacilityId;
                CONFIG_INFO.Col0 = sCounter0;
                CONFIG_INFO.Col1 = sCounter1;
            }
            return flg;
        }

        /// <summary>
        /// 装置情報リストから検索し、見つかったら
        /// 指定のインデックス番号を返す。無かったら-1を返す。
        /// 大文字小文字判定含む
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="emSearch"></param>
        /// <param name="arrDetectorType"></param>
        /// <returns></returns>
        public int indexOfDetectorType(string obj, emDetectorTypeSearch emSearch, clsDetectorType[] arrDetectorType)
        {
            // Searches an array the caller supplies rather than the loaded settings, so it also
            // works on lists being edited; it returns the first exact, case-sensitive match or -1.
            int ret = -1;
            for( int i=0; i< arrDetectorType.Length; i++)
            {
               
                bool eqFlg = false;
                switch (emSearch)
                {
                    case emDetectorTypeSearch.Id:
                        if (obj.Equals(arrDetectorType[i].Id))
                        {
                            eqFlg = true;
                        }
                        break;
                    case emDetectorTypeSearch.Name:
                        if (obj.Equals(arrDetectorType[i].Name))
                        {
                            eqFlg = true;
                        }
                        break;
                }

                if (eqFlg)
                {
                    ret = i; 
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// カウンターファイルリストから検索し、見つかったら
        /// 指定のインデックス番号を返す。無かったら-1を返す。
        /// 大文字小文字判定含む
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="emSearch"></param>
        /// <param name="arrCounterFile"></param>
        /// <returns></returns>
        public int indexOfCounterFile(string obj, emCounterFileSearch emSearch, clsCounterFile[] arrCounterFile)
        {
            // Same search as indexOfDetectorType, over a caller-supplied counter file array, by Id
            // or by Name.
            int ret = -1;
            for (int i = 0; i < arrCounterFile.Length; i++)
            {

                bool eqFlg = false;
                switch (emSearch)
                {
                    case emCounterFileSearch.Id:
                        if (obj.Equals(arrCounterFile[i].Id))
                        {
                            eqFlg = true;
                        }
                        break;
                    case emCounterFileSearch.Name:
                        if (obj.Equals(arrCounterFile[i].Name))
                        {
                            eqFlg = true;
                        }
                        break;
                }

                if (eqFlg)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// キャリブラントリストから検索し、見つかったら
        /// 指定のインデックス番号を返す。無かったら-1を返す。
        /// 大文字小文字判定含む
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="emSearch"></param>
        /// <param name="arrCalibrantInfo"></param>
        /// <returns></returns>
        public int indexOfCalibrantItem(Object obj, emCalibrantItemSearch emSearch,clsCalibrantItem[] arrCalibrantInfo)
        {
            // obj must be a string for the Id and Name modes and a boxed double for the D mode;
            // anything else throws InvalidCastException. Double.Equals compares exactly, so a D
            // value that differs only in its last digit does not match.
            int ret = -1;
            for (int i = 0; i < arrCalibrantInfo.Length; i++)
            {

                bool eqFlg = false;
                switch (emSearch)
                {
                    case emCalibrantItemSearch.Id:
                        if (((string)obj).Equals(arrCalibrantInfo[i].Id))
                        {
                            eqFlg = true;
                        }
                        break;
                    case emCalibrantItemSearch.D:
                        if (((Double)obj).Equals(arrCalibrantInfo[i].D))
                        {
                            eqFlg = true;
                        }
                        break;
                    case emCalibrantItemSearch.Name:
                        if (((string)obj).Equals(arrCalibrantInfo[i].Name))
                        {
                            eqFlg = true;
                        }
                        break;
                }

                if (eqFlg)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 施設情報リストから検索し、見つかったら
        /// 指定のインデックス番号を返す。無かったら-1を返す。
        /// 大文字小文字判定含む
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="emSearch"></param>
        /// <param name="arrFacility"></param>
        /// <returns></returns>
        public int indexOfFacility(string obj, emFacilitySearch emSearch, clsFacility[] arrFacility)
        {
            // Only the Id and Name modes are handled here; emFacilitySearch.Extension, which
            // getFacilityInfo supports, never sets the flag and always gives -1.
            int ret = -1;
            for (int i = 0; i < arrFacility.Length; i++)
            {

                bool eqFlg = false;
                switch (emSearch)
                {
                    case emFacilitySearch.Id:
                        if (obj.Equals(arrFacility[i].Id))
                        {
                            eqFlg = true;
                        }
                        break;
                    case emFacilitySearch.Name:
                        if (obj.Equals(arrFacility[i].Name))
                        {
                            eqFlg = true;
                        }
                        break;
                }

                if (eqFlg)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 施設情報リストから検索し、見つかったら
        /// 指定のインデックス番号を返す。無かったら-1を返す。
        /// 大文字小文字判定含む
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="emSearch"></param>
        /// <param name="arrFacility"></param>
        /// <returns></returns>
        public int indexOfFileType(string obj, emFileTypeSearch emSearch, clsFileType[] arrFileType)
        {
            // Same search over a caller-supplied file type array, by Id or by Name, returning the
            // first exact match or -1.
            int ret = -1;
            for (int i = 0; i < arrFileType.Length; i++)
            {

                bool eqFlg = false;
                switch (emSearch)
                {
                    case emFileTypeSearch.Id:
                        if (obj.Equals(arrFileType[i].Id))
                        {
                            eqFlg = true;
                        }
                        break;
                    case emFileTypeSearch.Name:
                        if (obj.Equals(arrFileType[i].Name))
                        {
                            eqFlg = true;
                        }
                        break;
                }

                if (eqFlg)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// エラーメッセージを取得する。
        /// </summary>
        /// <returns></returns>
        public string getErrMsg()
        {
            // Returns the most recent error text. Load methods clear it only through
            // chkFileExists, and save methods do not clear it, so it is meaningful only right
            // after a call that returned false.
            return ERR_MSG;
        }
    }
}
