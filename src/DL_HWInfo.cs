namespace BelvaVex
{
    /// <summary>
    /// DL対象出力エミュレータ情報
    /// </summary>
    public class DL_HWInfo
    {
        /// <summary>
        /// DL対象出力エミュレータ情報
        /// </summary>
        private DL_HWInfoDefine _hwInfo = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DL_HWInfo()
        {
            // Starts with an empty definition. Callers fill it through SetInfo on the returned
            // reference.
            _hwInfo = new DL_HWInfoDefine();
        }

        /// <summary>
        /// DL対象出力エミュレータ情報を取得するメソッド
        /// </summary>
        /// <returns>DL対象出力エミュレータ情報</returns>
        public DL_HWInfoDefine GetHWInfo()
        {
            return _hwInfo;
        }
    }
}
