// Stand-in for the DevExpress WPF grid and editors (DevExpress.Xpf.Grid, DevExpress.Xpf.Editors): a data grid with columns and a table view, and a date-time box.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// A read-only grid of its columns; a double click on a row raises the view's RowDoubleClick.
    /// </summary>
    public class GridControl : DataGrid
    {
        private TableView view;

        public GridControl()
        {
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            // Cells are never editable here, whereas a DevExpress grid allows editing unless its
            // view turns it off.
            IsReadOnly = true;
            SelectionMode = DataGridSelectionMode.Single;
            MouseDoubleClick += (sender, e) =>
            {
                if (view != null && ContainerFromElement(this, e.OriginalSource as DependencyObject) is DataGridRow)
                {
                    view.RaiseRowDoubleClick();
                }
            };
        }

        public TableView View
        {
            get { return view; }
            set
            {
                view = value;
                view.SetBinding(FrameworkElement.DataContextProperty, new Binding("DataContext") { Source = this });
            }
        }
    }

    public class TableView : FrameworkElement
    {
        public event RoutedEventHandler RowDoubleClick;

        internal void RaiseRowDoubleClick()
        {
            if (RowDoubleClick != null)
            {
                // Raised with bare routed arguments; the DevExpress event passes arguments that
                // carry hit information for the clicked row.
                RowDoubleClick(this, new RoutedEventArgs());
            }
        }
    }

    /// <summary>
    /// A column that shows the row's FieldName, or its own cell template.
    /// </summary>
    public class GridColumn : DataGridTemplateColumn
    {
        private string fieldName;

        public string FieldName
        {
            get { return fieldName; }
            set
            {
                fieldName = value;
                SortMemberPath = value;
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding(value));
                CellTemplate = new DataTemplate { VisualTree = text };
            }
        }
    }
}

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// A box for a date and time, typed as yyyy-MM-dd HH:mm:ss.
    /// </summary>
    public class DateEdit : TextBox
    {
        /// <summary>
        /// One fixed pattern in a plain text box without a calendar popup; the DevExpress editor
        /// follows the culture's format by default.
        /// </summary>
        private const string Format = "yyyy-MM-dd HH:mm:ss";

        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register("DateTime", typeof(DateTime), typeof(DateEdit),
            new FrameworkPropertyMetadata(default(DateTime), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (edit, e) => ((DateEdit)edit).Text = ((DateTime)e.NewValue).ToString(Format)));

        public DateEdit()
        {
            MinWidth = 140;
            LostFocus += (sender, e) =>
            {
                DateTime value;
                if (System.DateTime.TryParseExact(Text, Format, CultureInfo.CurrentCulture, DateTimeStyles.None, out value))
                {
                    DateTime = value;
                }
                Text = DateTime.ToString(Format);
            };
        }

        public DateTime DateTime
        {
            get { return (DateTime)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }
    }
}

namespace DevExpress.Xpf.Editors.Settings
{
    public static class NamespaceMarker_Settings
    {
    }
}
