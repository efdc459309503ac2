/*
 * Stores a named data object with an optional tag, which stays null when the two-argument
 * constructor is used; the item's text form is its name.
 */
namespace Library
{
    public class ProfileItem
    {
        public string ItemName;
        public object ItemData;
        public object ItemTag;

        public ProfileItem(string i_name, object i_data)
        {
            ItemName = i_name;
            ItemData = i_data;
            ItemTag = null;
        }

        public ProfileItem(string i_name, object i_data, object i_tag)
        {
            ItemName = i_name;
            ItemData = i_data;
            ItemTag = i_tag;
        }

        public override string ToString()
        {
            return ItemName;
        }
    }
}
