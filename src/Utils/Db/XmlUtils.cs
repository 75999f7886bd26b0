/*
 * Reads single values from an XML tree by element name, searching all descendants and taking the
 * first match in document order. Every typed reader builds on YankAsString. Each returns a default
 * (false, Guid.Empty or 0) when the element is missing or its text does not parse, instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Caldafen.Bigbox.Utils.Db
{
    internal class XmlUtils
    {

        public static bool YankAsBool(XElement elem, String elName)
        {
            bool value;
            // bool.TryParse accepts "true" or "false" in any letter case, with surrounding spaces
            // allowed. Null and any other text give false.
            if (bool.TryParse(YankAsString(elem, elName), out value))
            {
                return value;
            }
            else
            {
                return false;
            }
        }

        public static Guid YankAsGuid(XElement elem, String elName)
        {
            Guid value;
            if (Guid.TryParse(YankAsString(elem, elName), out value))
            {
                return value;
            }
            else
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Reads a whole-number percentage and divides it by 100, so "75" gives 0.75. A value from
        /// 101 to 127 gives 0, and text outside the sbyte range fails to parse, which also gives 0.
        /// </summary>
        public static Double YankAsPercent01(XElement elem, String elName)
        {
            sbyte valueSB = YankAsSByte(elem, elName);
            if (valueSB <= 100)
            {
                return ((Double)valueSB) / 100;
            }
            else
            {
                return 0;
            }
        }

        public static sbyte YankAsSByte(XElement elem, String elName)
        {
            sbyte value;
            if (sbyte.TryParse(YankAsString(elem, elName), out value))
            {
                return value;
            }
            else
            {
                return 0;
            }
        }

        public static string YankAsString(XElement elem, string elName)
        {
            // Descendants finds matches at any depth, so a nested element with the same name is
            // returned if it comes first in the document.
            IEnumerable<XElement> elements = elem.Descendants(elName);
            if (elements.Count() > 0)
            {
                XElement elementValue = elements.First();
                if (elementValue != null)
                {
                    // The string cast returns the concatenated text of the element and all its
                    // children.
                    return (String)elementValue;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: " A , B,C " gives ["A", "B", "C"]. Empty text gives an array holding one empty
        /// string, not an empty array, and a missing element gives null.
        /// </summary>
        public static String[] YankAsStringArray(XElement elem, string elName, char delimiter = ',')
        {
            IEnumerable<XElement> elements = elem.Descendants(elName);
            if (elements.Count() > 0)
            {
                XElement elementValue = elements.First();
                if (elementValue != null)
                {
                    String[] segments = ((String)elementValue).Split(delimiter);
                    for (int i = 0; i < segments.Length; i++)
                    {
                        segments[i] = segments[i].Trim();
                    }
                    return segments;
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts 0 to 65535. Anything else, or a missing element, gives 0.
        /// </summary>
        public static ushort YankAsUInt16(XElement elem, String elName)
        {
            ushort value;
            if (ushort.TryParse(YankAsString(elem, elName), out value))
            {
                return value;
            }
            else
            {
                return 0;
            }
        }
    }

}
