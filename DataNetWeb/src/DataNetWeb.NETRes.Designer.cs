namespace DataNetWeb
{
    internal class DataNetWeb {
        /// <summary>
        ///	リソースファイル名
        /// </summary>
        public static string RFile = "DataNetWeb.NETRes";
    }
}
