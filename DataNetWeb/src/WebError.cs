/*
 * Records exceptions in an error log file in the directory that AssemblyInfo reports: the
 * constructor stores that directory once, and AppendLog reads the log, appends the exception, then
 * writes it back.
 */
using System;
using Library;

namespace DataNetWeb
{
    /// <summary>
    /// WebError の概要の説明です。
    /// </summary>
    public class WebError
    {
        private String RPath;
        private String RName;

        public WebError()
        {
            AssemblyInfo ainfo = new AssemblyInfo();
            this.RPath = ainfo.RPath;
            this.RName = this.RPath + DataNetWeb.RFile;
        }

        public void AppendLog(Exception err)
        {
            // The log uses MyErrorLog's default file name in the same directory as the resource
            // file.
            String sPath = this.RPath + MyErrorLog.DefaultFile;
            MyErrorLog elog = new MyErrorLog();
            elog.FileRead(sPath);
            elog.Append(err);
            elog.FileWrite(sPath);
        }
    }
}
