/*
 * Keeps a project's observable list of user-defined support functions, with lookup by UUID,
 * copying, XML round-tripping and unit conversion. After restoreDefaults the list field is null,
 * and the next read through the property rebuilds it as a single default entry, so code that goes
 * through the property never sees null. toXML stores the entries as child elements under one
 * container element, and fromXML reads them back in order.
 */
using SolveTor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;


namespace SolveTor
{
    public class SolveTorFunctionLibrary : RFC.FunctionLibrary
    {
        /// <summary>
        /// A new library starts with an empty list, not with the default entry the getter would
        /// create.
        /// </summary>
        public SolveTorFunctionLibrary()
        {
            _userDefinedSupportFunctions.Clear();
        }

        /// <summary>
        /// The copy gets a fresh collection that holds the other library's entries.
        /// </summary>
        public SolveTorFunctionLibrary(SolveTorFunctionLibrary other)
        {
            copyFrom(other);
        }

        public void restoreDefaults()
        {
            // Setting the field directly to null raises no change notification. The next property
            // read rebuilds the list with one default entry.
            _userDefinedSupportFunctions = null;
        }

        public bool DoesFunctionExist(string function_id)
        {
            if (string.IsNullOrWhiteSpace(function_id)) return false;

            // Lookup reads through the property, so a list cleared by restoreDefaults is rebuilt
            // before it is searched.
            var index = get_index_of_function(function_id, true);
            return index != -1;
        }

        private ObservableCollection<RFC.UserDefSupport.UserDefinedSupport> _userDefinedSupportFunctions = new ObservableCollection<RFC.UserDefSupport.UserDefinedSupport>();

        public ObservableCollection<RFC.UserDefSupport.UserDefinedSupport> UserDefinedSupportFunctions
        {
            get
            {
                // A null list becomes a collection with one default support, so restoreDefaults
                // followed by any read leaves exactly one entry.
                if (_userDefinedSupportFunctions == null)
                {
                    _userDefinedSupportFunctions = new ObservableCollection<RFC.UserDefSupport.UserDefinedSupport>();

                    _userDefinedSupportFunctions.Add(new RFC.UserDefSupport.UserDefinedSupport());
                }

                return _userDefinedSupportFunctions;
            }

            set
            {
                // Assigning the same instance raises nothing, while any different instance,
                // including null, raises PropertyChanged.
                if (_userDefinedSupportFunctions != value)
                {
                    _userDefinedSupportFunctions = value;
                    this.RaisePropertyChanged(nameof(UserDefinedSupportFunctions));
                }
            }
        }

        public int get_index_of_function(string function_id, bool suppress_assert = false)
        {
            // Linear search by UUID that returns the first match's position or -1. For example,
            // with UUIDs a, b, b, looking up b returns 1.
            for (int ii = 0; ii < UserDefinedSupportFunctions.Count; ++ii)
            {
                if (UserDefinedSupportFunctions[ii].UUID == function_id)
                {

                    return ii;
                }
            }

            return -1;
        }

        public virtual void copyFrom(SolveTorFunctionLibrary other)
        {
            // The field is assigned directly, so no change notification is raised. Reading other's
            // property can itself rebuild other's list if that list was null.
            this._userDefinedSupportFunctions = new ObservableCollection<RFC.UserDefSupport.UserDefinedSupport>();
            foreach (RFC.UserDefSupport.UserDefinedSupport other_one in other.UserDefinedSupportFunctions) 
            {
                this._userDefinedSupportFunctions.Add(other_one);
            } 
        }

        public override void fromXML(RFC.XObjectElement xFunctionLibrary, RFC.XDocumentWithMetadata xDoc)
        {
            if (xFunctionLibrary == null) return;
            xFunctionLibrary.Item("UserDefinedSupportCount", 0);
            // The list is replaced only when the container element is found and is not the library
            // element itself. Otherwise the current list is kept.
            RFC.XObjectElement stages = xFunctionLibrary.ObjectElement("UserDefinedSupports");
            if (stages != null)
            {
                if (!stages.Equals(xFunctionLibrary))
                {
                    // Assigning through the setter raises PropertyChanged before any entries are
                    // added.
                    UserDefinedSupportFunctions = new ObservableCollection< RFC.UserDefSupport.UserDefinedSupport>();
                    foreach (var stageEle in stages.ObjectElements())
                    {
                        RFC.UserDefSupport.UserDefinedSupport func = new RFC.UserDefSupport.UserDefinedSupport();
                        func.fromXML(stageEle, xDoc);

                        UserDefinedSupportFunctions.Add(func);
                    }
                }
            }
        }

        public override RFC.XObjectElement toXML(RFC.XObjectElement xFunctionLibrary, RFC.XDocumentWithMetadata xDoc)
        {
            // Both the count and the container are written, but fromXML rebuilds the list from the
            // container's children alone.
            xFunctionLibrary.Add(new RFC.XObjectElement("UserDefinedSupportCount", typeof(int), this.UserDefinedSupportFunctions.Count));
            RFC.XObjectElement func_ele = new RFC.XObjectElement("UserDefinedSupports", typeof(List<RFC.UserDefSupport.UserDefSupportPoints>));
            foreach (RFC.UserDefSupport.UserDefinedSupport func in UserDefinedSupportFunctions)
            {
                func_ele.Add(func.toXML(new RFC.XObjectElement("one_function", func.GetType()), xDoc));
            }
            xFunctionLibrary.Add(func_ele);

            return xFunctionLibrary;
        }

        public void ConvertToUnit(RFC.Units oldUnit, RFC.Units newUnit)
        {
            foreach (RFC.UserDefSupport.UserDefinedSupport func in UserDefinedSupportFunctions)
            {
                func.ConvertToUnit(oldUnit, newUnit);
            }
        }

    }
}
