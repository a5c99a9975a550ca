using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace RFC
{
    /// <summary>
    /// An XML element holding one object's values as child elements. Item(key, value) is get-or-add:
    /// on an element that already holds the key it returns the stored value (reading with a default),
    /// otherwise it writes the value and returns it. An enum is read by member name or by file label, a byte[] is kept as
    /// base64. A value that is not a primitive, string, enum, Guid or byte[]
    /// (a point, a distribution) is kept as one child per public member of those kinds and read back into a new object.
    /// </summary>
    public partial class XObjectElement : XElement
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
                Add(IsSimple(typeof(T)) ? new XElement(key, ToText(value)) : new XElement(key, Members(typeof(T)).Select(m => new XElement(m.Name, ToText(m.Get(value))))));
                return value;
            }
            if (IsSimple(typeof(T)))
                return (T)FromText(typeof(T), x.Value, value);
            if (!x.HasElements)
            {
                hadIssue = true;
                return value;
            }
            object read = Activator.CreateInstance(typeof(T));
            foreach (var m in Members(typeof(T)))
            {
                XElement xm = x.Element(m.Name);
                if (xm != null)
                    m.Set(read, FromText(m.Type, xm.Value, m.Get(read)));
            }
            return (T)read;
        }

        private static bool IsSimple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(Guid) || t == typeof(DateTime) || t == typeof(byte[]);
        }

        /// <summary>The public fields and read-write properties of a simple type.</summary>
        private static IEnumerable<(string Name, Type Type, Func<object, object> Get, Action<object, object> Set)> Members(Type t)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => IsSimple(f.FieldType) && !f.IsInitOnly))
                yield return (f.Name, f.FieldType, o => f.GetValue(o), (o, v) => f.SetValue(o, v));
            foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => IsSimple(p.PropertyType) && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
                yield return (p.Name, p.PropertyType, o => p.GetValue(o), (o, v) => p.SetValue(o, v));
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
                case byte[] b: return Convert.ToBase64String(b);
                case IFormattable fm: return fm.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        private static object FromText(Type type, string text, object fallback)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (t == typeof(string))
                    return text;
                if (t.IsEnum)
                    return Enum.IsDefined(t, text) ? Enum.Parse(t, text)
                        : t.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.GetCustomAttribute<DescriptionWithFileLabelAttribute>()?.FileLabel == text)?.GetValue(null) ?? Enum.Parse(t, text);
                if (t == typeof(byte[]))
                    return Convert.FromBase64String(text);
                if (t == typeof(Guid))
                    return Guid.Parse(text);
                return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException || ex is OverflowException)
            {
                hadIssue = true;
                return fallback;
            }
        }
    }
}
