/*
 * Holds a user identifier that can be filled from a tab-separated chain of table,guid pairs or
 * from XML, and written back as XML; subclasses extend ChainLink, XmlPull and XmlPush, calling the
 * base.
 */
using System.Xml;
namespace DataNetWeb
{
public class GuidUser
{
  public string id_user;
  
  
  
  
  public GuidUser()
  {
    id_user=string.Empty;
  }
  
  
  
  
  
  public void ParseChain(Library.TableBasic t)
  {
    // Puts the table's own name and guid first, so it is matched before the pairs already held in
    // Tag.
    string tag=t.MyName+","+t.MyGuid+"\t"+t.Tag;
    ParseChain(tag);
  }
  
  public void ParseChain(string tag)
  {
    string list=tag;
    string[] items=list.Split('\t');
    foreach(string item in items)
    {
      // Splits at the first comma; e.g. "Person,p1\tUserProfile,u1" sets the person, then the
      // user, and the walk stops once ChainLink returns true.
      int i=item.IndexOf(',');
      string the_table=item.Substring(0,i);
      string the_guid=item.Substring(i+1);
      if(ChainLink(the_table,the_guid))
        break;
    }
    return;
  }
  
  
  
  
  
  
  
  
  
  
  public void MarkupIn(string xml)
  {
    // Unparseable XML is ignored, and fields keep their prior values, as they do for absent
    // elements or attributes.
    try
    {
      XmlDocument xd_doc=new XmlDocument();
      xd_doc.LoadXml(xml);
      XmlElement e_root=xd_doc.DocumentElement;
      if(e_root!=null) XmlPull(e_root);
    }
    catch
    {
    }
  }
  
  
  public string MarkupOut()
  {
    XmlDocument xd_doc=new XmlDocument();
    XmlElement  e_root=xd_doc.CreateElement("Guid");
    xd_doc.AppendChild(e_root);
    XmlPush(e_root);
    return xd_doc.OuterXml;
  }
  
  
  
  
  
  protected virtual bool ChainLink(string the_table,string the_guid)
  {
    bool found=false;
    if(string.Compare(the_table,"UserProfile",true)==0)
    {
      id_user=the_guid;
      found=true;
    }
    return found;
  }
  
  
  protected virtual void XmlPull(XmlElement e_root)
  {
    XmlElement e_tag=e_root["User"];
    if(e_tag!=null)
    {
      if(e_tag.HasAttribute("Data")) id_user=e_tag.GetAttribute("Data");
    }
  }
  
  
  
  protected virtual void XmlPush(XmlElement e_root)
  {
    XmlElement e_tag=e_root.OwnerDocument.CreateElement("User");
    e_tag.SetAttribute("Data",id_user);
    e_root.AppendChild(e_tag);
  }
}
}
