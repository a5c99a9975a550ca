namespace RFC
{
    /// <summary>The user's functions kept with a project and written in its file.</summary>
    public abstract class FunctionLibrary : PropertyChangedRaiser, IXMLConvertible
    {
        public abstract void fromXML(XObjectElement xFunctionLibrary, XDocumentWithMetadata xDoc);

        public abstract XObjectElement toXML(XObjectElement xFunctionLibrary, XDocumentWithMetadata xDoc);
    }
}
