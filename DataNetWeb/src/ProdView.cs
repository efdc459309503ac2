/*
 * Wraps client and illustration records in lists that stay sorted because each item is inserted at
 * its place, with no sort afterwards. Clients are ordered by Node without regard to case. Each
 * client owns a list of illustrations kept newest first by DateActivity. An illustration is
 * attached by matching its ParentGuid to a client's MyGuid, so clients must be added before their
 * illustrations.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Library;

namespace DataNetWeb
    {
    ///<summary>Wrapper for the prod_ill table item</summary>
    public class ProdIllItem
        {
        public TableBasic table;

        ///<summary>Constructor</summary>
        public ProdIllItem(TableBasic t)
            {
            this.table = t;
            }

        ///<summary>Compare two records</summary>
        public int Compare(ProdIllItem that)
            {
            // DateTime.Compare is negated so a later DateActivity sorts first: an item active
            // later than the other returns a negative value.
            int i = -1 * DateTime.Compare(this.table["DateActivity"].GetDateTime(), that.table["DateActivity"].GetDateTime());
            return i;
            }
        }


    ///<summary>Wrapper for a list of prod_ill table items</summary>
    public class ProdIllList
        {
        public ArrayList list;

        ///<summary>Constructor</summary>
        public ProdIllList()
            {
            this.list = new ArrayList();
            }
        ///<summary>Gets the number of items in the list</summary>
        public int Count
            {
            get { return this.list.Count; }
            }
        ///<summary>Gets an item in the list by its numeric index</summary>
        public ProdIllItem this[int i]
            {
            get { return (ProdIllItem)this.list[i]; }
            }
        ///<summary>Clears the list</summary>
        public void Clear()
            {
            this.list.Clear();
            }
        ///<summary>Adds an illustration to the list</summary>
        public int Add(ProdIllItem item)
            {
            int count = this.list.Count;
            int i;
            // Scans from the front for the first item this one sorts before. An item whose date
            // equals existing ones goes after them, so equal dates keep their arrival order. An
            // empty list takes the item at index 0.
            for (i = 0; i < count; i++)
                {
                if (item.Compare((ProdIllItem)this.list[i]) < 0)
                    break;
                }
            this.list.Insert(i, item);
            // The returned position is where the item landed, and it shifts whenever a later
            // insert lands ahead of it.
            return i;
            }
        }


    ///<summary>Wrapper for a item from the prod_data_client table,
    ///a list of illustration items from the prod_ill table and a set 
    ///of methods to manage this data</summary>
    public class ProdClientItem
        {
        public TableBasic table;
        /// <summary>
        /// Starts empty; ProdClientList.Add(ProdIllItem) inserts into it in DateActivity order.
        /// </summary>
        public ProdIllList illustrations;

        ///<summary>Constructor</summary>
        public ProdClientItem(TableBasic t)
            {
            this.table = t;
            this.illustrations = new ProdIllList();
            }

        ///<summary>Compare two records</summary>
        public int Compare(ProdClientItem that)
            {
            // Orders by Node ignoring case, so "abc" and "ABC" compare equal and keep the order in
            // which they were added.
            int i = string.Compare(this.table["Node"].GetString(), that.table["Node"].GetString(), true);
            return i;
            }
        }


    ///<summary>Wrapper for a list of prod_data_client items</summary>
    public class ProdClientList
        {
        public ArrayList list;

        ///<summary>Constructor</summary>
        public ProdClientList()
            {
            this.list = new ArrayList();
            }
        ///<summary>Gets the number of items in the list</summary>
        public int Count
            {
            get { return this.list.Count; }
            }
        ///<summary>Gets an item in the list by its numeric index</summary>
        public ProdClientItem this[int i]
            {
            get { return (ProdClientItem)this.list[i]; }
            }
        ///<summary>Clears the list</summary>
        public void Clear()
            {
            this.list.Clear();
            }

        ///<summary>Adds an item to the list</summary>
        public int Add(ProdClientItem item)
            {
            int count = this.list.Count;
            int i;
            // Same insertion rule as for illustrations: the new client goes before the first entry
            // it sorts before, and after any entry with an equal Node.
            for (i = 0; i < count; i++)
                {
                ProdClientItem test = (ProdClientItem)this.list[i];
                if (item.Compare(test) < 0)
                    break;
                }
            this.list.Insert(i, item);
            return i;
            }

        ///<summary>Adds an illustration to the appropriate (based on Guid)
        ///item in the list (had better already be there)</summary>
        public int Add(ProdIllItem i)
            {
            int index = -1;
            int count = list.Count;
            for (int k = 0; k < count; k++)
                {
                ProdClientItem item = (ProdClientItem)this.list[k];
                // Guids are matched without regard to case, and the first matching client takes
                // the illustration.
                if (string.Compare(item.table.MyGuid, i.table.ParentGuid, true) == 0)
                    {
                    index = item.illustrations.Add(i);
                    break;
                    }
                }
            // This is the illustration's index within that client's list, not the client's index;
            // -1 means no client matched and the illustration was stored nowhere.
            return index;
            }
        }
    }
