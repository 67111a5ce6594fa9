/*
 * Holds one checklist page: its elements, stored as an XML "elements" array, and its uid.
 */
using System.Collections.Generic;

namespace Dalvatro
{
    public class ChecklistPage
    {
        [System.Xml.Serialization.XmlArray("elements"), System.Xml.Serialization.XmlArrayItem("ChecklistElement")]
        public List<ChecklistElement> elements = new List<ChecklistElement>();
        public int uid = -1;
    }
}
