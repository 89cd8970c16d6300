/*
 * Lookups on LINQ to XML elements that tolerate gaps: missing attributes or children, and integers
 * that fail to parse, yield the given default, and names are built from the namespace prefixes in
 * scope.
 */
using System;
using System.Xml.Linq;

namespace WikiPathways
{
  internal static class XElementExtensions
  {
    const string DefaultNamespacePrefix = "ns1";

    public static string GetStringAttribute(this XElement element, XName name, string def = null)
    {
      var attrib = element.Attribute(name);
      if( attrib != null ) return attrib.Value;
      return def;
    }

    public static int GetIntAttribute(this XElement element, XName name, int def = 0)
    {
      var attrib = element.Attribute(name);
      if( attrib == null ) return def;
      int value;
      // Non-numeric text such as "12a", or a number out of int range, falls back to def, which is
      // 0 unless given.
      if( !int.TryParse(attrib.Value, out value) ) return def;
      return value;
    }

    public static string GetElementStringValue(this XElement source, XName elementName, string def = null)
    {
      var element = source.Element(elementName);
      if( element != null ) return element.Value;
      return def;
    }

    public static int GetElementIntValue(this XElement source, XName elementName, int def = 0)
    {
      var elt = source.Element(elementName);
      if( elt == null ) return def;
      int value;
      if( !int.TryParse(elt.Value, out value) ) return def;
      return value;
    }

    public static XName GetElementName(this XElement container, string elementName, string nsPrefix = DefaultNamespacePrefix)
    {
      // An undeclared prefix yields null here, so the name falls back to no namespace instead of
      // failing.
      XNamespace ns = container.GetNamespaceOfPrefix(nsPrefix);
      var xmlns = ns == null ? string.Empty : ns.NamespaceName;
      return XName.Get(elementName, xmlns);
    }
  }
}
