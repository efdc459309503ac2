using System.Xml;
using System.Collections;
using System.Windows.Forms;
using Library;

namespace DataNetUtil
{
    /// <summary>
    /// 回呼取得 root
    /// </summary>
    public delegate TableBasic CallbackUtilStoreGetRoot();
    /// <summary>
    /// 回呼取得 note xml
    /// </summary>
    public delegate XmlDocument CallbackUtilStoreGetSysNotes(string name);
    /// <summary>
    /// 回呼取得 TableBasic
    /// </summary>
    public delegate TableBasic CallbackUtilStoreGetTable(string name);
    /// <summary>
    /// 回呼將 TableBasic 加入連線
    /// </summary>
    public delegate void CallbackUtilStoreRootList(BasicRootList root);
    /// <summary>
    /// 回呼將 TableBasic 加入連線
    /// </summary>
    public delegate void CallbackUtilStoreRootQuery(BasicRootQuery root);
    /// <summary>
    /// 回呼將 TableBasic 加入連線
    /// </summary>
    public delegate BasicTreeData CallbackUtilStoreTree(BasicTreeSchema my_schema, string parent_guid);

    /// <summary>
    /// 回呼將 TableBasic 列出
    /// </summary>
    public delegate ArrayList CallbackUtilStoreList(ArrayList list);
    /// <summary>
    /// 回呼將 TableBasic 加入連線
    /// </summary>
    public delegate ArrayList CallbackUtilStoreQuery(ArrayList list);
    /// <summary>
    /// 回呼取得 TableBasic
    /// </summary>
    public delegate void CallbackUtilStoreRead(TableBasic t);
    /// <summary>
    /// 回呼刪除 TableBasic
    /// </summary>
    public delegate bool CallbackUtilStoreDelete(TableBasic t, string the_signature, string the_reason, ArrayList limit_list);
    /// <summary>
    /// 回呼復原 TableBasic
    /// </summary>
    public delegate bool CallbackUtilStoreUndelete(TableBasic t, string the_signature, string the_reason, ArrayList limit_list);
    /// <summary>
    /// 回呼將 TableBasic 寫入
    /// </summary>
    public delegate void CallbackUtilStoreInsert(TableBasic t, string the_signature, string the_reason, ArrayList limit_list);
    /// <summary>
    /// 回呼將 TableBasic 寫入
    /// </summary>
    public delegate bool CallbackUtilStoreWrite(TableBasic t, string the_signature, string the_reason, ArrayList limit_list);
    /// <summary>
    /// 回呼將 TableBasic 更新
    /// </summary>
    public delegate bool CallbackUtilStoreUpdate(TableBasic t, ArrayList limit_list);
    /// <summary>
    ///  處理進度的回呼
    /// </summary>
    /// <param name="Percent">要顯示的進度</param>
    /// <returns>使用者是否中斷操做</returns>
    public delegate bool UtilityProgress(int Percent);

    /// <summary>
    /// 收支標示
    /// </summary>
    public enum RemitType
    {
        /// <summary>
        /// 收入
        /// </summary>
        Deposit = 0,
        /// <summary>
        /// 支出
        /// </summary>
        Payment = 1
    }
}
