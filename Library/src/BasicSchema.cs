/*
 * Describes which tables to fetch and how they nest, then runs that description against a Database
 * to build a BasicTreeData. Each BasicNodeSchema holds a template table, a filter, an ordering and
 * a recurse flag. BasicTreeSchema reads and writes the whole tree as XML and can carry a checksum
 * tree in its Cache attribute. Query walks the schema from the top down: each level selects rows
 * whose ParentGuid is the parent row's guid, matches them against cached checksums and descends
 * into child schemata, while sharing out a 0 to 100 progress range. Parse rebuilds a data tree
 * from markup, using the schema's tables as templates.
 */
using System;
using System.Xml;
using System.Data;
using System.Collections;

namespace Library
{
  public class BasicNodeSchema : object
  {
    public TableBasic my_table;
    /// <summary>
    /// Filter expression joined with the ParentGuid condition when querying; empty means no extra
    /// filter.
    /// </summary>
    public string where;
    public string order;
    /// <summary>
    /// When set, rows of this table are also queried as parents of further rows of the same table,
    /// which gives a self-nested hierarchy.
    /// </summary>
    public bool recurse;
    public ArrayList my_child;

    public BasicNodeSchema()
    {
      this.my_table = null;
      this.where    = string.Empty;
      this.order    = string.Empty;
      this.recurse  = false;
      this.my_child = new ArrayList();
    }

    public BasicNodeSchema(TableBasic my_table, string where, string order)
    {
      this.my_table = my_table;
      this.where    = where;
      this.order    = order;
      this.recurse  = false;
      this.my_child = new ArrayList();
    }

    public BasicNodeSchema(TableBasic my_table, string where, string order, bool recurse)
    {
      this.my_table = my_table;
      this.where    = where;
      this.order    = order;
      this.recurse  = recurse;
      this.my_child = new ArrayList();
    }

    public int Count
    {
      get 
      {
        return this.my_child.Count;
      }
    }

    /// <summary>
    /// Node count of this schema subtree, this node included; QueryChild uses it to weight progress
    /// shares.
    /// </summary>
    public int Depth
    {
      get
      {
        int i = 0;
        i++;
        foreach (BasicNodeSchema bns in this.my_child)
        {
          i += bns.Depth;
        }
        return i;
      }
    }

    public BasicNodeSchema this[int i]
    {
      get
      {
        return (BasicNodeSchema)this.my_child[i];      
      }
    }

    /// <summary>
    /// Collects one table per distinct name across the subtree, keyed by MyName exactly as written.
    /// For a repeated name, the first node met in pre-order wins.
    /// </summary>
    public void GetMaster(Hashtable h)
    {
      if (!h.Contains(this.my_table.MyName))
      {
        h.Add(this.my_table.MyName, this.my_table);
      }

      foreach (BasicNodeSchema n in this.my_child)
      {
        n.GetMaster(h);
      }

    }

    /// <summary>
    /// Where and Order are passed through MyXMLEscape.Out before being written, and Recurse appears
    /// only when it is true.
    /// </summary>
    public string MarkupOut()
    {
      string o = string.Empty;

      o += "<Node>\r\n";

      string t = string.Empty;
      if (this.where.Length > 0)
      {
        t += " Where=\"" + MyXMLEscape.Out(this.where) + "\"";
      }
      if (this.order.Length > 0)
      {
        t += " Order=\"" + MyXMLEscape.Out(this.order) + "\"";
      }
      if (recurse)
      {
        t += " Recurse=\"" + MyConvert.ToString(recurse) + "\"";
      }

      o += "\t<" + Table.MarkupRoot
        + " Name=\"" + my_table.MyName + "\" "
        + t + " "
        + "/>\r\n";

      // Iterate child nodes
      int c = my_child.Count;
      if (c > 0)
      {
        o += "\t<Child>\r\n";

        for (int i = 0; i < c; i++)
        {
          o += ((BasicNodeSchema)my_child[i]).MarkupOut();
        }

        o += "\t</Child>\r\n";
      } 

      o += "</Node>\r\n";
      return o;
    }

