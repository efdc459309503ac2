/*
 * Holds query results as a tree of table rows. Each BasicNodeData wraps one TableBasic and its
 * child rows, and BasicTreeData is the top level, which has no row of its own. Both classes look
 * up, insert and delete among their direct children by table name or guid. They also walk the
 * whole tree recursively to count, flatten or search it. CRC mirrors the tree into checksum nodes,
 * and MarkupOut writes it as XML in which rows flagged in_cache are reduced to their name and
 * guid.
 */
using System;
using System.Collections;

namespace Library
{
  public class BasicNodeData
  {
    public TableBasic my_table;
    /// <summary>
    /// Set when the row matched a cached checksum node; MarkupOut then writes only the row's name
    /// and guid instead of its full data.
    /// </summary>
    public bool in_cache;
    public ArrayList my_child;

    public BasicNodeData()
    {
      this.my_table = null;
      this.in_cache = false;
      this.my_child = new ArrayList();
    }

    public BasicNodeData(TableBasic my_table)
    {
      this.my_table = my_table;
      this.in_cache = false;
      this.my_child = new ArrayList();
    }

    public BasicNodeData(TableBasic my_table, bool in_cache)
    {
      this.my_table = my_table;
      this.in_cache = in_cache;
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
    /// Counts nodes, not levels: one for this node plus the totals of all its children, so a node
    /// with two leaf children gives 3.
    /// </summary>
    public int Depth
    {
      get
      {
        int i = 0;
        i++;
        foreach (BasicNodeData bnd in this.my_child)
        {
          i += bnd.Depth;
        }
        return i;
      }
    }

    /// <summary>
    /// Counts the nodes in this subtree whose in_cache flag is set, this node included.
    /// </summary>
    public int Cached
    {
      get
      {
        int i = 0;
        if (in_cache)
        {
          i++;
        }
        foreach(BasicNodeData bnd in this.my_child)
        {
          i += bnd.Cached;
        }
        return i;
      }
    }

    public BasicNodeData this[int i]
    {
      get
      {
        return (BasicNodeData)this.my_child[i];      
      }
    }

    /// <summary>
    /// Appends to the caller's list in pre-order: this node first, then each child's subtree in
    /// order.
    /// </summary>
    public void GetNodeList(ArrayList list_nodes)
    {
      list_nodes.Add(this);
      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      { 
        ((BasicNodeData)my_child[i]).GetNodeList(list_nodes);
      }
    }

    /// <summary>
    /// Depth-first search by guid, ignoring case. Returns the first match in pre-order, or null if
    /// there is none. It reads my_table on every node it visits.
    /// </summary>
    public BasicNodeData FindNode(string my_guid)
    {
      BasicNodeData b = null;
      if (string.Compare(my_guid, this.my_table.MyGuid, true) == 0)
      {
        b = this; // It's us!
      } 
      else
      {
        int c = my_child.Count;
        for (int i = 0; i < c; i++)
        {
          b = ((BasicNodeData)my_child[i]).FindNode(my_guid);
          if (b != null)
          {
            break; // Found it!
          }
        }
      }
      return b;
    }

    /// <summary>
    /// The index may equal Count, which appends. Anything below 0 or above Count throws before the
    /// list changes.
    /// </summary>
    public void ChildInsert(int k, BasicNodeData n)
    {
      int l = 0;
      int u = (my_child.Count);
      if (k < l || k > u)
      {
        throw new Exception("Cannot insert node {Index " + k.ToString() + " out of range}");
      }
      my_child.Insert(k, n);
    }

    /// <summary>
    /// Searches direct children only and removes only the first match; throws when no child has
    /// that guid.
    /// </summary>
    public void ChildDelete(string my_guid)
    {
      bool did = false;
      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      { 
        BasicNodeData bnd = (BasicNodeData)my_child[i];
        if (string.Compare(my_guid, bnd.my_table.MyGuid, true) == 0)
        {
          my_child.RemoveAt(i);
          did = true; // Done!
          break;
        }
      }

      if (!did)
      {
        throw new Exception("Cannot delete node {Guid not found}");
      }
    }

    /// <summary>
    /// Case-insensitive name match over direct children only, front to back; null when none
    /// matches.
    /// </summary>
    public BasicNodeData ChildFirst(string table_name)
    {
      BasicNodeData b = null;

      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      { 
        BasicNodeData bnd = (BasicNodeData)my_child[i];

        if (string.Compare(table_name, bnd.my_table.MyName, true) == 0)
        {
          b = bnd;
          break; // Found a match
        }
      }

      return b;
    }

    /// <summary>
    /// Walks from the end, turning the countdown into an index, so it returns the last matching
    /// child.
    /// </summary>
    public BasicNodeData ChildLast(string table_name)
    {
      BasicNodeData b = null;

      int c = my_child.Count;
      for (int i = c; i > 0; i--)
      { 
        int x = i - 1;
        BasicNodeData bnd = (BasicNodeData)my_child[x];

        if (string.Compare(table_name, bnd.my_table.MyName, true) == 0)
        {
          b = bnd;
          break; // Found a match
        }
      }

      return b;
    }

    /// <summary>
    /// Returns the first child with this table name whose IsPrimary field is true. If no such child
    /// is primary, it falls back to the first child with that name, and it returns null when no
    /// child has the name. Example: children A(false), A(true) return the second.
    /// </summary>
    public BasicNodeData ChildPrimary(string table_name)
    {
      BasicNodeData b = null;

      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      { 
        BasicNodeData bnd = (BasicNodeData)my_child[i];

        if (string.Compare(table_name, bnd.my_table.MyName, true) == 0)
        {
          if (b == null)
          {
            b = bnd;
          }

          if (bnd.my_table.FieldGet("IsPrimary").GetBoolean())
          {
            b = bnd;
            break; // Found a match
          }
        }
      }

      return b;
    }

    /// <summary>
    /// Builds a checksum tree of the same shape, each node taking its name, guid and CRC from its
    /// own table.
    /// </summary>
    public BasicNodeCRC CRC()
    {
      BasicNodeCRC nc = new BasicNodeCRC(my_table);

      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      {
        nc.my_child.Add(((BasicNodeData)my_child[i]).CRC());
      }

      return nc;
    }

    public string MarkupOut()
    {
      string o = string.Empty;

      o += "<Node>\r\n";

      if (this.in_cache)
      {
        // Output only the name and guid
        o += "\t<" + Table.MarkupRoot
          + " Name=\"" + my_table.MyName + "\" "
          + "Guid=\"" + my_table.MyGuid + "\" "
          + "/>\r\n";
      }
      else
      {
        // Output the whole data
        o += my_table.MarkupOut(TableModeMarkup.Normal);
      }

      // Iterate child nodes
      int c = my_child.Count;
      // The Child wrapper is written only when children exist, which matches the shape the parsers
      // read back.
      if (c > 0)
      {
        o += "\t<Child>\r\n";

        for (int i = 0; i < c; i++)
        {
          o += ((BasicNodeData)my_child[i]).MarkupOut();
        }

        o += "\t</Child>\r\n";
      } 

      o += "</Node>\r\n";
      return o;
    }

    /// <summary>
    /// Checks direct children only, for a case-insensitive table name match.
    /// </summary>
    public bool HasTable(string my_name)
    {
      bool b = false;

      int c = my_child.Count;
      if (c > 0)
      {
        for (int i = 0; i < c; i++)
        { 
          BasicNodeData bnd = (BasicNodeData)my_child[i];

          if (string.Compare(my_name, bnd.my_table.MyName, true) == 0)
          {
            b = true;
            break;
          }
        }
      }

      return b;
    }

  }

