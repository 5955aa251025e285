using System;

namespace CmUpdate
{
    /// <summary>
    /// 更新ファイル(.WibuCmRaU)1個分の情報
    /// </summary>
    struct CmRauInfo
    {
        // 更新ファイル名
        public string FileName;
        // 更新ファイルのFirmUpdateCounter
        public int Uc;
        // 更新ファイルの更新日時
        public DateTime LastWrite;
    }
}
