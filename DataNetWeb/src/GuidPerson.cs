/*
 * Adds household and person identifiers to the user identifier. They are filled from a chain of
 * table,guid pairs or from XML, and written back as XML after the user element.
 */
using System.Xml;
namespace DataNetWeb
{
public class GuidPerson:GuidUser
{
  public string id_household;
  public string id_person;
  
  
  
  
  public GuidPerson()
  {
    id_household=string.Empty;
    id_person=string.Empty;
  }
  
  
  
  
  
  
  /// <summary>
  /// Person and Household matches leave found false, so ParseChain keeps walking the chain; only
  /// the base UserProfile match ends it.
  /// </summary>
  protected override bool ChainLink(string the_table,string the_guid)
  {
    bool found=false;
    if(string.Compare(the_table,"Person",true)==0)
      id_person=the_guid;
    else if(string.Compare(the_table,"Household",true)==0)
      id_household=the_guid;
    else
      found=base.ChainLink(the_table,the_guid);
    return found;
  }
  
  
  
  protected override void XmlPull(XmlElement e_root)
  {
    base.XmlPull(e_root);
    XmlElement e_tag=e_root["Household"];
    if(e_tag!=null)
    {
      if(e_tag.HasAttribute("Data")) id_household=e_tag.GetAttribute("Data");
    }
    e_tag=e_root["Person"];
    if(e_tag!=null)
    {
      if(e_tag.HasAttribute("Data")) id_person=e_tag.GetAttribute("Data");
    }
  }
  
  
  protected override void XmlPush(XmlElement e_root)
  {
    // The base runs first, so the output order is User, Household, Person.
    base.XmlPush(e_root);
    XmlElement e_tag;
    e_tag=e_root.OwnerDocument.CreateElement("Household");
    e_tag.SetAttribute("Data",id_household);
    e_root.AppendChild(e_tag);
    e_tag=e_root.OwnerDocument.CreateElement("Person");
    e_tag.SetAttribute("Data",id_person);
    e_root.AppendChild(e_tag);
  }
}
}