  /// <summary>
  /// Top level of a result tree: it has no row of its own, so its members mirror BasicNodeData but
  /// start from the children.
  /// </summary>
  public class BasicTreeData
  {
    public ArrayList my_child;
    /// <summary>
    /// Caller-owned value; it is set to null at construction and not read by this class.
    /// </summary>
    public object Tag;

    public BasicTreeData()
    {
      this.my_child = new ArrayList();
      this.Tag = null;
    }

    public int Count
    {
      get 
      {
        return this.my_child.Count;
      }
    }

    /// <summary>
    /// Total node count over all top-level subtrees; an empty tree gives 0 because there is no root
    /// row to count.
    /// </summary>
    public int Depth
    {
      get
      {
        int i = 0;
        foreach (BasicNodeData bnd in this.my_child)
        {
          i += bnd.Depth;
        }
        return i;
      }
    }

    public int Cached
    {
      get
      {
        int i = 0;
        foreach(BasicNodeData bnd in this.my_child)
        {
          i += bnd.Cached;
        }
        return i;
      }
    }

    public BasicNodeData this[int i]
    {
      get
      {
        return (BasicNodeData)this.my_child[i];      
      }
    }

    /// <summary>
    /// Returns a new list of every node in pre-order, covering the top-level subtrees one after
    /// another.
    /// </summary>
    public ArrayList GetNodeList()
    {
      ArrayList l = new ArrayList();
      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      { 
        ((BasicNodeData)my_child[i]).GetNodeList(l);
      }
      return l;
    }

