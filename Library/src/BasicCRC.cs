/*
 * Holds a tree of name, guid and checksum entries that records which table rows are already held,
 * and moves it to and from a small XML form. BasicTreeCRC.MarkupIn parses a Tree element, and
 * MarkupNode recursively turns each Node element and its Child wrapper into a BasicNodeCRC.
 * MarkupOut on the tree and on the nodes writes the same shape back. IsMatch compares one node
 * with a live table, which lets a query reuse the cached subtree below it.
 */
using System;
using System.Xml;
using System.Collections;

namespace Library
{
  public class BasicNodeCRC
  {
    public string my_name;
    public string my_guid;
    public long my_crc;
    public ArrayList my_child;

    public BasicNodeCRC()
    {
      this.my_name  = string.Empty;
      this.my_guid  = string.Empty;
      this.my_crc   = 0;
      this.my_child = new ArrayList();
    }

    public BasicNodeCRC(string my_name, string my_guid, long my_crc)
    {
      this.my_name  = my_name;
      this.my_guid  = my_guid;
      this.my_crc   = my_crc;
      this.my_child = new ArrayList();
    }

    /// <summary>
    /// Takes the checksum from the table's logbook, the same value IsMatch compares against later.
    /// </summary>
    public BasicNodeCRC(TableBasic my_table)
    {
      this.my_name  = my_table.MyName;
      this.my_guid  = my_table.MyGuid;
      this.my_crc   = my_table.TheLogbook.DataCRC;
      this.my_child = new ArrayList();
    }

    public int Count
    {
      get 
      {
        return this.my_child.Count;
      }
    }

    public BasicNodeCRC this[int i]
    {
      get
      {
        return (BasicNodeCRC)this.my_child[i];      
      }
    }

    /// <summary>
    /// Attributes are left out when empty or zero, and reading back restores the same defaults, so
    /// a node with CRC 0 still reads back as 0. Children go inside one Child element, which is
    /// written only when at least one child exists.
    /// </summary>
    public string MarkupOut()
    {
      string o = string.Empty;
      string t = string.Empty;

      if (this.my_name.Length > 0)
      {
        t += " Name=\"" + my_name + "\"";
      }

      if (this.my_guid.Length > 0)
      {
        t += " Guid=\"" + my_guid + "\"";
      }

      if (this.my_crc != 0)
      {
        t += " CRC=\"" + MyConvert.ToString(this.my_crc) + "\"";
      }

      o += "<Node " + t + " >\r\n";

      int c = this.my_child.Count;
      if (c > 0)
      {
        o += "\t<Child>\r\n";

        for (int i = 0; i < c; i++)
        {
          o += ((BasicNodeCRC)my_child[i]).MarkupOut();
        }

        o += "\t</Child>\r\n";
      } 

      o += "</Node>\r\n";
      return o;
    }

    public bool IsMatch(TableBasic my_table)
    {
      bool b = false;

      // Both must hold: the guid comparison ignores case, and the checksum must be exactly equal.
      if (string.Compare(this.my_guid, my_table.MyGuid, true) == 0 &&
        this.my_crc == my_table.TheLogbook.DataCRC)
      {
        b = true; // Found it!
      }
      
      return b;
    }
  }

  public class BasicTreeCRC
  {
    public ArrayList my_child;

    public BasicTreeCRC()
    {
      this.my_child = new ArrayList();
    }

    public int Count
    {
      get 
      {
        return this.my_child.Count;
      }
    }
    
    public BasicNodeCRC this[int i]
    {
      get
      {
        return (BasicNodeCRC)this.my_child[i];      
      }
    }

    public void MarkupIn(string t)
    {
      // Cleared before parsing so that a failed parse leaves an empty tree rather than the
      // previous children.
      this.my_child = new ArrayList();

      XmlDocument d = new XmlDocument();
      try
      {
        d.LoadXml(t);
      } 
      catch (Exception x)
      {
        throw new Exception("Cannot parse document {" + x.Message + "}");
      }

      // The root element must be named exactly Tree, or the call throws.
      XmlElement pn = d["Tree"];
      if (pn == null)
      {
        throw new Exception("Element \"Tree\" not found");
      }

      this.my_child = MarkupNode(pn);
    }

    public string MarkupOut()
    {
      string t = string.Empty;

      t += "<Tree>\r\n";

      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      {
        t += ((BasicNodeCRC)my_child[i]).MarkupOut();
      }

      t += "</Tree>\r\n";
      return t;
    }
  
    /// <summary>
    /// Only element children named Node, in any case, become nodes; text, comments and other
    /// elements are skipped. A missing attribute keeps the constructor default, and a Child element
    /// is parsed one level down by the same method.
    /// </summary>
    public ArrayList MarkupNode(XmlElement e)
    {
      ArrayList l = new ArrayList();

      // Iterate over all child nodes
      XmlNodeList n = e.ChildNodes;
      int c = n.Count;
      for (int i = 0; i < c; i++)
      {
        if (n[i].NodeType == XmlNodeType.Element &&
          string.Compare(n[i].Name, "Node", true) == 0)
        {
          XmlElement x = (XmlElement)n[i];
          BasicNodeCRC nc = new BasicNodeCRC();

          if (x.HasAttribute("Name"))
          {
            nc.my_name = x.GetAttribute("Name");
          }

          if (x.HasAttribute("Guid"))
          {
            nc.my_guid = x.GetAttribute("Guid");
          }

          if (x.HasAttribute("CRC"))
          {
            nc.my_crc = MyConvert.ToInt64(x.GetAttribute("CRC"));
          }

          XmlElement o = x["Child"];
          if (o != null)
          {
            nc.my_child = MarkupNode(o);
          }

          l.Add(nc);
        }
      }

      return l;
    }

  }
}
