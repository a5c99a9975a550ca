/*
 * Holds a named results filter, a filter string plus user-created and probabilistic flags, written
 * to and read from an XObjectElement under keys equal to the property names.
 */
using System;
using RFC;

namespace SolveTor
{
    public class ResultsFilter
    {
        /// <summary>
        /// Each new instance gets a fresh GUID; fromXML replaces it with the stored one.
        /// </summary>
        public string ID { get; set; } = Guid.NewGuid().ToString();

        #region constructors

        public ResultsFilter()
        {
        }

        #endregion
        #region accessors

        public string Name { get; set; }
        public string filterString { get; set; }
        public bool isUserCreated { get; set; }
        public bool isProbabilistic { get; set; }

        #endregion

        public XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            xElement.Item(nameof(ID), ID);
            xElement.Item(nameof(Name), Name);
            xElement.Item(nameof(isUserCreated), isUserCreated);
            xElement.Item(nameof(isProbabilistic), isProbabilistic);
            xElement.Item(nameof(filterString), filterString);
            return xElement;
        }

        public void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // Each read passes the current value as its second argument and uses the same nameof
            // keys that toXML writes, so renaming a property changes its stored key.
            ID = xElement.Item(nameof(ID), ID);
            Name = xElement.Item(nameof(Name), Name);
            isUserCreated = xElement.Item(nameof(isUserCreated), isUserCreated);
            isProbabilistic = xElement.Item(nameof(isProbabilistic), isProbabilistic);
            filterString = xElement.Item(nameof(filterString), filterString);
        }
    }
}
