// Stands in for Telerik UI for WinForms' RadGridView (Telerik.WinControls.UI and .Data, not served by
// any registry), written from the callers in 003, 005 and 006. The grid is a DataGridView in virtual
// mode: rows are the items of the data source (IList, IListSource such as DataTable, ITypedList such
// as JArray, or any IEnumerable), cell values are read from and written to the items through the
// columns' FieldName paths ("Account.AccountNumber"), filter descriptors hide rows, a group descriptor
// orders them, and the formatting events are raised with the cell's value before each cell is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using PushButtonState = System.Windows.Forms.VisualStyles.PushButtonState;
using Telerik.WinControls.Data;
using Telerik.WinControls.Localization;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.UI.Localization;

namespace Telerik.WinControls.Data
{
    /// <summary>
    /// Only equality exists in this stub. Telerik's FilterOperator also has operators such as
    /// IsNotEqualTo, IsLessThan, StartsWith and Contains.
    /// </summary>
    public enum FilterOperator { IsEqualTo }

    /// <summary>Keeps rows whose value under PropertyName (a column name or field path) equals Value.</summary>
    public class FilterDescriptor
    {
        public string PropertyName { get; set; }
        public FilterOperator Operator { get; set; }
        public object Value { get; set; }
    }

    public class FilterDescriptorCollection : ObservableCollection<FilterDescriptor>
    {
        public void Add(string propertyName, FilterOperator filterOperator, object value)
        {
            Add(new FilterDescriptor { PropertyName = propertyName, Operator = filterOperator, Value = value });
        }
    }

    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
        public ListSortDirection Direction { get; set; }
    }

    public class GroupDescriptorCollection : ObservableCollection<GroupDescriptor>
    {
        public void Add(string propertyName, ListSortDirection direction)
        {
            Add(new GroupDescriptor { PropertyName = propertyName, Direction = direction });
        }
    }
}

namespace Telerik.WinControls.UI
{
    public enum GridViewAutoSizeColumnsMode { None, Fill }
    public enum RadGridViewEnterKeyMode { None, EnterMovesToNextCell }
    public enum RadGridViewNewRowEnterKeyMode { None, EnterMovesToNextCell }
    public enum SystemRowPosition { Top, Bottom }
    public enum ValueResetFlags { Local }

    /// <summary>An element that draws an image beside its text, a fill and a border.</summary>
    public class LightVisualElement : RadElement
    {
        public static readonly RadProperty ImageProperty = new RadProperty("Image");
        public static readonly RadProperty ImageAlignmentProperty = new RadProperty("ImageAlignment");
        public static readonly RadProperty TextImageRelationProperty = new RadProperty("TextImageRelation");

        public Image Image { get; set; }
        public ContentAlignment ImageAlignment { get; set; } = ContentAlignment.MiddleLeft;
        public TextImageRelation TextImageRelation { get; set; } = TextImageRelation.ImageBeforeText;
        public bool DrawBorder { get; set; } = true;
        public bool DrawFill { get; set; } = true;
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }

