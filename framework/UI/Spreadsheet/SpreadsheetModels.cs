using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DevExpress.Spreadsheet;
using DevExpress.Xpf.Spreadsheet;

namespace RFC
{
    /// <summary>The view model of a spreadsheet window: the workbook, the column captions and the popup menu items it adds.</summary>
    public interface ISpreadsheetVM
    {
        IWorkbook workbook { get; set; }
        DelayedObservableCollection<CustomHeaderCaption> Captions { get; set; }
        WorksheetDisplayArea worksheetDisplayArea { get; set; }
        int columnHeaderHeight { get; }
        event EventHandler ClearFocus;
        List<RFC.UserInterface.MenuItemModel> GetCustomPopupMenuItems(SpreadsheetMenuType menuType);
        void OnSpreadsheetLoaded();
    }

    /// <summary>The header text shown over a column (by its letter).</summary>
    public class CustomHeaderCaption
    {
        public CustomHeaderCaption(string column, string newHeader)
        {
            Column = column;
            NewHeader = newHeader;
        }

        public string Column { get; }
        public string NewHeader { get; }
    }

    public static class RFCSpreadsheetHelper
    {
        /// <summary>The letters of a 0-based column index: 0 → A, 25 → Z, 26 → AA.</summary>
        public static string getColumnNameFromIndex(int index)
        {
            string name = "";
            for (int n = index + 1; n > 0; n = (n - 1) / 26)
                name = (char)('A' + (n - 1) % 26) + name;
            return name;
        }
    }
}

namespace RFC.UserInterface
{
    /// <summary>An item of a menu built from models.</summary>
    public abstract class MenuItemModel
    {
        public string Header { get; set; }
    }

    public class MenuSeparatorModel : MenuItemModel { }

    /// <summary>A menu item running a command.</summary>
    public class LeafMenuItemModel : MenuItemModel
    {
        public UICommandModel ButtonUICommand { get; set; }
    }

    /// <summary>A menu item opening a submenu.</summary>
    public class NonLeafMenuItemModel : MenuItemModel
    {
        public ObservableCollection<MenuItemModel> Children { get; } = new ObservableCollection<MenuItemModel>();
    }

    public class UICommandModel
    {
        public ICommand Command { get; set; }
    }
}