    /// <summary>
    /// Searches direct children only and returns the first case-insensitive name match, or null.
    /// </summary>
    public BasicNodeSchema Find(string my_name)
    {
      BasicNodeSchema b = null;

      int c = my_child.Count;
      if (c > 0)
      {
        for (int i = 0; i < c; i++)
        { 
          BasicNodeSchema n = (BasicNodeSchema)my_child[i];

          if (string.Compare(my_name, n.my_table.MyName, true) == 0)
          {
            b = n;
            break;
          }
        }
      }

      return b;
    }

    /// <summary>
    /// Removes the first direct child with the name and does nothing when none matches.
    /// </summary>
    public void Drop(string my_name)
    {
      int c = my_child.Count;
      if (c > 0)
      {
        for (int i = 0; i < c; i++)
        { 
          BasicNodeSchema n = (BasicNodeSchema)my_child[i];

          if (string.Compare(my_name, n.my_table.MyName, true) == 0)
          {
            my_child.RemoveAt(i);
            break;
          }
        }
      }
    }
    
  }

  public class BasicTreeSchema
  {
    public ArrayList my_child;
    /// <summary>
    /// Checksum tree of rows already held; when it is null, Query does no cache matching and no row
    /// is flagged in_cache.
    /// </summary>
    public BasicTreeCRC tree_crc;

    public BasicTreeSchema()
    {
      this.my_child = new ArrayList();
      this.tree_crc = null;
    }

    public int Count
    {
      get 
      {
        return this.my_child.Count;
      }
    }

    public int Depth
    {
      get 
      {
        int i = 0;
        foreach (BasicNodeSchema bns in this.my_child)
        {
          i += bns.Depth;
        }
        return i;
      }
    }

    /// <summary>
    /// Built anew on every read, it maps table names to template tables for Parse.
    /// </summary>
    public Hashtable Master
    {
      get 
      {
        Hashtable h = new Hashtable();
        foreach (BasicNodeSchema bns in this.my_child)
        {
          bns.GetMaster(h);
        }
        return h;
      }
    }

    public BasicNodeSchema this[int i]
    {
      get
      {
        return (BasicNodeSchema)this.my_child[i];      
      }
    }
    
    /// <summary>
    /// Resets both fields first so that a parse error leaves an empty schema with no cache. Tables
    /// are taken from list_table, not from the markup.
    /// </summary>
    public void MarkupIn(string t, ArrayList list_table)
    {
      this.my_child = new ArrayList();
      this.tree_crc = null;

      XmlDocument d = new XmlDocument();
      try
      {
        d.LoadXml(t);
      } 
      catch (Exception x)
      {
        throw new Exception("Cannot parse document {" + x.Message + "}");
      }

      XmlElement pn = d["Tree"];
      if (pn == null)
      {
        throw new Exception("Element \"Tree\" not found");
      }

      // The Cache attribute holds base64 of UTF-8 checksum markup, which is the reverse of what
      // MarkupOut writes.
      if (pn.HasAttribute("Cache"))
      {
        BasicTreeCRC btc = new BasicTreeCRC();
        btc.MarkupIn(new System.Text.UTF8Encoding().GetString(
          Convert.FromBase64String(pn.GetAttribute("Cache"))));
        this.tree_crc = btc;
      }

      this.my_child = MarkupNode(pn, list_table);
    }

    public string MarkupOut()
    {
      string o = string.Empty;
      string t = string.Empty;

      if (this.tree_crc != null)
      {
        t += " Cache=\"" + Convert.ToBase64String(new System.Text.UTF8Encoding().GetBytes(
          MyXMLText.Collapse(this.tree_crc.MarkupOut()))) + "\"";
      }

      o += "<Tree " + t + " >\r\n";

      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      {
        o += ((BasicNodeSchema)my_child[i]).MarkupOut();
      }

      o += "</Tree>\r\n";
      return o;
    }
  
    /// <summary>
    /// Runs the query without progress reporting.
    /// </summary>
    public BasicTreeData Query(string parent_guid, Database d)
    {
      return Query(parent_guid, d, null);
    }