        /// <summary>
        /// Only the three properties above are reset, and any other property is ignored. Telerik's
        /// ResetValue clears the local value of any property it is given.
        /// </summary>
        public void ResetValue(RadProperty property, ValueResetFlags flags)
        {
            var fresh = new LightVisualElement();
            if (property == ImageProperty) Image = fresh.Image;
            if (property == ImageAlignmentProperty) ImageAlignment = fresh.ImageAlignment;
            if (property == TextImageRelationProperty) TextImageRelation = fresh.TextImageRelation;
        }
    }

    /// <summary>The look of one cell for one drawing pass; Value is the cell's value.</summary>
    public class GridCellElement : LightVisualElement
    {
        public object Value { get; internal set; }
        public GridViewRowInfo RowInfo { get; internal set; }
    }

    public class GridRowElement : LightVisualElement { }

    /// <summary>A button drawn in a grid cell (added to a cell element's Children); a click on the cell
    /// raises its Click.</summary>
    public class RadButtonElement : RadElement
    {
        public string Text { get; set; }
        public event EventHandler Click;
        public RadButtonElement(string text) { Text = text; }
        internal void PerformClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    /// <summary>The table area: Text is shown when no row is visible; AlternatingRowColor colours every
    /// second row while EnableAlternatingRowColor is on.</summary>
    public class GridTableElement
    {
        readonly RadGridView _grid;
        string _text;
        Color _alternatingRowColor;
        internal GridTableElement(RadGridView grid) { _grid = grid; }

        public string Text
        {
            get { return _text; }
            set { _text = value; _grid.View.Invalidate(); }
        }

        public Color AlternatingRowColor
        {
            get { return _alternatingRowColor; }
            set { _alternatingRowColor = value; _grid.ApplyAlternatingRowColor(); }
        }
    }

    public class GridViewDataColumn
    {
        internal readonly DataGridViewColumn View;
        internal RadGridView Grid;
        int _width = 100;

        public GridViewDataColumn() : this(new DataGridViewTextBoxColumn()) { }

        internal GridViewDataColumn(DataGridViewColumn view)
        {
            View = view;
            View.Tag = this;
            View.SortMode = DataGridViewColumnSortMode.NotSortable;
            View.ValueType = typeof(string);
        }

        public string Name { get { return View.Name; } set { View.Name = value; } }
        public string HeaderText { get { return View.HeaderText; } set { View.HeaderText = value; } }
        public string FieldName { get; set; }
        public string FormatString { get; set; }
        public TextImageRelation TextImageRelation { get; set; }
        public bool ReadOnly { get { return View.ReadOnly; } set { View.ReadOnly = value; } }
        public bool IsVisible { get { return View.Visible; } set { View.Visible = value; } }

        public ContentAlignment TextAlignment
        {
            get { return (ContentAlignment)View.DefaultCellStyle.Alignment; }
            set { View.DefaultCellStyle.Alignment = (DataGridViewContentAlignment)value; }
        }

        /// <summary>In Fill mode the widths are shares of the grid's width.</summary>
        public int Width
        {
            get { return _width; }
            set { _width = value; Grid?.ApplyWidth(this); }
        }

        internal object GetValue(object item)
        {
            return string.IsNullOrEmpty(FieldName) ? null : GetPath(item, FieldName);
        }

        internal void SetValue(object item, object value)
        {
            var parts = FieldName.Split('.');
            for (int i = 0; i < parts.Length - 1 && item != null; i++)
                item = TypeDescriptor.GetProperties(item).Find(parts[i], true)?.GetValue(item);
            var property = item == null ? null : TypeDescriptor.GetProperties(item).Find(parts[parts.Length - 1], true);
            if (property == null || property.IsReadOnly) return;
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (value is string s && s.Length == 0 && type != typeof(string)) value = null;
            if (value != null && !type.IsInstanceOfType(value)) value = Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
            property.SetValue(item, value ?? (type == typeof(string) ? null : property.GetValue(item)));
            (item as IEditableObject)?.EndEdit();
        }

        internal static object GetPath(object item, string path)
        {
            foreach (var part in path.Split('.'))
            {
                if (item == null) return null;
                item = TypeDescriptor.GetProperties(item).Find(part, true)?.GetValue(item);
            }
            return item;
        }
    }

    public class GridViewTextBoxColumn : GridViewDataColumn { }
    /// <summary>
    /// Date-time and decimal columns are edited as plain text in this stub. Telerik's open a date
    /// picker and a spin editor.
    /// </summary>
    public class GridViewDateTimeColumn : GridViewDataColumn { }
    public class GridViewDecimalColumn : GridViewDataColumn { }
    public class GridViewCheckBoxColumn : GridViewDataColumn
    {
        public GridViewCheckBoxColumn() : base(new DataGridViewCheckBoxColumn()) { View.ValueType = typeof(bool); }
    }

    public class GridViewColumnCollection : Collection<GridViewDataColumn>
    {
        readonly RadGridView _grid;
        internal GridViewColumnCollection(RadGridView grid) { _grid = grid; }

        public GridViewDataColumn this[string name] => this.FirstOrDefault(c => c.Name == name);

        protected override void InsertItem(int index, GridViewDataColumn column)
        {
            base.InsertItem(index, column);
            column.Grid = _grid;
            _grid.ApplyWidth(column);
            _grid.View.Columns.Insert(index, column.View);
            _grid.SyncRowCount();
        }

        protected override void RemoveItem(int index)
        {
            _grid.View.Columns.Remove(this[index].View);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            _grid.View.Columns.Clear();
            base.ClearItems();
        }
    }

    public class GridViewCellInfo
    {
        public GridViewRowInfo RowInfo { get; }
        public GridViewDataColumn ColumnInfo { get; }
        bool _readOnly;
        internal GridViewCellInfo(GridViewRowInfo row, GridViewDataColumn column) { RowInfo = row; ColumnInfo = column; }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; RowInfo.Grid.ApplyReadOnly(this); }
        }

        /// <summary>Reads and writes the bound item's field; a write raises the grid's CellValueChanged.</summary>
        public object Value
        {
            get { return ColumnInfo.GetValue(RowInfo.DataBoundItem); }
            set
            {
                ColumnInfo.SetValue(RowInfo.DataBoundItem, value);
                RowInfo.Grid.OnCellValueChanged(this);
            }
        }
    }

    public class GridViewCellInfoCollection
    {
        readonly GridViewRowInfo _row;
        readonly Dictionary<GridViewDataColumn, GridViewCellInfo> _cells = new Dictionary<GridViewDataColumn, GridViewCellInfo>();
        internal GridViewCellInfoCollection(GridViewRowInfo row) { _row = row; }
        internal IEnumerable<GridViewCellInfo> Created => _cells.Values;

        public GridViewCellInfo this[int index] => this[_row.Grid.Columns[index]];

        internal GridViewCellInfo this[GridViewDataColumn column]
        {
            get
            {
                if (!_cells.TryGetValue(column, out var cell)) _cells[column] = cell = new GridViewCellInfo(_row, column);
                return cell;
            }
        }
    }

    /// <summary>One item of the data source.</summary>
    public class GridViewRowInfo
    {
        internal readonly RadGridView Grid;
        public object DataBoundItem { get; }
        public GridViewCellInfoCollection Cells { get; }
        public bool IsVisible { get; internal set; } = true;
        public int Index => Grid.Rows.IndexOf(this);

        internal GridViewRowInfo(RadGridView grid, object item)
        {
            Grid = grid;
            DataBoundItem = item;
            Cells = new GridViewCellInfoCollection(this);
        }

        public bool IsCurrent
        {
            get { return Grid.CurrentRow == this; }
            set { if (value) Grid.CurrentRow = this; }
        }
    }

    /// <summary>Settings of the grid's table; Refresh re-reads the items and re-applies the filters.</summary>
    public class GridViewTemplate : ISupportInitialize
    {
        readonly RadGridView _grid;
        GridViewAutoSizeColumnsMode _autoSizeColumnsMode;
        internal GridViewTemplate(RadGridView grid) { _grid = grid; Columns = new GridViewColumnCollection(grid); }

        public GridViewColumnCollection Columns { get; }
        /// <summary>
        /// AllowAddNewRow and AllowDeleteRow are only stored. This grid never shows a new row and
        /// never lets the user delete one. In Telerik's grid, these switches do both.
        /// </summary>
        public bool AllowAddNewRow { get; set; }
        public bool AllowDeleteRow { get; set; }
        public bool AllowDragToGroup { get; set; }
        public SystemRowPosition AddNewRowPosition { get; set; }
        public bool AllowEditRow { get { return !_grid.View.ReadOnly; } set { _grid.View.ReadOnly = !value; } }
        public bool AllowColumnReorder { get { return _grid.View.AllowUserToOrderColumns; } set { _grid.View.AllowUserToOrderColumns = value; } }
        public bool AllowRowResize { get { return _grid.View.AllowUserToResizeRows; } set { _grid.View.AllowUserToResizeRows = value; } }
        public bool ShowColumnHeaders { get { return _grid.View.ColumnHeadersVisible; } set { _grid.View.ColumnHeadersVisible = value; } }
        public bool ShowRowHeaderColumn { get { return _grid.View.RowHeadersVisible; } set { _grid.View.RowHeadersVisible = value; } }

        public GridViewAutoSizeColumnsMode AutoSizeColumnsMode
        {
            get { return _autoSizeColumnsMode; }
            set { _autoSizeColumnsMode = value; foreach (var c in Columns) _grid.ApplyWidth(c); }
        }

        public void Refresh() { _grid.RefreshRows(_grid.CurrentRow?.DataBoundItem); }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>An editor that the EditorRequired handler hands to the grid: its control is laid over the
    /// cell, gets the cell's value, and gives it back when editing ends.</summary>
    public interface IInputEditor
    {
        Control EditorControl { get; }
        object Value { get; set; }
    }

    /// <summary>The sender of EditorRequired.</summary>
    public class GridViewEditManager
    {
        public RadGridView GridViewElement { get; }
        internal GridViewEditManager(RadGridView grid) { GridViewElement = grid; }
    }

    public class CellFormattingEventArgs : EventArgs
    {
        public GridCellElement CellElement { get; internal set; }
        public GridViewRowInfo Row { get; internal set; }
        public GridViewDataColumn Column { get; internal set; }
        public int RowIndex { get; internal set; }
    }

    public class RowFormattingEventArgs : EventArgs
    {
        public GridRowElement RowElement { get; internal set; }
    }

    public class CurrentRowChangedEventArgs : EventArgs
    {
        public GridViewRowInfo CurrentRow { get; internal set; }
    }

    public class GridViewCellEventArgs : EventArgs
    {
        public GridViewRowInfo Row { get; internal set; }
        public GridViewDataColumn Column { get; internal set; }
        public object Value { get; internal set; }
    }

    public class GridViewCellCancelEventArgs : CancelEventArgs
    {
        public GridViewRowInfo Row { get; internal set; }
        public GridViewDataColumn Column { get; internal set; }
    }

    public class GridViewCollectionChangedEventArgs : EventArgs { }

    public class EditorRequiredEventArgs : EventArgs
    {
        public IInputEditor Editor { get; set; }
    }

    public delegate void CellFormattingEventHandler(object sender, CellFormattingEventArgs e);
    public delegate void RowFormattingEventHandler(object sender, RowFormattingEventArgs e);
    public delegate void CurrentRowChangedEventHandler(object sender, CurrentRowChangedEventArgs e);
    public delegate void GridViewCellEventHandler(object sender, GridViewCellEventArgs e);
    public delegate void GridViewCellCancelEventHandler(object sender, GridViewCellCancelEventArgs e);
    public delegate void GridViewCollectionChangedEventHandler(object sender, GridViewCollectionChangedEventArgs e);
    public delegate void EditorRequiredEventHandler(object sender, EditorRequiredEventArgs e);

    public class RadGridView : Panel, ISupportInitialize
    {
        internal readonly DataGridView View = new DataGridView();
        readonly GridViewEditManager _editManager;
        readonly Dictionary<Point, GridCellElement> _cellElements = new Dictionary<Point, GridCellElement>();
        readonly Dictionary<int, GridRowElement> _rowElements = new Dictionary<int, GridRowElement>();
        object _dataSource;
        IList _items;
        List<GridViewRowInfo> _rows = new List<GridViewRowInfo>();
        List<GridViewRowInfo> _childRows = new List<GridViewRowInfo>();
        readonly List<GridViewDataColumn> _generatedColumns = new List<GridViewDataColumn>();
        GridViewRowInfo _currentRow;
        DataGridViewColumn _currentColumn;
        bool _updating, _enableAlternatingRowColor;
        IInputEditor _editor;
        GridViewCellInfo _editorCell;

        public event CellFormattingEventHandler CellFormatting;
        public event RowFormattingEventHandler RowFormatting;
        public event CurrentRowChangedEventHandler CurrentRowChanged;
        public event GridViewCellEventHandler CellValueChanged;
        public event GridViewCellEventHandler CellDoubleClick;
        public event GridViewCellCancelEventHandler CellBeginEdit;
        public event GridViewCollectionChangedEventHandler FilterChanged;
        public event EditorRequiredEventHandler EditorRequired;

        public GridViewTemplate MasterTemplate { get; }
        public GridTableElement TableElement { get; }
        public RootRadElement RootElement { get; } = new RootRadElement();
        public FilterDescriptorCollection FilterDescriptors { get; } = new FilterDescriptorCollection();
        public GroupDescriptorCollection GroupDescriptors { get; } = new GroupDescriptorCollection();
        public bool AutoGenerateColumns { get; set; } = true;
        public bool ShowNoDataText { get; set; } = true;
        /// <summary>
        /// These switches, ThemeName and the two Enter key modes below are only stored. Whatever
        /// their values, no group panel, filter row, sorting by header click, column chooser or
        /// context menu appears, and the Enter key is not handled differently. Telerik's grid does
        /// all of these when they are set.
        /// </summary>
        public bool ShowGroupPanel { get; set; }
        public bool ShowGroupedColumns { get; set; }
        public bool ShowFilteringRow { get; set; }
        public bool EnableFiltering { get; set; }
        public bool EnableGrouping { get; set; }
        public bool EnableSorting { get; set; }
        public bool AllowColumnChooser { get; set; }
        public bool AllowColumnHeaderContextMenu { get; set; }
        public bool AllowCellContextMenu { get; set; }
        public bool AllowShowFocusCues { get; set; }
        public string ThemeName { get; set; }
        public RadGridViewEnterKeyMode EnterKeyMode { get; set; }
        public RadGridViewNewRowEnterKeyMode NewRowEnterKeyMode { get; set; }

        public GridViewColumnCollection Columns => MasterTemplate.Columns;
        /// <summary>
        /// Rows is a read-only list in this stub. Telerik's Rows collection can add and remove rows
        /// itself.
        /// </summary>
        public IList<GridViewRowInfo> Rows => _rows.AsReadOnly();
        public IList<GridViewRowInfo> ChildRows => _childRows.AsReadOnly();
        public bool AllowAddNewRow { get { return MasterTemplate.AllowAddNewRow; } set { MasterTemplate.AllowAddNewRow = value; } }
        public bool AllowDeleteRow { get { return MasterTemplate.AllowDeleteRow; } set { MasterTemplate.AllowDeleteRow = value; } }
        public bool AllowEditRow { get { return MasterTemplate.AllowEditRow; } set { MasterTemplate.AllowEditRow = value; } }
        public bool IsInEditMode => _editor != null || View.IsCurrentCellInEditMode;

        public RadGridView()
        {
            MasterTemplate = new GridViewTemplate(this);
            TableElement = new GridTableElement(this);
            TableElement.Text = LocalizationProvider<RadGridLocalizationProvider>.CurrentProvider.GetLocalizedString(RadGridLocalizationProvider.NoDataText);
            _editManager = new GridViewEditManager(this);
            View.Dock = DockStyle.Fill;
            View.VirtualMode = true;
            View.AllowUserToAddRows = false;
            View.AllowUserToDeleteRows = false;
            View.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            View.MultiSelect = false;
            View.BackgroundColor = SystemColors.Window;
            View.CellValueNeeded += (s, e) => { var c = CellAt(e.ColumnIndex, e.RowIndex); if (c != null) e.Value = c.Value; };
            View.CellValuePushed += (s, e) => { var c = CellAt(e.ColumnIndex, e.RowIndex); if (c != null) c.Value = e.Value; };
            View.CellFormatting += View_CellFormatting;
            View.RowPrePaint += View_RowPrePaint;
            View.CellPainting += View_CellPainting;
            View.Paint += View_Paint;
            View.CellClick += View_CellClick;
            View.CellBeginEdit += View_CellBeginEdit;
            View.CellDoubleClick += (s, e) => { var c = CellAt(e.ColumnIndex, e.RowIndex); if (c != null) CellDoubleClick?.Invoke(this, new GridViewCellEventArgs { Row = c.RowInfo, Column = c.ColumnInfo, Value = c.Value }); };
            // The view clears its current cell now and then (as when its handle is made); only a cell
            // that becomes current changes the current row.
            View.CurrentCellChanged += (s, e) =>
            {
                if (View.CurrentCell == null) return;
                _currentColumn = View.CurrentCell.OwningColumn;
                if (!_updating) UpdateCurrentRow();
            };
            View.CurrentCellDirtyStateChanged += (s, e) => { if (View.IsCurrentCellDirty && View.CurrentCell is DataGridViewCheckBoxCell) View.CommitEdit(DataGridViewDataErrorContexts.Commit); };
            View.DataError += (s, e) => e.ThrowException = false;
            FilterDescriptors.CollectionChanged += (s, e) => { RefreshRows(CurrentRow?.DataBoundItem); FilterChanged?.Invoke(this, new GridViewCollectionChangedEventArgs()); };
            GroupDescriptors.CollectionChanged += (s, e) => RefreshRows(CurrentRow?.DataBoundItem);
            Controls.Add(View);
        }

        /// <summary>Setting a source makes one row per item; a source that reports changes (IBindingList) is
        /// followed. Columns are made from the item properties when the grid has none of its caller's, and
        /// made anew for each source.</summary>
        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                if (_items is IBindingList old) old.ListChanged -= Items_ListChanged;
                _dataSource = value;
                _items = value is IListSource source ? source.GetList() : value as IList ?? (value as IEnumerable)?.Cast<object>().ToList();
                if (_items is IBindingList list) list.ListChanged += Items_ListChanged;
                foreach (var column in _generatedColumns) Columns.Remove(column);
                _generatedColumns.Clear();
                if (_items != null && AutoGenerateColumns && Columns.Count == 0) GenerateColumns();
                LoadRows(null);
            }
        }

        public GridViewRowInfo CurrentRow
        {
            get { return _currentRow; }
            set
            {
                int index = value == null ? -1 : _childRows.IndexOf(value);
                var column = _currentColumn;
                if (column == null || column.DataGridView != View || !column.Visible) column = View.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Visible);
                View.CurrentCell = index < 0 || column == null || index >= View.RowCount ? null : View[column.Index, index];
                UpdateCurrentRow(value);
            }
        }

        public GridViewDataColumn CurrentColumn
        {
            get { return View.CurrentCell?.OwningColumn.Tag as GridViewDataColumn; }
            set
            {
                _currentColumn = value.View;
                if (View.CurrentCell != null) View.CurrentCell = View[value.View.Index, View.CurrentCell.RowIndex];
            }
        }

        public IList<GridViewRowInfo> SelectedRows =>
            View.SelectedRows.Cast<DataGridViewRow>().Select(r => _childRows[r.Index]).DefaultIfEmpty(_currentRow).Where(r => r != null).ToList();

        public new void Select() { View.Select(); }
        public void BeginEdit() { View.BeginEdit(true); }

        public void EndEdit()
        {
            if (_editor == null) { View.EndEdit(); return; }
            var editor = _editor;
            _editor = null;
            View.Controls.Remove(editor.EditorControl);
            _editorCell.Value = editor.Value;
            View.InvalidateRow(View.CurrentCell?.RowIndex ?? 0);
        }

        public void BestFitColumns() { View.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells); }
        public void SuspendDrawing() { View.SuspendLayout(); }
        public void ResumeDrawing() { View.ResumeLayout(); View.Invalidate(); }

        public bool EnableAlternatingRowColor
        {
            get { return _enableAlternatingRowColor; }
            set { _enableAlternatingRowColor = value; ApplyAlternatingRowColor(); }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // Controls that the caller puts on the grid (such as an info panel) lie over the table.
            if (e.Control != View) e.Control.BringToFront();
        }

        internal void ApplyAlternatingRowColor()
        {
            View.AlternatingRowsDefaultCellStyle.BackColor = _enableAlternatingRowColor ? TableElement.AlternatingRowColor : Color.Empty;
        }

        internal void ApplyWidth(GridViewDataColumn column)
        {
            if (MasterTemplate.AutoSizeColumnsMode == GridViewAutoSizeColumnsMode.Fill)
            {
                column.View.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                column.View.FillWeight = Math.Max(1, column.Width);
            }
            else
            {
                column.View.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
                if (column.View.Width != column.Width) column.View.Width = Math.Max(column.View.MinimumWidth, column.Width);
            }
        }

        internal void ApplyReadOnly(GridViewCellInfo cell)
        {
            int row = _childRows.IndexOf(cell.RowInfo), column = cell.ColumnInfo.View.Index;
            if (row >= 0 && row < View.RowCount && column >= 0) View.Rows[row].Cells[column].ReadOnly = cell.ReadOnly;
        }

        internal void OnCellValueChanged(GridViewCellInfo cell)
        {
            View.Invalidate();
            CellValueChanged?.Invoke(this, new GridViewCellEventArgs { Row = cell.RowInfo, Column = cell.ColumnInfo, Value = cell.Value });
        }

        void GenerateColumns()
        {
            var properties = _items.Count > 0 && !(_items is ITypedList) ? TypeDescriptor.GetProperties(_items[0]) : ListBindingHelper.GetListItemProperties(_items);
            foreach (PropertyDescriptor p in properties)
            {
                var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                var column = type == typeof(bool) ? new GridViewCheckBoxColumn()
                    : type == typeof(DateTime) ? new GridViewDateTimeColumn()
                    : type == typeof(decimal) || type == typeof(double) ? (GridViewDataColumn)new GridViewDecimalColumn()
                    : new GridViewTextBoxColumn();
                column.Name = column.FieldName = p.Name;
                column.HeaderText = p.DisplayName;
                Columns.Add(column);
                _generatedColumns.Add(column);
            }
        }

        void Items_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged) RefreshRows(CurrentRow?.DataBoundItem);
            else LoadRows(e.ListChangedType == ListChangedType.ItemAdded ? _items[e.NewIndex] : CurrentRow?.DataBoundItem);
        }

        void LoadRows(object currentItem)
        {
            _rows = _items == null ? new List<GridViewRowInfo>() : _items.Cast<object>().Select(item => new GridViewRowInfo(this, item)).ToList();
            RefreshRows(currentItem);
        }

        /// <summary>Applies the filters and the grouping order, then makes the row of currentItem (or the
        /// first row) current.</summary>
        internal void RefreshRows(object currentItem)
        {
            foreach (var row in _rows)
                row.IsVisible = FilterDescriptors.All(f => AreEqual(ValueOf(row, f.PropertyName), f.Value));
            IEnumerable<GridViewRowInfo> visible = _rows.Where(r => r.IsVisible);
            // Only the first group descriptor is read, and it only orders the rows. Telerik's grid
            // makes a collapsible group header row for each group under every descriptor.
            var group = GroupDescriptors.FirstOrDefault();
            if (group != null)
                visible = group.Direction == ListSortDirection.Ascending
                    ? visible.OrderBy(r => ValueOf(r, group.PropertyName), Comparer<object>.Default)
                    : visible.OrderByDescending(r => ValueOf(r, group.PropertyName), Comparer<object>.Default);
            _childRows = visible.ToList();
            _updating = true;
            try
            {
                View.RowCount = 0;
                SyncRowCount();
            }
            finally { _updating = false; }
            foreach (var cell in _childRows.SelectMany(r => r.Cells.Created).Where(c => c.ReadOnly)) ApplyReadOnly(cell);
            CurrentRow = _childRows.FirstOrDefault(r => r.DataBoundItem == currentItem) ?? _childRows.FirstOrDefault();
            View.Invalidate();
        }

        internal void SyncRowCount()
        {
            _cellElements.Clear();
            _rowElements.Clear();
            // A DataGridView without columns would add one of its own for the rows.
            if (View.ColumnCount > 0 && View.RowCount != _childRows.Count) View.RowCount = _childRows.Count;
        }

        object ValueOf(GridViewRowInfo row, string name)
        {
            var column = Columns[name] ?? Columns.FirstOrDefault(c => c.FieldName == name);
            return column != null ? column.GetValue(row.DataBoundItem) : GridViewDataColumn.GetPath(row.DataBoundItem, name);
        }

        static bool AreEqual(object value, object wanted)
        {
            if (value == null || wanted == null) return value == wanted;
            try { return value.Equals(Convert.ChangeType(wanted, value.GetType(), CultureInfo.InvariantCulture)); }
            catch (Exception) { return value.Equals(wanted); }
        }

        void UpdateCurrentRow(GridViewRowInfo row = null)
        {
            if (row == null && View.CurrentCell != null && View.CurrentCell.RowIndex < _childRows.Count)
                row = _childRows[View.CurrentCell.RowIndex];
            if (row == _currentRow) return;
            _currentRow = row;
            CurrentRowChanged?.Invoke(this, new CurrentRowChangedEventArgs { CurrentRow = row });
        }

        GridViewCellInfo CellAt(int columnIndex, int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _childRows.Count || columnIndex < 0) return null;
            return View.Columns[columnIndex].Tag is GridViewDataColumn column ? _childRows[rowIndex].Cells[column] : null;
        }

        void View_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var cell = CellAt(e.ColumnIndex, e.RowIndex);
            if (cell == null) return;
            // Each formatting pass makes a fresh element, so nothing a handler sets carries over
            // to another cell. Telerik reuses its cell elements while scrolling, so handlers there
            // must reset the values they change.
            var element = new GridCellElement { Value = e.Value, RowInfo = cell.RowInfo };
            _cellElements[new Point(e.ColumnIndex, e.RowIndex)] = element;
            CellFormatting?.Invoke(this, new CellFormattingEventArgs { CellElement = element, Row = cell.RowInfo, Column = cell.ColumnInfo, RowIndex = e.RowIndex });
            if (!element.ForeColor.IsEmpty) e.CellStyle.ForeColor = element.ForeColor;
            if (!element.BackColor.IsEmpty) e.CellStyle.BackColor = element.BackColor;
            if (cell.ColumnInfo is GridViewCheckBoxColumn) return;
            e.Value = e.Value == null ? "" : cell.ColumnInfo.FormatString != null
                ? string.Format(cell.ColumnInfo.FormatString, e.Value) : Convert.ToString(e.Value);
            e.FormattingApplied = true;
        }

        void View_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _childRows.Count) return;
            var element = new GridRowElement();
            _rowElements[e.RowIndex] = element;
            RowFormatting?.Invoke(this, new RowFormattingEventArgs { RowElement = element });
        }

        /// <summary>Draws what the formatting handlers asked for: no fill, no border, an image beside the
        /// text, or the cell's buttons.</summary>
        void View_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || !_cellElements.TryGetValue(new Point(e.ColumnIndex, e.RowIndex), out var cell)) return;
            _rowElements.TryGetValue(e.RowIndex, out var row);
            bool fill = cell.DrawFill && (row?.DrawFill ?? true), border = cell.DrawBorder && (row?.DrawBorder ?? true);
            var buttons = cell.Children.OfType<RadButtonElement>().ToList();
            if (fill && border && cell.Image == null && buttons.Count == 0) return;
            var parts = e.PaintParts;
            if (!fill)
            {
                using (var brush = new SolidBrush(View.BackgroundColor)) e.Graphics.FillRectangle(brush, e.CellBounds);
                parts &= ~(DataGridViewPaintParts.Background | DataGridViewPaintParts.SelectionBackground);
            }
            if (!border) parts &= ~DataGridViewPaintParts.Border;
            if (cell.Image != null || buttons.Count > 0) parts &= ~DataGridViewPaintParts.ContentForeground;
            e.Paint(e.ClipBounds, parts);
            var r = Rectangle.Inflate(e.CellBounds, -2, -1);
            foreach (var button in buttons)
                ButtonRenderer.DrawButton(e.Graphics, r, button.Text, e.CellStyle.Font, false, PushButtonState.Normal);
            if (cell.Image != null && buttons.Count == 0)
            {
                bool selected = (e.State & DataGridViewElementStates.Selected) != 0 && fill;
                bool alignRight = (e.CellStyle.Alignment & (DataGridViewContentAlignment.TopRight | DataGridViewContentAlignment.MiddleRight | DataGridViewContentAlignment.BottomRight)) != 0;
                ImageTextPrimitive.Draw(e.Graphics, r, cell.Image, cell.TextImageRelation == TextImageRelation.TextBeforeImage, e.FormattedValue as string,
                    e.CellStyle.Font, selected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor, alignRight);
            }
            e.Handled = true;
        }

        void View_Paint(object sender, PaintEventArgs e)
        {
            if (_childRows.Count > 0 || !ShowNoDataText || string.IsNullOrEmpty(TableElement.Text)) return;
            var top = View.ColumnHeadersVisible ? View.ColumnHeadersHeight : 0;
            TextRenderer.DrawText(e.Graphics, TableElement.Text, Font, new Rectangle(0, top, View.Width, Math.Max(40, View.Height - top)),
                SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }

        /// <summary>
        /// A click anywhere in the cell raises the Click of every button element added to that
        /// cell. In Telerik, only a click on the button itself does.
        /// </summary>
        void View_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (_cellElements.TryGetValue(new Point(e.ColumnIndex, e.RowIndex), out var element))
                foreach (var button in element.Children.OfType<RadButtonElement>().ToList()) button.PerformClick();
        }

        void View_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            var cell = CellAt(e.ColumnIndex, e.RowIndex);
            if (cell == null) return;
            var args = new GridViewCellCancelEventArgs { Row = cell.RowInfo, Column = cell.ColumnInfo, Cancel = cell.ReadOnly };
            if (!args.Cancel) CellBeginEdit?.Invoke(this, args);
            e.Cancel = args.Cancel;
            if (e.Cancel) return;
            var required = new EditorRequiredEventArgs();
            EditorRequired?.Invoke(_editManager, required);
            if (required.Editor == null) return;
            // The handler's editor takes the place of the grid's own until EndEdit or until it loses focus.
            e.Cancel = true;
            _editor = required.Editor;
            _editorCell = cell;
            _editor.Value = cell.Value;
            var control = _editor.EditorControl;
            control.Bounds = View.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
            control.Leave += (s, a) => { if (_editor != null && _editor.EditorControl == s) EndEdit(); };
            View.Controls.Add(control);
            control.Focus();
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
