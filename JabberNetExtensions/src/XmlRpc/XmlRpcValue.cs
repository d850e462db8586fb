/*
 * Converts between .NET values and XML-RPC value elements in the jabber:iq:rpc namespace. Encode
 * and Param write outgoing values, recursing into dictionaries and sequences. DecodeParams and
 * Decode read incoming values into bool, int, double, string, ArrayList or Dictionary<string,
 * object>. Convert then shapes a decoded value to a declared parameter or return type. Numbers are
 * written and parsed with the invariant culture, so the text doesn't depend on the machine's
 * locale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace JabberNetExtensions.XmlRpc
{
    /// <summary>
    /// Writes and reads XML-RPC values (string, boolean, int, double, array, struct) and converts
    /// what was read to the types a method declares: arrays become List&lt;T&gt; (or T[]), structs
    /// Dictionary&lt;string, object&gt;.
    /// </summary>
    internal static class XmlRpcValue
    {
        private const string NS = XmppXmlRpc.RpcNS;

        public static XmlElement Param(XmlDocument doc, object value)
        {
            XmlElement param = doc.CreateElement("param", NS);
            param.AppendChild(Encode(doc, value));
            return param;
        }

        public static XmlElement Encode(XmlDocument doc, object value)
        {
            XmlElement v = doc.CreateElement("value", NS);
            XmlElement t;
            // The order of the tests matters: a dictionary is also enumerable and so is a string,
            // so struct is tried before array and strings are kept out of the array branch.
            if (value is bool)
            {
                t = Typed(doc, v, "boolean");
                t.InnerText = (bool)value ? "1" : "0";
            }
            else if (value is int)
            {
                t = Typed(doc, v, "int");
                t.InnerText = ((int)value).ToString(CultureInfo.InvariantCulture);
            }
            else if (value is double)
            {
                t = Typed(doc, v, "double");
                // The round-trip format R keeps every digit needed to read back the same double.
                t.InnerText = ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            else if (value is IDictionary)
            {
                t = Typed(doc, v, "struct");
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    XmlElement member = doc.CreateElement("member", NS);
                    XmlElement name = doc.CreateElement("name", NS);
                    name.InnerText = entry.Key.ToString();
                    member.AppendChild(name);
                    member.AppendChild(Encode(doc, entry.Value));
                    t.AppendChild(member);
                }
            }
            else if (value is IEnumerable && !(value is string))
            {
                XmlElement data = doc.CreateElement("data", NS);
                Typed(doc, v, "array").AppendChild(data);
                foreach (object item in (IEnumerable)value)
                    data.AppendChild(Encode(doc, item));
            }
            else
            {
                t = Typed(doc, v, "string");
                // Every other type, null included, is sent as a string: null becomes an empty
                // string, and a long 5 becomes the string 5.
                t.InnerText = value == null ? "" : value.ToString();
            }
            return v;
        }

        private static XmlElement Typed(XmlDocument doc, XmlElement value, string type)
        {
            XmlElement t = doc.CreateElement(type, NS);
            value.AppendChild(t);
            return t;
        }

        public static ArrayList DecodeParams(XmlElement paramS)
        {
            ArrayList values = new ArrayList();
            // A null params element gives an empty list; whitespace and other non-param nodes are
            // skipped.
            if (paramS != null)
                foreach (XmlNode param in paramS.ChildNodes)
                    if (param is XmlElement && param.LocalName == "param")
                        values.Add(Decode(param["value", NS]));
            return values;
        }

        /// <summary>Reads a &lt;value&gt;: arrays become ArrayList, structs Dictionary&lt;string, object&gt;.</summary>
        public static object Decode(XmlElement value)
        {
            XmlElement t = null;
            foreach (XmlNode n in value.ChildNodes)
                if (n is XmlElement)
                {
                    t = (XmlElement)n;
                    break;
                }
            // A value with no type element is a string in XML-RPC, so its text is returned.
            if (t == null)
                return value.InnerText;
            switch (t.LocalName)
            {
                case "boolean":
                    // Only 1 reads as true; 0 or any other text reads as false.
                    return t.InnerText.Trim() == "1";
                case "int":
                // i4 is the XML-RPC alias of int.
                case "i4":
                    return int.Parse(t.InnerText.Trim(), CultureInfo.InvariantCulture);
                case "double":
                    return double.Parse(t.InnerText.Trim(), CultureInfo.InvariantCulture);
                case "array":
                    ArrayList items = new ArrayList();
                    XmlElement data = t["data", NS];
                    if (data != null)
                        foreach (XmlNode n in data.ChildNodes)
                            if (n is XmlElement && n.LocalName == "value")
                                items.Add(Decode((XmlElement)n));
                    return items;
                case "struct":
                    Dictionary<string, object> members = new Dictionary<string, object>();
                    foreach (XmlNode n in t.ChildNodes)
                        if (n is XmlElement && n.LocalName == "member")
                            members[n["name", NS].InnerText] = Decode(n["value", NS]);
                    return members;
                default:
                    return t.InnerText;
            }
        }

        /// <summary>Converts a read value to the declared type.</summary>
        public static object Convert(object value, Type type)
        {
            if (type == typeof(void) || value == null)
                return null;
            // An ArrayList that the target type can't hold directly is rebuilt item by item.
            // Example: ArrayList {1, 2} converted to int[] fills a List<int> and copies it into an
            // int[2], while converted to List<int> the built list itself is returned.
            if (value is ArrayList && !type.IsInstanceOfType(value))
            {
                Type item = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
                foreach (object o in (ArrayList)value)
                    list.Add(Convert(o, item));
                if (!type.IsArray)
                    return list;
                Array array = Array.CreateInstance(item, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            // Values already of the type pass unchanged, so an ArrayList goes through as it is for
            // object or IList targets.
            if (type.IsInstanceOfType(value))
                return value;
            // Otherwise ChangeType converts, for example int 5 to long 5 or string "3" to int 3,
            // and throws when no conversion exists.
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
