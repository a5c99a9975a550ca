using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace RFC
{
    /// <summary>
    /// An XML element holding one object's values as child elements. Item(key, value) is get-or-add:
    /// on an element that already holds the key it returns the stored value (reading with a default),
    /// otherwise it writes the value and returns it.
    /// </summary>
    public class XObjectElement : XElement
    {
        public const string TYPE_ATTRIBUTE = "Type";

        public XObjectElement(string name, Type type) : base(name)
        {
            if (type != null)
                SetAttributeValue(TYPE_ATTRIBUTE, type.FullName);
        }

        public XObjectElement(string name, Type type, XDocumentWithMetadata doc) : this(name, type) { }

        /// <summary>An element holding one value as its text.</summary>
        public XObjectElement(string name, Type type, object value) : this(name, type)
        {
            Value = ToText(value);
        }

        public XObjectElement(XElement other) : base(other) { }

        /// <summary>Set when a stored value could not be read as the type asked for (the default was taken); callers clear it.</summary>
        public static bool hadIssue;

        /// <summary>The full name of the type the element was written for.</summary>
        public string ValueType
        {
            get { return (string)Attribute(TYPE_ATTRIBUTE); }
            set { SetAttributeValue(TYPE_ATTRIBUTE, value); }
        }

        public T Item<T>(string key, T value)
        {
            XElement x = Element(key);
            if (x == null)
            {
                Add(new XElement(key, ToText(value)));
                return value;
            }
            return FromText<T>(x.Value, value);
        }

        /// <summary>The child element of that name, as an XObjectElement in place of the plain one; null if there is none.</summary>
        public XObjectElement ObjectElement(string name)
        {
            return AsObjectElement(Element(name));
        }

        public IEnumerable<XObjectElement> ObjectElements()
        {
            return Elements().ToList().Select(AsObjectElement);
        }

        public IEnumerable<XObjectElement> ObjectElements(string name)
        {
            return Elements(name).ToList().Select(AsObjectElement);
        }

        private static XObjectElement AsObjectElement(XElement x)
        {
            if (x == null || x is XObjectElement)
                return (XObjectElement)x;
            var ox = new XObjectElement(x);
            x.ReplaceWith(ox);
            return ox;
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case null: return "";
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable fm: return fm.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        private static T FromText<T>(string text, T fallback)
        {
            Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (t == typeof(string))
                    return (T)(object)text;
                if (t.IsEnum)
                    return (T)Enum.Parse(t, text);
                if (t == typeof(Guid))
                    return (T)(object)Guid.Parse(text);
                return (T)Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException || ex is OverflowException)
            {
                hadIssue = true;
                return fallback;
            }
        }
    }
}
