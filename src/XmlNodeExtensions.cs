using System.Linq;
using System.Xml;

public static class XmlNodeExtensions
{
    public static bool Check(this XmlNode node, string attribute)
    {
        return node.Attributes[attribute] != null;
    }

    /// <summary>
    /// Throws when the node has an attribute that is not in the allowed list.
    /// </summary>
    public static void ContainsOnly(this XmlNode node, string id, params string[] allowed)
    {
        foreach (XmlAttribute attribute in node.Attributes)
        {
            if (!allowed.Contains(attribute.Name))
            {
                throw new XmlLoaderException("In " + id + " there is an attribute that is not supported: " + attribute.Name);
            }
        }
    }
}
