/*
 * Updates a CodeMeter protect key (CM-Stick) by applying remote-update files that end in the
 * update extension. The files come from a configured folder, a zip or update file the user picks,
 * or a zip downloaded for the attached key's serial number. Form1_Load reads the settings file
 * next to the executable, checks the runtime and the attached key, and then does one of three
 * things: runs the folder update, triggers the download button, or waits for a button press. The
 * update paths lead to UpdateCall. It has MakeList copy the files to a temp work folder and build
 * mCmList sorted by update counter, has UpdateLoop apply that list, and shows a summary. The key
 * handle hCmse from CmConnectCheck is shared by all later CodeMeter calls and released when the
 * form closes; progress is logged to a file in the temp folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using CodeMeter;


namespace CmUpdate
{
    public partial class Form1 : Form
    {
        #region "定数定義"
        //--------------------------
        // 定数定義                             
        //--------------------------
        private const int FIRM_CODE = 100458;
        /// <summary>
        /// File extension that marks remote-update files; used to filter folder listings and to
        /// recognise a single file chosen in the open dialog.
        /// </summary>
        private const string cExtRauWord = ".WibuCmRaU";
        /// <summary>
        /// Prefix of the header line in an update file; the text after it, up to the character
        /// before the firm code, is the key number the file is addressed to.
        /// </summary>
        private const string cUpdWord = "[Update ";
        /// <summary>
        /// Key name whose value, starting one character after the name on the same line, is the
        /// file's firm update counter.
        /// </summary>
        private const string cFucWord = "FirmUpdateCounter";
        //--------------------------
        // 環境設定用定数定義                   
        //--------------------------
        // 環境設定XMLファイル名
        private const string cSettingsFileName = "CmUpdate.env";
        //--- ノード情報                       
        private const string cSettingNodeName = "Setting";
        /// <summary>
        /// Attribute names of the root Setting element read by LoadSetting; the on/off ones count
        /// as set only for the value ON in any letter case.
        /// </summary>
        private const string cAtrSrcFolder = "SrcFolder";
        private const string cAtrAuto = "Auto";
        private const string cAtrExAuto = "ExAuto";
        private const string cAtrInstall = "Install";
        private const string cAtrDebug = "Debug";
        private const string cAtrStickNo = "StickNo";
        private const string cAtrUC = "UC";
        private const string cAtrUpdate = "Update";
        //--- ログファイル名
        private const string cLogFileName = "CmUpdate.log";
        //--- 作業用フォルダ名
        private const string cChildTempFolderName = "CmUpdate";
        //--- 更新fileダウンロード
        private const string cUrlOfRau = @"http://www.vendor.example/upCm/";
        //--- プロテクトキー未検出時の表示
        private const string cNotFoundStick = "*-********";
        #endregion
        #region "フィールド"
        //--------------------------
        // 環境設定用フィールド　　              
        //--------------------------
        private string mSelectFolder = "";
        /// <summary>
        /// Mode flags set only by LoadSetting and false unless their attribute reads ON. Auto
        /// applies the SrcFolder files at load. ExAuto starts the download at load. Install picks
        /// the closing sentence of the result message. Debug enables the stick-number shortcuts,
        /// and Update lets a debug download go on to updating.
        /// </summary>
        private bool mbAuto = false;
        private bool mbExAuto = false;
        private bool mbInstall = false;
        private bool mbDebug = false;
        /// <summary>
        /// Debug-only values: with Debug on and msStickNo non-empty, CmConnectCheck skips the key,
        /// and with mnFirmUc also non-zero, GetFirmUpdateCounterFromCmStick returns mnFirmUc
        /// instead of reading the key.
        /// </summary>
        private string msStickNo = "";
        private int mnFirmUc = 0;
        private bool mbUpdate = false;
        //CodeMeterのAPIオブジェクト宣言
        private Api cmApi = new Api();
        //CmAccessで取得する、CM-Stickのハンドルを格納する構造体宣言
        private HCMSysEntry hCmse = null;
        // CmUpdateのログファイル処理用オブジェクトを作成
        private LogMake.LogMake mLm = null;
        // エラー使用逃避の為、グローバル化
        private string msError = "";
        // CM-Stickに適用する更新ファイル情報のリスト
        List<CmRauInfo> mCmList = new List<CmRauInfo>();
        #endregion

        #region "Constructor"
        public Form1()
        {
            InitializeComponent();
        }
        #endregion

        #region "Method ........ コンポーネント生成イベント"
        /// <summary>
        /// Runs the startup checks in order and closes the form at the first one that fails:
        /// runtime installed, settings file present, SrcFolder present when Auto is on, and key
        /// attached. Settings must be loaded before CmConnectCheck because the debug values decide
        /// whether the key is accessed at all. Auto mode then updates from the folder and closes;
        /// ExAuto clicks the download button; with neither, the form stays open for the buttons.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            int cnt = 0;
            string strMes = "";
            string fileName = "";
            bool bRet = false;

            // バージョン情報の取得　
            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            System.Version ver = thisExe.GetName().Version;
            // Minor and revision are padded to two digits (2 becomes 02) and the build number is
            // left out.
            this.Text = this.Text + " " + ver.Major.ToString("0") + "." + ver.Minor.ToString("00") + "." + ver.Revision.ToString("00");
            // ログファイルの初期化
            // CmUpdateのログファイル処理用オブジェクトを作成
            // 引数は，ログを書き込むフォルダ名，ログファイル名
            mLm = new LogMake.LogMake(Path.GetTempPath(), cLogFileName);
            // 先頭取消フラグ=false   0：1行 1：開日時 2：閉日時 3：1行String 4：2行String
            mLm.LogMakeGo(false, "[開始]", this.Text);
            //---------------------------------
            // ランタイムのインストール判定
            //---------------------------------
            // CodeMeter ランタイムのインストールをチェック
            if (CheckRuntime() == false)
            {
                strMes = "CodeMeterランタイムキットがインストールされていません。\r\n製品CD(DVD)からインストールしてください。";
                MessageBox.Show(strMes, this.Text);
                mLm.LogMakeGo(true, "[開始]", strMes);
                Close();
                return;
            }
            //---------------
            // 設定ファイル
            //---------------
            fileName = GetSettingFileName();
            if (File.Exists(fileName) == true)
            {
                // 設定内容の読み込み
                LoadSetting(GetSettingFileName());
                // Auto mode depends on SrcFolder, so a missing folder ends the program before the
                // key is even checked.
                if (mbAuto == true && Directory.Exists(mSelectFolder) == false)
                {
                    strMes = "更新ファイルが見つかりませんでした。\r\nプロテクトキー送付時は更新ファイルがありません。";
                    MessageBox.Show(strMes, this.Text);
                    mLm.LogMakeGo(true, "[開始]", strMes);
                    Close();
                    return;
                }
            }
            else
            {
                strMes = "サポートセンターへご連絡ください。\r\n連絡先はクイックガイドを参照ください。";
                MessageBox.Show(strMes, this.Text);
                mLm.LogMakeGo(true, "[開始]", strMes);
                Close();
                return;
            }

            // Debug mode makes the stick number editable and orange, since MakeList and the
            // download read the key number from this text box.
            if (mbDebug == true)
            {
                txtStickNo.ReadOnly = false;
                txtStickNo.BackColor = System.Drawing.Color.Orange;
                mLm.LogMakeGo(true, "[開始]", "デバッグ");
            }
            mLm.LogMakeGo(true, "[開始]", string.Format("自動モード={0} EX自動モード={1}", mbAuto, mbExAuto));
            // The hidden label carries the folder path for the Auto branch below.
            lblSelectFolder.Text = mSelectFolder;
            // プロテクトキー(CM-Stick)接続チェック
            bRet = CmConnectCheck();
            if (bRet == false) { Close(); return; }
            if (mbAuto == true)
            {
                // 対象更新ファイルの確認
                cnt = CheckRauFile(lblSelectFolder.Text);
                // 対象更新ファイル
                if (cnt == 0)
                {
                    strMes = "更新ファイルが見つかりませんでした。\r\nプロテクトキー送付時は更新ファイルがありません。";
                    MessageBox.Show(strMes, this.Text);
                    mLm.LogMakeGo(true, "[開始]", strMes);
                    Close();
                    return;
                }
                // 更新処理
                string[] filesArray = System.IO.Directory.GetFiles(lblSelectFolder.Text, "*" + cExtRauWord, SearchOption.TopDirectoryOnly);
                UpdateCall(ref filesArray);
                Close();
            }
            else if (mbExAuto == true)
            {
                // PerformClick runs btnDirect_Click as a normal click, so the download and update
                // happen while Load is still running.
                btnDirect.PerformClick();

            }

        }
        /// <summary>
        /// Releases the key handle only if CmConnectCheck acquired one; in the debug shortcut hCmse
        /// stays null.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            //------------------------
            // CM-Stickのハンドル解放
            //------------------------
            if (hCmse != null)
            {
                // CM-Stickのハンドルを解放
                cmApi.CmRelease(hCmse);
            }
        }
        #endregion

        #region ".....Methodの宣言 更新処理"
        //**************************************************************************/
        //
        // メソッド名：UpdateCall
        //
        // 概要：更新ファイル入り込み判定
        //
        // パラメータ：FilesArray ... 更新ファイル名の配列
        //
        // 戻値：更新したファイル数(エラー時は-1)
        //
        //**************************************************************************/
        private int UpdateCall(ref string[] FilesArray)
        {
            int nRes = 0;
            string strMes = "";
            // dtRecent starts at MinValue so MakeList can raise it to the newest last-write time
            // among the files, which LastResMes prints.
            DateTime dtRecent = DateTime.MinValue;
            //---------------------------------------
            // リスト化
            //---------------------------------
            if (MakeList(ref FilesArray, ref dtRecent) == -1)
            {
                // MakeList gives -1 when no file names this key with the firm code, or when the
                // array is empty; the key is left untouched and 0 is returned.
                strMes = "対象プロテクトキーの更新ファイルが見つかりませんでした。\r\nプロテクトキーが複数有る場合は、\r\n別のプロテクトキーに変更の上再実行ください。";
                MessageBox.Show(strMes, this.Text);
                mLm.LogMakeGo(true, "[更新]", strMes);
                return 0;
            }
            // プロテクトキー(CM-Stick)更新処理
            nRes = UpdateLoop();
            // 操作した結果を、メッセージ化
            strMes = LastResMes(nRes, dtRecent);
            // The summary is shown and logged whatever UpdateLoop returned: the count of applied
            // files, 0, or -1 after a failed update.
            MessageBox.Show(strMes, this.Text);
            mLm.LogMakeGo(true, "[結果]", strMes);
            return nRes;
        }
        /// <summary>
        /// プロテクトキー(CM-Stick)が、1個接続されているかを判定する
        /// </summary>
        /// <returns>成功時はtrue、失敗はfalse</returns>
        private bool CmConnectCheck()
        {
            // Opens the key with the firm code, keeps the handle in hCmse for all later CodeMeter
            // calls, then requires exactly one box. The text box gets "BoxMask-SerialNumber"; for
            // example, mask 3 and serial 1234567 give "3-1234567". That text later selects
            // matching update files and the download name.
            string s = "";
            // CmAccessで使用する2つ目の引数の定義
            CmAccess cmax = new CmAccess();
            //FindFirstControlオプションを有効に
            cmax.Ctrl = cmax.Ctrl | CmAccess.Option.FindFirstControl;
            //会社コードの代入
            cmax.FirmCode = FIRM_CODE;
            // デバッグ中は、プロテクトキー認識なしで
            if (mbDebug == true && msStickNo != "")
            {
                // Debug shortcut: the stick number from the settings is used instead of accessing
                // a key, so hCmse stays null.
                return true;
            }
            //hCmse構造体に、CmAccessで接続したCM-Stickのハンドルを取得
            hCmse = cmApi.CmAccess(CmAccessOption.StandardAccess, cmax);
            // A null handle means no key carrying this firm code could be opened.
            if (hCmse == null)
            {
                txtStickNo.Text = cNotFoundStick;
                s = "プロテクトキーが認識できません。\r\nプロテクトキーが接続されているか、\r\nご確認の上再実行ください。";
                MessageBox.Show(s, this.Text);
                mLm.LogMakeGo(true, "[接続判定]", s);
                return false;
            }
            // CM-StickのBoxInfoの取得
            CodeMeter.CmBoxInfo[] bi = cmApi.CmGetBoxes(hCmse, CmGetBoxesOption.IncludeFieldFirmware);
            //---------------------
            // プロテクトキー(CM-Stick)個数判定
            // プロテクトキーが1個の判定
            //---------------------
            if (bi.Length == 1)
            {
                // Zero or several boxes fail the check; later counter reads take boxInfoArry[0],
                // so a single box keeps that choice unambiguous.
                CmBoxInfo boxInfo = (CmBoxInfo)cmApi.CmGetInfo(hCmse, CmGetInfoOption.GetBoxInfo);
                txtStickNo.Text = string.Format("{0}-{1}", boxInfo.BoxMask, boxInfo.SerialNumber);
                mLm.LogMakeGo(true, "[接続判定]", txtStickNo.Text);
            }
            else
            {
                s = "プロテクトキーの接続を1個にしてください。";
                MessageBox.Show(s, this.Text);
                mLm.LogMakeGo(true, "[接続判定]", s);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 指定したフォルダ内のRauファイルの判定
        /// </summary>
        /// <param name="FindFolder">SrcFolder</param>
        /// <returns>Raufileの個数</returns>
        private int CheckRauFile(string FindFolder)
        {
            // Counts only top-level files with the update extension; subfolders are not searched.
            string[] filesArray = System.IO.Directory.GetFiles(FindFolder, "*" + cExtRauWord, SearchOption.TopDirectoryOnly);
            return filesArray.Length;
        }

        /// <summary>
        /// Finds the first line starting with "[Update " and takes the key number between that
        /// prefix and the character before the firm code. For example, "[Update 3-1234567 "
        /// followed by the firm code gives start 8 and length 18-8-1=9, so "3-1234567". If the firm
        /// code is missing or the key number differs from KeyNo, the method returns -1. Otherwise
        /// the file is read a second time for the counter.
        /// </summary>
        private int GetFirmUpdateCounterFromWibuCmRau(string KeyNo, string FileName)
        {
            string firmCodeAsc = FIRM_CODE.ToString();
            string UpdAsc;
            string keyserialNoAsc = "";
            int uc_find = -1;
            int uc = 0;
            using (System.IO.StreamReader sr = new System.IO.StreamReader(FileName, System.Text.Encoding.UTF8, false, 512))
            {
                while ((UpdAsc = sr.ReadLine()) != null)
                {
                    if (UpdAsc.IndexOf(cUpdWord) == 0)
                    {
                        break;
                    }
                }
            }
            // 会社コードがあるか
            if (UpdAsc.IndexOf(firmCodeAsc) == -1) return -1;
            // シリアル番号取得
            keyserialNoAsc = UpdAsc.Substring(cUpdWord.Length, (UpdAsc.IndexOf(firmCodeAsc) - cUpdWord.Length) - 1);
            // 会社コードに対するプロテクトキー番号比較
            if (string.Compare(KeyNo, keyserialNoAsc) != 0) return -1;

            using (System.IO.StreamReader sr = new System.IO.StreamReader(FileName, System.Text.Encoding.UTF8, false, 512))
            {
                while ((UpdAsc = sr.ReadLine()) != null)
                {
                    uc_find = UpdAsc.IndexOf(cFucWord);
                    if (uc_find != -1)
                    {
                        // The value begins one character after the key name, skipping a separator:
                        // "FirmUpdateCounter=12" parses to 12. A file with no such line returns 0.
                        uc = int.Parse(UpdAsc.Substring(uc_find + cFucWord.Length + 1));
                        break;
                    }
                }
            }
            return uc;
        }
        /// <summary>
        /// Copies the files to the temp work folder, replacing FilesArray with the copies, then
        /// reads each file's counter and last-write time. Files for another key (-1) are only
        /// counted. Files whose counter is at least the key's current counter go to mCmList, which
        /// is then sorted ascending; for example, key counter 5 and files 4, 5, 6 give the list 5,
        /// 6. Returns the list size, or -1 when every file was for another key.
        /// </summary>
        private int MakeList(ref string[] FilesArray, ref DateTime dtRecent)
        {

            int nCurUC;
            int cnt = 0;
            //-----------
            // 情報蓄積
            //-----------
            CmRauInfo cri = new CmRauInfo();
            //-----------
            // uc比較
            //-----------
            // オリジナルのpath(第1フォルダ)に, fileをtempにcopy
            CopyTempFiles(ref FilesArray);
            // CM-Stickから取得したUpdateCounterの取得
            nCurUC = GetFirmUpdateCounterFromCmStick();
            // mCmList is shared with UpdateLoop, so it is rebuilt from scratch on each call.
            mCmList.Clear();
            for (int j = 0; j < FilesArray.Length; j++)
            {
                //更新ファイルを1つずつ取り出し
                cri.FileName = FilesArray[j];
                //更新ファイルからUpdateCounterを取得
                cri.Uc = GetFirmUpdateCounterFromWibuCmRau(txtStickNo.Text, FilesArray[j]);
                //更新ファイルの作成年月日を取得
                cri.LastWrite = File.GetLastWriteTime(FilesArray[j]);
                mLm.LogMakeGo(true, "[uc]", string.Format("[{0}] [{1}]", j, cri.Uc));
                // dtRecent is raised across all files, including those addressed to other keys.
                if (dtRecent < cri.LastWrite)
                {
                    dtRecent = cri.LastWrite;
                }
                // ファイルのucから、プロテクトのucを引いた分が、まだ未更新のファイル数になる
                // (プロテクトキーより大きい値のUC情報が、更新させるべきUC情報)
                if (cri.Uc == -1)
                {
                    cnt++;
                }
                else if (nCurUC <= cri.Uc)
                {
                    // 更新対象のfileから、更新対象ファイルの情報を集める
                    mCmList.Add(cri);
                }
            }
            // UpdateLoop needs ascending counter order, since it applies entries one after another
            // while they match the key's counter.
            mCmList.Sort(CompCmRauInfo);
            mLm.LogMakeGo(true, "[RAU LIST]", string.Format("dtRecent={0}", dtRecent));
            if (FilesArray.Length != cnt) return mCmList.Count;
            else return -1;
        }
        /// <summary>
        /// Applies mCmList in order while each entry's counter equals the key's current counter,
        /// rereading the counter after each success. For example, with the key at 5 and the list 5,
        /// 6, 8, if the key reports 6 and then 7, entry 8 no longer matches and 2 is returned. A
        /// failed update stores the CodeMeter error text in msError for LastResMes and returns -1.
        /// </summary>
        int UpdateLoop()
        {
            int cnt = 0; // 更新ファイルの対象の合計
            int ok = 0;  // オーケー数
            int currentUpdateCounter;
            bool bErr = false;
            //--------------------------
            // UC比較
            //--------------------------
            //ループ
            currentUpdateCounter = GetFirmUpdateCounterFromCmStick();
            mLm.LogMakeGo(true, "[RAU列挙]", string.Format("CM-Stick FirmUpdateCounter={0}", currentUpdateCounter));
            mLm.LogMakeGo(true, "[RAU列挙]", string.Format("未適用ファイル数={0}", mCmList.Count));
            for (int i = 0; i < mCmList.Count; i++)
            {
                mLm.LogMakeGo(true, "[RAU列挙]", string.Format("FileName={0}", Path.GetFileName(mCmList[i].FileName)));
                mLm.LogMakeGo(true, "[RAU列挙]", string.Format("FirmUpdateCounter={0}", mCmList[i].Uc));
                mLm.LogMakeGo(true, "[RAU列挙]", string.Format("LastWrite={0}", mCmList[i].LastWrite));
            }

            for (cnt = 0; cnt < mCmList.Count; cnt++)
            {
                // A gap or a repeated counter ends the loop without an error; the count so far is
                // returned.
                if (currentUpdateCounter != mCmList[cnt].Uc)
                {
                    break;
                }
                // 更新対象ファイル
                mLm.LogMakeGo(true, "[RAU適用]", string.Format("対象ファイル[{0}]", Path.GetFileName(mCmList[cnt].FileName)));
                // 更新
                bool bRes = cmApi.CmSetRemoteUpdate(hCmse, mCmList[cnt].FileName);
                if (bRes == true)
                {
                    mLm.LogMakeGo(true, "[RAU適用]", "更新成功しました。");
                    ok++;
                    // CM-Stick情報の読み直し
                    currentUpdateCounter = GetFirmUpdateCounterFromCmStick();
                    mLm.LogMakeGo(true, "[RAU適用]", string.Format("CM-Stick FirmUpdateCounter={0}", currentUpdateCounter));
                }
                else
                {
                    mLm.LogMakeGo(true, "[RAU適用]", "更新失敗しました。");
                    string strErr = cmApi.CmGetLastErrorText(CmGetLastErrorTextOption.Standard);
                    mLm.LogMakeGo(true, "[RAU適用]", strErr);
                    msError = strErr;
                    bErr = true;
                    break;
                }
                // Lets the form process pending messages between updates, as this loop runs on the
                // UI thread.
                Application.DoEvents();
            }
            if (bErr == false) return ok;
            else return -1;
        }
        /// <summary>
        /// CM-StickからUpdateCounterを取得
        /// </summary>
        /// <returns>CM-Stickから取得したUpdateCounter値</returns>
        private int GetFirmUpdateCounterFromCmStick()
        {
            // Needs hCmse from CmConnectCheck. Reads the contents of the first box and returns the
            // update counter of the entry whose firm code equals FIRM_CODE, or 0 when none
            // matches.
            uint Proc = 0;
            // デバッグ中は、プロテクトキー認識なしで
            if (mbDebug == true && msStickNo != "" && mnFirmUc != 0)
            {
                return mnFirmUc;
            }
            // BoxInfoを取得
            CodeMeter.CmBoxInfo[] boxInfoArry = cmApi.CmGetBoxes(hCmse, CmGetBoxesOption.IncludeFieldFirmware);
            // BoxInfoから、BoxContentArryを取得(差し表示の取得)
            CodeMeter.CmBoxEntry[] boxEntry = cmApi.CmGetBoxContents(hCmse, CmGetBoxContentsOption.Standard, Proc, boxInfoArry[0]);
            foreach (CmBoxEntry entry in boxEntry)
            {
                // 会社コードが、ソフト会社と一致するか
                if (entry.FirmCode == FIRM_CODE)
                {
                    return (int)entry.FirmUpdateCounter;
                }
            }
            return 0;
        }
        /// <summary>
        /// uc比較
        /// </summary>
        static private int CompCmRauInfo(CmRauInfo a, CmRauInfo b)
        {
            // Negative when a has the lower counter, so List.Sort orders the entries ascending by
            // Uc.
            return (a.Uc - b.Uc);
        }
        #endregion

        #region ".....環境設定ファイルの設定"
        //**************************************************************************/
        //
        // メソッド名：GetSettingFileName
        //
        // 概要：環境変数ファイル名のFullpathを取得
        //
        // パラメータ：なし
        //
        // 戻値：環境設定ファイルのフルパス
        //
        //**************************************************************************/
        private string GetSettingFileName()
        {
            // Form1_Load checks that this path next to the executable exists before LoadSetting
            // reads it.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string sfileName = "";
            // ファイルデータ構築
            sb.Length = 0;
            sb.Append(Application.StartupPath);
            sb.Append(@"\");
            sb.Append(cSettingsFileName);
            sfileName = sb.ToString();

            return sfileName;
        }
        //**************************************************************************/
        //
        // メソッド名：LoadSetting
        //
        // 概要：環境設定ファイルを読み込む
        //
        // パラメータ： FileName ... ファイル名（絶対パス）
        //
        // 戻値：なし
        //
        //**************************************************************************/
        private void LoadSetting(string FileName)
        {
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
            string s = "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // 外部エンティティを解決しない
            xDoc.XmlResolver = null;
            // xmlを開く
            xDoc.Load(FileName);
            //指定した要素の取得
            System.Xml.XmlNode rootNode = xDoc.SelectSingleNode("/" + cSettingNodeName);
            // Without a root Setting element, every flag keeps its default and mSelectFolder
            // becomes StartupPath plus a backslash.
            if (rootNode != null)
            {
                // 属性処理
                foreach (System.Xml.XmlAttribute atr in rootNode.Attributes)
                {
                    // 更新フォルダ
                    if (atr.Name == cAtrSrcFolder)
                    {
                        s = atr.Value;
                    }
                    // 自動更新モード
                    else if (atr.Name == cAtrAuto)
                    {
                        // Flags are only turned on here, never off; ToUpper makes on, On and ON
                        // all count.
                        if (string.Compare(atr.Value.ToUpper(), "ON") == 0) mbAuto = true;
                    }
                    // 直接更新モード
                    else if (atr.Name == cAtrExAuto)
                    {
                        if (string.Compare(atr.Value.ToUpper(), "ON") == 0) mbExAuto = true;
                    }

                    else if (atr.Name == cAtrDebug)
                    {
                        if (string.Compare(atr.Value.ToUpper(), "ON") == 0) mbDebug = true;
                    }

                    else if (atr.Name == cAtrInstall)
                    {
                        if (string.Compare(atr.Value.ToUpper(), "ON") == 0) mbInstall = true;
                    }
                    else if (atr.Name == cAtrStickNo)
                    {
                        msStickNo = atr.Value;
                        // The stick number also goes into the text box, which MakeList and
                        // btnDirect_Click read as the key number.
                        txtStickNo.Text = atr.Value;
                    }
                    else if (atr.Name == cAtrUC)
                    {
                        // UC is the counter that GetFirmUpdateCounterFromCmStick returns in debug
                        // mode; a non-numeric value makes int.Parse throw.
                        mnFirmUc = int.Parse(atr.Value);
                    }
                    else if (atr.Name == cAtrUpdate)
                    {
                        if (string.Compare(atr.Value.ToUpper(), "ON") == 0) mbUpdate = true;
                    }
                }
            }
            // SrcFolder is taken as relative to the executable's folder; SrcFolder="Rau" gives
            // StartupPath followed by \Rau.
            sb.Append(Application.StartupPath);
            sb.Append(@"\");
            // 参照先によって、使うものが違う
            sb.Append(s);
            mSelectFolder = sb.ToString();
        }
        //**************************************************************************/
        //
        // メソッド名：LastResMes
        //
        // 概要：処理終了時のメッセージ作成
        //
        // パラメータ：uc ... 更新結果, dtRecent ... 最新の更新ファイル日時
        //
        // 戻値：メッセージ文字列
        //
        //**************************************************************************/
        private string LastResMes(int uc, DateTime dtRecent)
        {
            string strMes = "";
            // The closing sentence depends on the Install setting.
            string strInstall = mbInstall == true ? "\r\nインストールを続けてください。" : "\r\n対象のソフトをインストールしてください。";
            // The date is MakeList's newest last-write time, written year/month/day with no zero
            // padding.
            string strDay = string.Format("({0}/{1}/{2}日分更新ファイル)", dtRecent.Year, dtRecent.Month, dtRecent.Day);
            StringBuilder sb = new StringBuilder();
            // 0 means UpdateLoop applied nothing, either because the list was empty or because its
            // first counter did not match the key, and it is reported as already applied.
            if (uc == 0)
            {
                strMes = string.Format("更新ファイルは適用済みでした。{0}{1}", strDay, strInstall);
            }
            else if (uc == -1)
            {
                sb.Clear();
                sb.Append("更新でエラーが発生しています。サポートセンターへご連絡ください。\r\n");
                sb.Append("連絡先はクイックガイドを参照ください。\r\r\n");
                // msError holds the CodeMeter error text saved by UpdateLoop.
                strMes = string.Format("{0}{1}", sb.ToString(), this.msError);
            }
            else
            {
                strMes = string.Format("更新が完了しました。{0}{1}", strDay, strInstall);
            }
            return strMes;
        }


        /// <summary>
        /// CodeMeterランタイムがインストールされているかを判別
        /// </summary>
        /// <returns>インストール済みならtrue</returns>
        private bool CheckRuntime()
        {
            // The runtime counts as installed when the CodeMeter registry key under HKLM exists
            // and has a RuntimeVersion value; the key is closed after reading.
            Microsoft.Win32.RegistryKey regKey;
            string obj;
            bool bResult = false;
            //レジストリが生成されているか
            regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
              @"SOFTWARE\WIBU-SYSTEMS\CodeMeter");
            if (regKey == null)
            {
                return bResult;
            }
            //レジストリからバージョンを取得
            obj = (string)regKey.GetValue("RuntimeVersion");
            regKey.Close();
            if (obj != null)
            {
                bResult = true;
            }
            return bResult;
        }
        #endregion

        #region 各イベント制御
        /// <summary>
        /// Lets the user pick a downloaded zip or a single update file. A zip is extracted into a
        /// temp folder named after it and its top-level update files are applied; an update file is
        /// applied directly. The form closes afterwards for any chosen file but stays open when the
        /// dialog is cancelled.
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e)
        {

            // 選択する拡張子のフィルタリング

            openFileDialog1.FileName = "";
            openFileDialog1.DefaultExt = "zip";
            openFileDialog1.Filter = "ダウンロードファイル(*.zip)|*.zip|更新ファイル(*" + cExtRauWord + ")|*" + cExtRauWord;
            // ファイル選択表示
            openFileDialog1.ShowDialog();
            string srcPath = openFileDialog1.FileName;
            // A cancelled dialog leaves FileName empty because it was cleared before showing.
            if (srcPath == "")
            {
                return;
            }
            //-------------------------------
            // 指定した"拡張子"判定
            //-------------------------------
            //カーソルを砂時計に変更
            Cursor.Current = Cursors.WaitCursor;
            string extension = System.IO.Path.GetExtension(srcPath);
            mLm.LogMakeGo(true, "[ファイル開く]", string.Format("[{0}]", srcPath));
            // .zip is compared after lowering its case, while the update extension must match
            // exactly.
            if (extension.ToLower() == ".zip")
            {
                // SetPrepTemp empties the target's top-level files first, since extraction throws
                // if a file it writes already exists.
                string sChildName = SetPrepTemp(System.IO.Path.GetFileNameWithoutExtension(srcPath) + @"\");  // Temp
                // zipを解凍.
                System.IO.Compression.ZipFile.ExtractToDirectory(srcPath, sChildName);
                string[] filesArray = System.IO.Directory.GetFiles(sChildName, "*" + cExtRauWord, SearchOption.TopDirectoryOnly);
                UpdateCall(ref filesArray);
            }
            else if (extension == cExtRauWord)
            {
                string[] filesArray = new string[1] { srcPath };
                UpdateCall(ref filesArray);
            }
            Close();
        }

        /// <summary>
        /// Downloads the zip named after the key serial, extracts it to a temp folder and applies
        /// its update files. For example, "3-1234567" gives serial "1234567", zip name
        /// "01234567.zip", the URL base plus that name, and a copy in the temp folder. A 404 is
        /// reported as no update file for this key; other web errors show the cause plus a hint to
        /// use the open button, and any WebException closes the form.
        /// </summary>
        private void btnDirect_Click(object sender, EventArgs e)
        {
            int r = 0;
            string stickNo;
            string zipName;
            string url;
            string strTemp = "";
            string sErrMsg = "";
            string sMes = "\n別途更新ファイルをダウンロードして下側のボタンで開いてください。";
            StringBuilder sb = new StringBuilder();

            // Everything after the first hyphen is the serial; with no hyphen, IndexOf gives -1
            // and the whole text is used.
            r = txtStickNo.Text.IndexOf("-");
            stickNo = txtStickNo.Text.Substring(r + 1);
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                BtnDisable();
                sb.Clear();
                sb.Append("0"); sb.Append(stickNo); sb.Append(".zip");
                zipName = sb.ToString();
                sb.Clear();
                sb.Append(cUrlOfRau); sb.Append(zipName);
                url = sb.ToString();
                sb.Clear();
                sb.Append(Path.GetTempPath()); sb.Append(zipName);
                strTemp = sb.ToString();
                mLm.LogMakeGo(true, "[直接更新]", string.Format("URL[{0}]", url));
                // An older download with the same name is removed first, so the file on disk is
                // the one just fetched.
                if (File.Exists(strTemp) == true)
                {
                    File.Delete(strTemp);
                }
                using (WebClient wc = new WebClient())
                {
                    // ファイルがキャッシュされないようにする
                    wc.CachePolicy = new System.Net.Cache.RequestCachePolicy(
                        System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    wc.DownloadFile(url, strTemp);
                }
            }
            catch (WebException exp)
            {
                
                // Only ProtocolError carries an HTTP response, so the status code is read just in
                // that case.
                if (exp.Status == WebExceptionStatus.ProtocolError)
                {
                    //応答したサーバーの取得
                    HttpWebResponse errRes = (HttpWebResponse)exp.Response;
                    if (errRes.StatusCode == HttpStatusCode.NotFound)
                    {
                        sErrMsg = string.Format("対象の更新ファイルが見つかりませんでした。\n" +
                            "プロテクトキー送付時は更新ファイルがありません。");
                    }
                    else
                    {
                        sErrMsg = string.Format("当社サーバーへの接続が失敗しました。(P)\n" +
                            "({0}){1}", errRes.StatusDescription, sMes); //(エラー) ← {0}原因, {1}の解決策
                    }
                }
                else
                {
                    sErrMsg = string.Format("当社サーバーへの接続が失敗しました。(X)\n" +
                        "({0}){1}", exp.Message, sMes); //(エラー) ← {0}原因, {1}の解決策
                }
                MessageBox.Show(sErrMsg, this.Text);
                mLm.LogMakeGo(true, "[直接更新]", string.Format(sErrMsg));
            }
            if (sErrMsg != "")
            {
                Close();
                return;
            }

            // SetPrepTemp creates the folder if absent, so it exists here and DeleteDir removes it
            // with any subfolders; extraction then recreates it.
            string sChildName = SetPrepTemp(System.IO.Path.GetFileNameWithoutExtension(strTemp) + @"\");  // Temp

            if(Directory.Exists(sChildName) == true)
            {
                DeleteDir(sChildName);
            }
            // zipを解凍.
            System.IO.Compression.ZipFile.ExtractToDirectory(strTemp, sChildName);
            // Debug without Update stops after extraction, leaving the files in temp and the form
            // open.
            if (mbDebug == true && mbUpdate == false ) return;
            string[] filesArray = System.IO.Directory.GetFiles(sChildName, "*" + cExtRauWord, SearchOption.TopDirectoryOnly);
            UpdateCall(ref filesArray);
            Close();
        }
        #endregion

        #region "ファイルユーティリティ"

        /// <summary>
        /// Copies each file into the CmUpdate folder under temp, overwriting same-named files and
        /// clearing attributes so read-only copies can be deleted later. FilesArray is then
        /// replaced with every file in that folder, so callers work on the copies; two sources with
        /// one file name leave a single copy.
        /// </summary>
        private void CopyTempFiles(ref string[] FilesArray)
        {
            string sChildName;
            string dest;

            sChildName = SetPrepTemp(System.IO.Path.GetFileNameWithoutExtension(cChildTempFolderName) + @"\");  // Temp
            for (int s = 0; s < FilesArray.Length; s++)
            {
                mLm.LogMakeGo(true, "[オリジナルファイル]", string.Format("[{0}] [{1}]", s, FilesArray[s]));
                dest = sChildName + Path.GetFileName(FilesArray[s]);
                File.Copy(FilesArray[s], dest, true);
                File.SetAttributes(dest, FileAttributes.Normal);
            }
            // 更新ファイルの場所をTEMPに設定
            FilesArray = System.IO.Directory.GetFiles(sChildName);
        }

        /// <summary>
        /// ダウンロード中は、ボタンをdisable
        /// </summary>
        private void BtnDisable()
        {
            btnDirect.Enabled = false;
            btnOpen.Enabled = false;
        }

        /// <summary>
        /// Returns the temp path plus sChild; callers pass a trailing backslash so file names can
        /// be appended directly. An existing folder loses only its top-level files and keeps its
        /// subfolders; a missing one is created.
        /// </summary>
        private string SetPrepTemp(string sChild)
        {
            string sChildName = System.IO.Path.GetTempPath() + sChild;
            if (Directory.Exists(sChildName) == true)
            {
                // TEMP削除
                string[] sFilesTmp = Directory.GetFiles(sChildName);
                foreach (string file in sFilesTmp)
                {
                    File.Delete(file);
                }
            }
            else
            {
                Directory.CreateDirectory(sChildName);
            }
            return sChildName;
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Deletes a folder tree depth-first. Files are set to Normal so read-only ones can be
        /// deleted, subfolders are emptied recursively, and only then is the empty folder removed
        /// non-recursively. A missing path does nothing.
        /// </summary>
        public static void DeleteDir(string targetDirectoryPath)
        {
            // ディレクトリが存在しなければ終了
            if (!Directory.Exists(targetDirectoryPath))
                return;

            //ディレクトリ以外のすべてのファイルを削除
            string[] filePaths = Directory.GetFiles(targetDirectoryPath);
            foreach (string filePath in filePaths)
            {
                File.SetAttributes(filePath, FileAttributes.Normal);
                File.Delete(filePath);
            }

            //ディレクトリの中のディレクトリに対して再帰を呼び出す
            string[] directoryPaths = Directory.GetDirectories(targetDirectoryPath);
            foreach (string directoryPath in directoryPaths)
            {
                DeleteDir(directoryPath);
            }

            //中が空になったらディレクトリ自身も削除
            Directory.Delete(targetDirectoryPath, false);
        }
        #endregion

    }
}
