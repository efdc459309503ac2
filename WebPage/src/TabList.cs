/*
 * Holds an ordered list of TabItem objects in a public ArrayList, with a count, a typed indexer
 * and lookup by name.
 */
using System.Collections;
using System.Web;

namespace WebPage
{
    public class TabList
    {
        public ArrayList List;

        public TabList()
        {
            List = new ArrayList();
        }
        public int Count
        {
            get
            {
                return List.Count;
            }
        }
        public TabItem this[int i]
        {
            get
            {
                return (TabItem)List[i];
            }
        }
        /// <summary>
        /// Returns the index of the first tab whose name matches ignoring case, or -1 if none does.
        /// The indexer's cast throws if the list holds something other than a TabItem.
        /// </summary>
        public int Find(string name)
        {
            int result = -1;
            for (int i = 0, j = Count; i < j; i++)
            {
                TabItem tab = this[i];
                if (string.Compare(name, tab.Name, true) == 0)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

    }
}