    /// <summary>
    /// Reports 0 before the work and 100 after it; in between, QueryChild reports the start of each
    /// schema node's share and of each row's share.
    /// </summary>
    public BasicTreeData Query(string parent_guid, Database d, BasicQueryProgress progress)
    {
      BasicTreeData t = new BasicTreeData();
      decimal p_from = (decimal)0;
      decimal p_to = (decimal)100;

      if (progress != null)
      {
        progress((int)p_from);
      }

      ArrayList l = null;
      // The top-level checksum nodes are the cache for the first level of rows.
      if (this.tree_crc != null)
      {
        l = this.tree_crc.my_child;
      }

      t.my_child = QueryChild(my_child, parent_guid, l, d, progress, p_from, p_to);

      if (progress != null)
      {
        progress((int)p_to);
      }

      return t;  
    }

    public BasicTreeData Parse(string t)
    {
      BasicTreeData p = new BasicTreeData();

      XmlDocument d = new XmlDocument();
      try
      {
        d.LoadXml(t);
      } 
      catch (Exception x)
      {
        throw new Exception("Cannot parse document {" + x.Message + "}");
      }

      XmlElement pn = d["Tree"];
      if (pn == null)
      {
        throw new Exception("Element \"Tree\" not found");
      }

      // Uses Master, so only table names present somewhere in this schema are recognised.
      p.my_child = ParseChild(Master, pn);

      return p;
    }

    public BasicNodeSchema Find(string my_name)
    {
      BasicNodeSchema b = null;

      int c = my_child.Count;
      if (c > 0)
      {
        for (int i = 0; i < c; i++)
        { 
          BasicNodeSchema n = (BasicNodeSchema)my_child[i];

          if (string.Compare(my_name, n.my_table.MyName, true) == 0)
          {
            b = n;
            break;
          }
        }
      }

      return b;
    }

