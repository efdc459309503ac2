/*
 * Wraps one table for a batch operation and writes it as markup, adding optional Replace and Limit
 * attributes to the table's own output.
 */
using System;
using System.Data;
using System.Collections;

namespace Library
{
  public class BatchBasic
  {
    public string my_error;
    public CrashBasic my_crash;
    public TableBasic my_table;
    /// <summary>
    /// A checksum; 0 means no Replace attribute is written.
    /// </summary>
    public long crc_replace;
    public ArrayList limit_list;
    public BasicChainList my_chain;

    public BatchBasic(TableBasic my_table)
    {
      this.my_error = string.Empty;
      this.my_crash = null;
      this.my_table = my_table;
      this.crc_replace = 0; // No replace by default
      this.limit_list = null; // No limit by default
      this.my_chain = null;
    }

    public BatchBasic(TableBasic my_table, long crc_replace)
    {
      this.my_error = string.Empty;
      this.my_crash = null;
      this.my_table = my_table;
      this.crc_replace = crc_replace;
      this.limit_list = null; // No limit by default
      this.my_chain = null;
    }

    public string MyName
    {
      get 
      {
        return my_table.MyName;
      }
    }

    public string MyGuid
    {
      get
      {
        return my_table.MyGuid;      
      }
    }

    /// <summary>
    /// Builds an attribute string that is handed to the table's MarkupOut. Replace is added only
    /// when crc_replace is non-zero, and Limit only when the list is non-empty, as base64 of UTF-8
    /// limit markup.
    /// </summary>
    public string MarkupOut()
    {
      string r = string.Empty;

      if (this.crc_replace != 0)
      {
        r += " Replace=\"" + MyConvert.ToString(this.crc_replace) + "\"";
      }

      if (this.limit_list != null && this.limit_list.Count > 0)
      {
        r += " Limit=\"" + Convert.ToBase64String(new System.Text.UTF8Encoding().GetBytes(
          TableLimit.ListOut(this.limit_list))) + "\"";
      }

      return my_table.MarkupOut(TableModeMarkup.Normal, r);
    }

    /// <summary>
    /// Only the table's content is read here; Replace and Limit are not parsed back into the
    /// fields.
    /// </summary>
    public void MarkupIn(string t)
    {
      my_table.MarkupIn(TableModeMarkup.Normal, t);
    }
  }
}