    /// <summary>
    /// Returns the first pre-order match across the top-level subtrees in order, or null.
    /// </summary>
    public BasicNodeData FindNode(string my_guid)
    {
      BasicNodeData b = null;
      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      {
        // Recursion for each of the child nodes
        b = ((BasicNodeData)my_child[i]).FindNode(my_guid);
        if (b != null)
        {
          break; // A child found it!
        }
      }
      return b;
    }

    /// <summary>
    /// Same bounds rule as the node version: 0 to Count inclusive, otherwise an exception.
    /// </summary>
    public void ChildInsert(int k, BasicNodeData n)
    {
      int l = 0;
      int u = (my_child.Count);
      if (k < l || k > u)
      {
        throw new Exception("Cannot insert node {Index " + k.ToString() + " out of range}");
      }
      my_child.Insert(k, n);
    }

    /// <summary>
    /// Removes the first top-level node with the guid, ignoring case, and throws if none has it.
    /// </summary>
    public void ChildDelete(string my_guid)
    {
      bool did = false;
      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      { 
        BasicNodeData bnd = (BasicNodeData)my_child[i];
        if (string.Compare(my_guid, bnd.my_table.MyGuid, true) == 0)
        {
          my_child.RemoveAt(i);
          did = true; // Done!
          break;
        }
      }

      if (!did)
      {
        throw new Exception("Cannot delete node {Guid not found}");
      }
    }

    public BasicNodeData ChildFirst(string table_name)
    {
      BasicNodeData b = null;

      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      { 
        BasicNodeData bnd = (BasicNodeData)my_child[i];

        if (string.Compare(table_name, bnd.my_table.MyName, true) == 0)
        {
          b = bnd;
          break; // Found a match
        }
      }

      return b;
    }

    public BasicNodeData ChildLast(string table_name)
    {
      BasicNodeData b = null;

      int c = my_child.Count;
      for (int i = c; i > 0; i--)
      { 
        int x = i - 1;
        BasicNodeData bnd = (BasicNodeData)my_child[x];

        if (string.Compare(table_name, bnd.my_table.MyName, true) == 0)
        {
          b = bnd;
          break; // Found a match
        }
      }

      return b;
    }

    /// <summary>
    /// Prefers the first top-level node of that name whose IsPrimary is true, otherwise the first
    /// of that name.
    /// </summary>
    public BasicNodeData ChildPrimary(string table_name)
    {
      BasicNodeData b = null;

      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      { 
        BasicNodeData bnd = (BasicNodeData)my_child[i];

        if (string.Compare(table_name, bnd.my_table.MyName, true) == 0)
        {
          if (b == null)
          {
            b = bnd;
          }

          if (bnd.my_table.FieldGet("IsPrimary").GetBoolean())
          {
            b = bnd;
            break; // Found a match
          }
        }
      }

      return b;
    }

    /// <summary>
    /// Produces the checksum tree that BasicTreeSchema can keep in tree_crc as its cache.
    /// </summary>
    public BasicTreeCRC CRC()
    {
      BasicTreeCRC nt = new BasicTreeCRC();

      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      {
        nt.my_child.Add(((BasicNodeData)my_child[i]).CRC());
      }

      return nt;
    }

    /// <summary>
    /// Writes the top-level nodes in turn inside one Tree element, the root that Parse looks for.
    /// </summary>
    public string MarkupOut()
    {
      string o = string.Empty;

      o += "<Tree>\r\n";

      int c = my_child.Count;
      for (int i = 0; i < c; i++)
      {
        o += ((BasicNodeData)my_child[i]).MarkupOut();
      }

      o += "</Tree>\r\n";
      return o;
    }

  }
}