    public void Drop(string my_name)
    {
      int c = my_child.Count;
      if (c > 0)
      {
        for (int i = 0; i < c; i++)
        { 
          BasicNodeSchema n = (BasicNodeSchema)my_child[i];

          if (string.Compare(my_name, n.my_table.MyName, true) == 0)
          {
            my_child.RemoveAt(i);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Every Node element must hold a Table element with a Name attribute, or the call throws. The
    /// name is matched case-insensitively in list_table, and the node gets a copy of that template
    /// made by Clone(false). A name with no template is skipped without error, together with its
    /// children.
    /// </summary>
    public ArrayList MarkupNode(XmlElement e, ArrayList list_table)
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

          XmlElement t = x["Table"];
          if (t != null)
          {
            if (t.HasAttribute("Name"))
            {
              string m = t.GetAttribute("Name");

              // Search for the requested table ahem... semi-template
              foreach (TableBasic r in list_table)
              {
                if (string.Compare(m, r.MyName, true) == 0)
                {
                  TableBasic q = (TableBasic)(r.Clone(false));

                  string w = string.Empty;
                  if (t.HasAttribute("Where"))
                  {
                    w = t.GetAttribute("Where");
                  }

                  string o = string.Empty;
                  if (t.HasAttribute("Order"))
                  {
                    o = t.GetAttribute("Order");
                  }

                  bool p = false;
                  if (t.HasAttribute("Recurse"))
                  {
                    p = MyConvert.ToBoolean(t.GetAttribute("Recurse"));
                  }

                  BasicNodeSchema s = new BasicNodeSchema(q, w, o, p);

                  // Iterate over all child nodes
                  XmlElement y = x["Child"];
                  if (y != null)
                  {
                    s.my_child = MarkupNode(y, list_table);
                  }

                  l.Add(s);

                  break;
                }
              }
            }
            else
            {
              throw new Exception("Attribute \"Name\" not found in element \"Table\"");
            }
          }
          else
          {
            throw new Exception("Element \"Table\" not found");
          }
        }
      }

      return l;
    }

    /// <summary>
    /// Doubles single quotes so the value can sit inside a quoted literal; null becomes an empty
    /// string.
    /// </summary>
    private static string QuoteValue(string s)
    {
      return s == null ? string.Empty : s.Replace("'", "''");
    }

    /// <summary>
    /// Builds the data nodes for one level: for each schema node in order, it queries the rows
    /// under parent_guid and then builds each row's children. Each schema node gets a share of the
    /// progress range in proportion to its Depth. Example: range 0 to 100 with two schema nodes of
    /// Depth 3 and 1 (total 4) gives 0 to 75 and 75 to 100.
    /// </summary>
    private ArrayList QueryChild(ArrayList list_schema, string parent_guid, ArrayList list_cache, 
      Database d, BasicQueryProgress progress,
      decimal p_from, decimal p_to)
    {
      ArrayList l = new ArrayList();

      int c = list_schema.Count;

      // Depths are computed first because every share needs the total. With no schema nodes, the
      // second loop never runs, so a total of 0 is never divided by.
      int[] depths = new int[c];
      int total = 0;
      for (int i = 0; i < c; i++)
      {
        BasicNodeSchema n = (BasicNodeSchema)list_schema[i];
        depths[i] = n.Depth;
        total += depths[i];
      }

      int cum = 0;
      for (int i = 0; i < c; i++)
      {
        BasicNodeSchema n = (BasicNodeSchema)list_schema[i];

        // Distribute chunk of p_from-p_to by number of nested schemata
        decimal n_from = p_from + (p_to - p_from) * ((decimal)cum) / ((decimal)total);
        decimal n_to = p_from + (p_to - p_from) * ((decimal)(cum + depths[i])) / ((decimal)total);

        if (progress != null)
        {
          progress((int)n_from);
        }

        string query;
        if (n.where.Length > 0)
        {
          // The filter is put in brackets so that an OR inside it cannot bypass the ParentGuid
          // condition.
          query = "(" + n.where + ") AND ParentGuid = '" + QuoteValue(parent_guid) + "'";
        } 
        else
        {
          query = "ParentGuid = '" + QuoteValue(parent_guid) + "'";
        }

        ArrayList q = d.Query((Table)n.my_table, query, n.order);
        int e = 0;
        int r = q.Count;
        // Each row gets an equal slice of its schema node's share; 3 rows in 0 to 75 get 0-25,
        // 25-50 and 50-75. When no rows come back, the loop body never runs, so r is never a zero
        // divisor.
        foreach (TableBasic e_my_table in q)
        {
          // Distribute chunk of n_from-n_to by number of rows to query
          decimal e_from = n_from + (n_to - n_from) * ((decimal)e) / ((decimal)r);
          decimal e_to = n_from + (n_to - n_from) * ((decimal)(e + 1)) / ((decimal)r);

          // Midpoint of e_from-e_to is used for the chunk of recursion
          decimal e_mid = (e_from + e_to) / (decimal)2;

          if (progress != null)
          {
            progress((int)e_from);
          }

          // Looks for the cached node matching this row. Its children become the cache for the
          // next level down; with no match, null is passed, so nothing below this row counts as
          // cached.
          ArrayList t = null;
          if (list_cache != null)
          {
            foreach (BasicNodeCRC t_my_cache in list_cache)
            {
              if (t_my_cache.IsMatch(e_my_table))
              {
                t = t_my_cache.my_child;
                break;
              }
            }
          }

          BasicNodeData bnd = new BasicNodeData(e_my_table, (t != null ? true : false));

          // A recursive table splits the row's slice at its midpoint: the first half goes to child
          // schemata, the second to rows of the same table under this one. Example: slice 0-25
          // gives 0-12.5 and 12.5-25.
          if (n.recurse)
          {
            ArrayList child = QueryChild(n.my_child, e_my_table.MyGuid, t, d, progress, e_from, e_mid);
            bnd.my_child.AddRange(child);

            ArrayList recurse = QueryRecurse(n, e_my_table.MyGuid, t, d, progress, e_mid, e_to);
            bnd.my_child.AddRange(recurse);
          }
          else
          {
            // Without recursion, the whole slice goes to the child schemata.
            bnd.my_child = QueryChild(n.my_child, e_my_table.MyGuid, t, d, progress, e_from, e_to);
          }

          l.Add(bnd);

          e++;
        }

        cum += depths[i];
      }

      return l;
    }

    /// <summary>
    /// Queries rows of the same table under parent_guid and repeats this for each row, so the
    /// nesting ends only at a level that returns no rows. Each row again splits its slice between
    /// child schemata and further self-nesting, in that order.
    /// </summary>
    private ArrayList QueryRecurse(BasicNodeSchema n, string parent_guid, ArrayList list_cache, 
      Database d, BasicQueryProgress progress,
      decimal n_from, decimal n_to)
    {
      ArrayList l = new ArrayList();
      
      string query;
      if (n.where.Length > 0)
      {
        query = "(" + n.where + ") AND ParentGuid = '" + QuoteValue(parent_guid) + "'";
      } 
      else
      {
        query = "ParentGuid = '" + QuoteValue(parent_guid) + "'";
      }

      ArrayList q = d.Query((Table)n.my_table, query, n.order);
      int e = 0;
      int r = q.Count;
      foreach (TableBasic e_my_table in q)
      {
        // Distribute chunk of n_from-n_to by number of rows to query
        decimal e_from = n_from + (n_to - n_from) * ((decimal)e) / ((decimal)r);
        decimal e_to = n_from + (n_to - n_from) * ((decimal)(e + 1)) / ((decimal)r);

        // Midpoint of e_from-e_to is used for the chunk of recursion
        decimal e_mid = (e_from + e_to) / (decimal)2;

        if (progress != null)
        {
          progress((int)e_from);
        }

        ArrayList t = null;
        if (list_cache != null)
        {
          foreach (BasicNodeCRC t_my_cache in list_cache)
          {
            if (t_my_cache.IsMatch(e_my_table))
            {
              t = t_my_cache.my_child;
              break;
            }
          }
        }

        BasicNodeData bnd = new BasicNodeData(e_my_table, (t != null ? true : false));

        ArrayList child = QueryChild(n.my_child, e_my_table.MyGuid, t, d, progress, e_from, e_mid);
        bnd.my_child.AddRange(child);

        ArrayList recurse = QueryRecurse(n, e_my_table.MyGuid, t, d, progress, e_mid, e_to);
        bnd.my_child.AddRange(recurse);

        l.Add(bnd);
        
        e++;
      }

      return l;
    }

    /// <summary>
    /// Builds data nodes from markup. A Node whose table name is not a key of h is skipped with its
    /// children, and the Hashtable lookup is case-sensitive. A Node without a Table element, or a
    /// Table without a Name attribute, throws.
    /// </summary>
    private ArrayList ParseChild(Hashtable h, XmlElement e)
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

          XmlElement t = x["Table"];
          if (t != null)
          {
            if (t.HasAttribute("Name"))
            {
              string m = t.GetAttribute("Name");
              if (h.Contains(m))
              {
                TableBasic q = (TableBasic)(h[m] as TableBasic).Clone(false);

                bool guid = false;
                // A Guid attribute is the short form that data MarkupOut writes for cached rows:
                // only the guid is set, and the node is flagged in_cache. Otherwise the copied
                // table reads its full data from the element.
                if (t.HasAttribute("Guid"))
                {
                  string p = t.GetAttribute("Guid");
                  q.MyGuid = p;
                  guid = true;
                }
                else
                {
                  q.MarkupIn(TableModeMarkup.Normal, t.OuterXml);
                }

                BasicNodeData s = new BasicNodeData(q, guid);

                // Iterate over all child nodes
                XmlElement y = x["Child"];
                if (y != null)
                {
                  s.my_child = ParseChild(h, y);
                }

                l.Add(s);
              }
            }
            else
            {
              throw new Exception("Attribute \"Name\" not found in element \"Table\"");
            }
          }
          else
          {
            throw new Exception("Element \"Table\" not found");
          }
        }
      }

      return l;
    }

  }
}
