namespace RFC
{
    /// <summary>An object that writes itself into, and reads itself back from, an XObjectElement.</summary>
    public interface IXMLConvertible
    {
        void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc);
        XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc);
    }
}
