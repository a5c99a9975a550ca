using System;

namespace RFC
{
    /// <summary>Shows a member in the property editor: its label, allowed range ("[a,b]", "(a,inf)" …), unit kind and member name.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DisplayPropertyAttribute : Attribute
    {
        public string displayString;
        public string rangeString;
        public Unit.UnitType unitType = Unit.UnitType.DIMENSIONLESS;
        public string propertyName;

        public DisplayPropertyAttribute(string displayString, string propertyName)
        {
            this.displayString = displayString;
            this.propertyName = propertyName;
        }

        public DisplayPropertyAttribute(string displayString, Unit.UnitType unitType, string propertyName) : this(displayString, propertyName)
        {
            this.unitType = unitType;
        }

        public DisplayPropertyAttribute(string displayString, string rangeString, Unit.UnitType unitType, string propertyName) : this(displayString, unitType, propertyName)
        {
            this.rangeString = rangeString;
        }
    }

    /// <summary>Edits the member with a combo box of the enum's values (their descriptions).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ComboPropertyAttribute : Attribute
    {
        public Type enumType;
        /// <summary>The description of the item under which the member's sub dialog is offered, if any.</summary>
        public string subDialogItem;

        public ComboPropertyAttribute(Type enumType, string subDialogItem = null)
        {
            this.enumType = enumType;
            this.subDialogItem = subDialogItem;
        }
    }

    /// <summary>A change of this member rebuilds the property tree.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ResettingPropertyAttribute : Attribute { }

    /// <summary>The member is edited in a sub dialog, named when there are several kinds.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SubDialogPropertyAttribute : Attribute
    {
        public string dialogName;

        public SubDialogPropertyAttribute(string dialogName = null)
        {
            this.dialogName = dialogName;
        }
    }

    /// <summary>The member may be given a statistical distribution (kept in the owner's StatsDictionary under the member name).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class StatisticalPropertyAttribute : Attribute { }

    /// <summary>Whether the member can be searched for in the editor and is shown before any search.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SearchablePropertyAttribute : Attribute
    {
        public bool isSearchable;
        public bool isDisplayedByDefault;

        public SearchablePropertyAttribute(bool isSearchable, bool isDisplayedByDefault)
        {
            this.isSearchable = isSearchable;
            this.isDisplayedByDefault = isDisplayedByDefault;
        }
    }

    /// <summary>
    /// Edits a string member with a combo of items of the given type taken from the project:
    /// shows displayMember of each item and stores its valueMember in the member propertyName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ListComboPropertyDataPropertyAttribute : Attribute
    {
        public Type itemType;
        public string displayMember;
        public string propertyName;
        public string valueMember;

        public ListComboPropertyDataPropertyAttribute(Type itemType, string displayMember, string propertyName, string valueMember)
        {
            this.itemType = itemType;
            this.displayMember = displayMember;
            this.propertyName = propertyName;
            this.valueMember = valueMember;
        }
    }

    public enum SearchableSelectorLocation
    {
        ABOVE,
        BELOW
    }

    /// <summary>
    /// A selector member whose choices each bring their own property tree: valueGetter(choice) gives the object
    /// behind a choice (null when it is not the selected one), typeGetter(object) the choice for an object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SearchableSelectorPropertyAttribute : Attribute
    {
        public string valueGetter;
        public string typeGetter;
        public SearchableSelectorLocation selfTreePanel;
        public SearchableSelectorLocation libTreePanel;
        public bool expandSelfTreeOnSelect;
        public bool expandLibTreeOnSelect;
        public bool isClearable;

        public SearchableSelectorPropertyAttribute(string valueGetter, string typeGetter,
            SearchableSelectorLocation selfTreePanel = SearchableSelectorLocation.BELOW, SearchableSelectorLocation libTreePanel = SearchableSelectorLocation.BELOW,
            bool expandSelfTreeOnSelect = false, bool expandLibTreeOnSelect = false, bool isClearable = false)
        {
            this.valueGetter = valueGetter;
            this.typeGetter = typeGetter;
            this.selfTreePanel = selfTreePanel;
            this.libTreePanel = libTreePanel;
            this.expandSelfTreeOnSelect = expandSelfTreeOnSelect;
            this.expandLibTreeOnSelect = expandLibTreeOnSelect;
            this.isClearable = isClearable;
        }
    }
}
