// Stand-in for the Syncfusion Blazor grid, which is not served here: a plain HTML table with
// paging, sorting, filtering, selection and a dialog form for add and edit, raising the action
// events the app's pages handle. Only the parameters and methods the pages use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Grids
{
  public class SfGrid<TValue> : ComponentBase, IGrid
  {
    private static readonly int[] PageSizeChoices = { 5, 10, 12, 20, 50 };

    [Parameter] public IEnumerable<TValue> DataSource { get; set; }
    [Parameter] public bool AllowPaging { get; set; }
    [Parameter] public bool AllowSorting { get; set; }
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public bool AllowSelection { get; set; } = true;
    [Parameter] public List<string> Toolbar { get; set; }
    [Parameter] public string Height { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    public GridPageSettings PageSettings { get; private set; } = new GridPageSettings();

    private readonly List<GridColumn> columns = new List<GridColumn>();
    private GridEditSettings editSettings = new GridEditSettings();
    private GridSelectionSettings selectionSettings = new GridSelectionSettings();
    private GridEvents<TValue> events;
    private IEnumerable<TValue> boundSource;
    private IList<TValue> rows = new List<TValue>();
    private bool dataBoundPending;
    private int currentPage = 1;
    private GridColumn sortColumn;
    private bool sortDescending;
    private readonly Dictionary<GridColumn, string> filters = new Dictionary<GridColumn, string>();
    private List<TValue> selected = new List<TValue>();
    private TValue editRow;
    private bool editing;
    private bool adding;

    void IGrid.Register(object part)
    {
      switch (part)
      {
        case GridColumn column: columns.Add(column); break;
        case GridPageSettings page: PageSettings = page; break;
        case GridEditSettings edit: editSettings = edit; break;
        case GridSelectionSettings selection: selectionSettings = selection; break;
        case GridEvents<TValue> gridEvents: events = gridEvents; break;
      }
      StateHasChanged();
    }

    protected override void OnParametersSet()
    {
      // A new DataSource is detected only by reference. Adding to or removing from the same list
      // object resets neither page nor selection and raises no OnDataBound. OnDataBound is raised
      // after the next render, whereas in Syncfusion it comes before the data is bound.
      if (ReferenceEquals(DataSource, boundSource)) return;
      boundSource = DataSource;
      rows = DataSource is IList<TValue> list && !list.IsReadOnly ? list : (DataSource ?? Enumerable.Empty<TValue>()).ToList();
      var primaryKey = PrimaryKey();
      selected = primaryKey == null ? new List<TValue>() : selected.Select(row => FindByKey(Value(row, primaryKey))).Where(row => row != null).ToList();
      currentPage = Math.Min(currentPage, PageTotal(Filtered().Count));
      dataBoundPending = true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
      if (dataBoundPending && events != null)
      {
        dataBoundPending = false;
        await events.OnDataBound.InvokeAsync(new BeforeDataBoundArgs<TValue>());
      }
    }

    public void Refresh()
    {
      StateHasChanged();
    }

    public Task GoToPage(int page)
    {
      currentPage = Math.Max(1, Math.Min(page, PageTotal(Filtered().Count)));
      StateHasChanged();
      return Task.CompletedTask;
    }

    public Task<List<TValue>> GetCurrentViewRecords()
    {
      return Task.FromResult(CurrentView());
    }

    public Task SetRowData(object key, TValue data)
    {
      var row = FindByKey(key);
      if (row != null) CopyInto(data, row);
      StateHasChanged();
      return Task.CompletedTask;
    }

    public Task SelectRow(double index)
    {
      var view = CurrentView();
      if (index >= 0 && index < view.Count) selected = new List<TValue> { view[(int)index] };
      StateHasChanged();
      return Task.CompletedTask;
    }

    private int PageSize => AllowPaging ? PageSettings.PageSize : int.MaxValue;

    private int PageTotal(int count) => AllowPaging ? Math.Max(1, (count + PageSize - 1) / PageSize) : 1;

    private List<TValue> Filtered()
    {
      IEnumerable<TValue> result = rows;
      foreach (var filter in filters.Where(f => !string.IsNullOrEmpty(f.Value)))
      {
        // Every filter keeps a row when the shown cell text contains the typed text in any case; a
        // typed "3", for example, keeps IDs 3, 13 and 30. Syncfusion's filter bar by default
        // matches strings by their start and numbers by equality.
        result = result.Where(row => CellText(filter.Key, row).Contains(filter.Value, StringComparison.OrdinalIgnoreCase));
      }
      if (sortColumn != null)
      {
        Func<TValue, object> key = row => sortColumn.ForeignOptions() != null ? CellText(sortColumn, row) : Value(row, sortColumn);
        result = sortDescending ? result.OrderByDescending(key, Comparer<object>.Default) : result.OrderBy(key, Comparer<object>.Default);
      }
      return result.ToList();
    }

    private List<TValue> CurrentView() => PageOf(Filtered());

    private List<TValue> PageOf(List<TValue> all)
    {
      return AllowPaging ? all.Skip((currentPage - 1) * PageSize).Take(PageSize).ToList() : all;
    }

    private IEnumerable<GridColumn> VisibleColumns => columns.Where(c => c.Visible);

    private bool HasCheckBoxColumn => VisibleColumns.Any(c => c.Type == ColumnType.CheckBox);

    private GridColumn PrimaryKey() => columns.FirstOrDefault(c => c.IsPrimaryKey);

    private static PropertyInfo Property(GridColumn column) => column.Field == null ? null : typeof(TValue).GetProperty(column.Field);

    private static object Value(TValue row, GridColumn column) => Property(column)?.GetValue(row);

    private static string CellText(GridColumn column, TValue row)
    {
      var value = Value(row, column);
      var options = column.ForeignOptions();
      if (options != null) return options.FirstOrDefault(o => Equals(o.Key, value)).Value ?? "";
      if (value is IFormattable formattable && column.Format != null) return formattable.ToString(column.Format, CultureInfo.CurrentCulture);
      return value?.ToString() ?? "";
    }

    private TValue FindByKey(object key)
    {
      var primaryKey = PrimaryKey();
      return primaryKey == null ? default : rows.FirstOrDefault(row => Equals(Value(row, primaryKey), key));
    }

    private static void CopyInto(TValue source, TValue target)
    {
      if (ReferenceEquals(source, target)) return;
      foreach (var property in typeof(TValue).GetProperties().Where(p => p.CanRead && p.CanWrite))
      {
        property.SetValue(target, property.GetValue(source));
      }
    }

    private void Select(TValue row, bool fromCheckBox)
    {
      if (!AllowSelection || (!fromCheckBox && selectionSettings.CheckboxOnly && HasCheckBoxColumn)) return;
      if (fromCheckBox && selectionSettings.Type == SelectionType.Multiple)
      {
        if (!selected.Remove(row)) selected.Add(row);
      }
      else
      {
        selected = new List<TValue> { row };
      }
    }

    private void Sort(GridColumn column)
    {
      if (!AllowSorting || !column.AllowSorting || column.Field == null) return;
      if (sortColumn != column)
      {
        sortColumn = column;
        sortDescending = false;
      }
      else if (!sortDescending)
      {
        sortDescending = true;
      }
      else
      {
        sortColumn = null;
      }
    }

    private void Filter(GridColumn column, object text)
    {
      filters[column] = text?.ToString();
      currentPage = 1;
    }

    private Task Begin(ActionEventArgs<TValue> args)
    {
      return events == null ? Task.CompletedTask : events.OnActionBegin.InvokeAsync(args);
    }

    private Task Complete(ActionEventArgs<TValue> args)
    {
      return events == null ? Task.CompletedTask : events.OnActionComplete.InvokeAsync(args);
    }

    private async Task RunAction(string name)
    {
      switch (name)
      {
        case "Add":
          if (editSettings.AllowAdding) await OpenDialog(Action.Add, Activator.CreateInstance<TValue>());
          break;
        case "Edit":
          if (editSettings.AllowEditing && selected.Count > 0) await OpenDialog(Action.BeginEdit, selected[selected.Count - 1]);
          break;
        case "Delete":
          if (editSettings.AllowDeleting && selected.Count > 0) await Delete(selected[selected.Count - 1]);
          break;
        case "Update":
          await Save();
          break;
        case "Cancel":
          await Cancel();
          break;
      }
    }

    private async Task OpenDialog(Action requestType, TValue row)
    {
      var args = new ActionEventArgs<TValue> { RequestType = requestType, Data = row };
      await Begin(args);
      adding = requestType == Action.Add;
      editRow = Activator.CreateInstance<TValue>();
      CopyInto(args.Data, editRow);
      editing = true;
      await Complete(args);
    }

    private async Task Save()
    {
      if (!editing) return;
      var args = new ActionEventArgs<TValue> { RequestType = Action.Save, Action = adding ? "Add" : "Edit", Data = editRow };
      // The dialog's values are saved as typed, with no data-annotation validation, which
      // Syncfusion's edit form runs before a save.
      await Begin(args);
      if (adding)
      {
        rows.Insert(0, args.Data);
      }
      else
      {
        var row = FindByKey(Value(args.Data, PrimaryKey()));
        if (row != null) CopyInto(args.Data, row);
      }
      editing = false;
      await Complete(args);
    }

    private async Task Cancel()
    {
      if (!editing) return;
      var args = new ActionEventArgs<TValue> { RequestType = Action.Cancel, Data = editRow };
      await Begin(args);
      editing = false;
      await Complete(args);
    }

    private async Task Delete(TValue row)
    {
      var args = new ActionEventArgs<TValue> { RequestType = Action.Delete, Data = row };
      await Begin(args);
      rows.Remove(row);
      selected.Remove(row);
      await Complete(args);
    }

    private void SetEditValue(PropertyInfo property, object raw)
    {
      var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
      var text = raw?.ToString();
      object value;
      if (type == typeof(string)) value = text;
      else if (type == typeof(bool)) value = Convert.ToBoolean(raw, CultureInfo.InvariantCulture);
      else if (string.IsNullOrEmpty(text)) value = property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null;
      else value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
      property.SetValue(editRow, value);
    }

    private static string Pixels(string size) => size == null ? null : size.Any(char.IsLetter) || size.EndsWith("%") ? size : size + "px";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "e-grid");
      builder.OpenComponent<CascadingValue<IGrid>>(2);
      builder.AddAttribute(3, "Value", this);
      builder.AddAttribute(4, "IsFixed", true);
      builder.AddAttribute(5, "ChildContent", ChildContent);
      builder.CloseComponent();

      if (Toolbar != null)
      {
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "e-toolbar");
        foreach (var name in Toolbar)
        {
          builder.OpenElement(8, "button");
          builder.AddAttribute(9, "type", "button");
          builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAction(name)));
          builder.AddContent(11, name);
          builder.CloseElement();
        }
        builder.CloseElement();
      }

      var all = Filtered();
      builder.OpenElement(12, "div");
      builder.AddAttribute(13, "class", "e-gridcontent");
      builder.AddAttribute(14, "style", Height == null ? null : $"height:{Pixels(Height)};overflow:auto");
      builder.OpenElement(15, "table");
      builder.AddAttribute(16, "class", "e-table");
      builder.OpenElement(17, "thead");
      builder.OpenElement(18, "tr");
      foreach (var column in VisibleColumns)
      {
        builder.OpenElement(19, "th");
        builder.AddAttribute(20, "style", Pixels(column.Width) == null ? null : $"width:{Pixels(column.Width)}");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Sort(column)));
        builder.AddContent(22, column.HeaderText);
        builder.AddContent(23, sortColumn == column ? (sortDescending ? " ▼" : " ▲") : null);
        builder.CloseElement();
      }
      builder.CloseElement();
      if (AllowFiltering)
      {
        builder.OpenElement(24, "tr");
        builder.AddAttribute(25, "class", "e-filterbar");
        foreach (var column in VisibleColumns)
        {
          builder.OpenElement(26, "th");
          if (column.AllowFiltering && column.Field != null)
          {
            builder.OpenElement(27, "input");
            builder.AddAttribute(28, "type", "text");
            builder.AddAttribute(29, "value", filters.GetValueOrDefault(column));
            builder.AddAttribute(30, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Filter(column, e.Value)));
            builder.CloseElement();
          }
          builder.CloseElement();
        }
        builder.CloseElement();
      }
      builder.CloseElement();

      builder.OpenElement(31, "tbody");
      foreach (var row in PageOf(all))
      {
        var isSelected = selected.Contains(row);
        builder.OpenElement(32, "tr");
        builder.AddAttribute(33, "class", isSelected ? "e-row e-selected" : "e-row");
        builder.AddAttribute(34, "aria-selected", isSelected ? "true" : "false");
        builder.AddAttribute(35, "style", isSelected ? "background:#cfe2ff" : null);
        builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(row, false)));
        foreach (var column in VisibleColumns)
        {
          builder.OpenElement(37, "td");
          if (column.Type == ColumnType.CheckBox)
          {
            builder.OpenElement(38, "input");
            builder.AddAttribute(39, "type", "checkbox");
            builder.AddAttribute(40, "class", "e-checkselect");
            builder.AddAttribute(41, "checked", isSelected);
            builder.AddAttribute(42, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => Select(row, true)));
            builder.AddEventStopPropagationAttribute(43, "onclick", true);
            builder.CloseElement();
          }
          else if (column.DisplayAsCheckBox)
          {
            builder.OpenElement(44, "input");
            builder.AddAttribute(45, "type", "checkbox");
            builder.AddAttribute(46, "disabled", true);
            builder.AddAttribute(47, "checked", Value(row, column) is true);
            builder.CloseElement();
          }
          else
          {
            builder.AddContent(48, CellText(column, row));
          }
          builder.CloseElement();
        }
        builder.CloseElement();
      }
      builder.CloseElement();
      builder.CloseElement();
      builder.CloseElement();

      if (AllowPaging) BuildPager(builder, all.Count);
      if (editing) BuildDialog(builder);
      builder.CloseElement();
    }

    private void BuildPager(RenderTreeBuilder builder, int count)
    {
      var total = PageTotal(count);
      var first = (currentPage - 1) / PageSettings.PageCount * PageSettings.PageCount + 1;
      builder.OpenElement(50, "div");
      builder.AddAttribute(51, "class", "e-pager");
      PagerButton(builder, "«", 1, false);
      PagerButton(builder, "‹", currentPage - 1, false);
      for (var page = first; page <= total && page < first + PageSettings.PageCount; page++)
      {
        PagerButton(builder, page.ToString(CultureInfo.InvariantCulture), page, page == currentPage);
      }
      PagerButton(builder, "›", currentPage + 1, false);
      PagerButton(builder, "»", total, false);
      if (PageSettings.PageSizes)
      {
        builder.OpenElement(52, "select");
        builder.AddAttribute(53, "class", "e-pagesizes");
        builder.AddAttribute(54, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
#pragma warning disable BL0005 // the grid owns its page settings and sets the chosen size on them
          PageSettings.PageSize = int.Parse(e.Value.ToString(), CultureInfo.InvariantCulture);
#pragma warning restore BL0005
          currentPage = 1;
        }));
        foreach (var size in PageSizeChoices)
        {
          builder.OpenElement(55, "option");
          builder.AddAttribute(56, "value", size.ToString(CultureInfo.InvariantCulture));
          builder.AddAttribute(57, "selected", size == PageSettings.PageSize);
          builder.AddContent(58, size);
          builder.CloseElement();
        }
        builder.CloseElement();
      }
      builder.OpenElement(59, "span");
      builder.AddContent(60, $" {currentPage} of {total} pages ({count} items)");
      builder.CloseElement();
      builder.CloseElement();
    }

    private void PagerButton(RenderTreeBuilder builder, string text, int page, bool current)
    {
      builder.OpenElement(70, "button");
      builder.AddAttribute(71, "type", "button");
      builder.AddAttribute(72, "class", current ? "e-link e-currentitem" : "e-link");
      builder.AddAttribute(73, "style", current ? "font-weight:bold" : null);
      builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
      builder.AddContent(75, text);
      builder.CloseElement();
    }

    private void BuildDialog(RenderTreeBuilder builder)
    {
      builder.OpenElement(80, "div");
      builder.AddAttribute(81, "class", "e-dialog");
      builder.AddAttribute(82, "role", "dialog");
      builder.AddAttribute(83, "style", "position:fixed;top:10%;left:30%;z-index:1000;background:#fff;border:1px solid #888;padding:1rem");
      builder.OpenElement(84, "h3");
      builder.AddContent(85, adding ? "Add" : "Edit");
      builder.CloseElement();
      builder.OpenElement(86, "table");
      foreach (var column in VisibleColumns.Where(c => c.Type != ColumnType.CheckBox && c.Field != null))
      {
        if (adding && (column.IsIdentity || !column.AllowAdding)) continue;
        var property = Property(column);
        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        var value = property.GetValue(editRow);
        var change = EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetEditValue(property, e.Value));
        builder.OpenElement(87, "tr");
        builder.OpenElement(88, "td");
        builder.OpenElement(89, "label");
        builder.AddAttribute(90, "for", "edit-" + column.Field);
        builder.AddContent(91, column.HeaderText);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(92, "td");
        var options = column.ForeignOptions();
        if (options != null)
        {
          builder.OpenElement(93, "select");
          builder.AddAttribute(94, "id", "edit-" + column.Field);
          builder.AddAttribute(95, "onchange", change);
          foreach (var option in options)
          {
            builder.OpenElement(96, "option");
            builder.AddAttribute(97, "value", Convert.ToString(option.Key, CultureInfo.InvariantCulture));
            builder.AddAttribute(98, "selected", Equals(option.Key, value));
            builder.AddContent(99, option.Value);
            builder.CloseElement();
          }
          builder.CloseElement();
        }
        else
        {
          builder.OpenElement(100, "input");
          builder.AddAttribute(101, "id", "edit-" + column.Field);
          if (type == typeof(bool))
          {
            builder.AddAttribute(102, "type", "checkbox");
            builder.AddAttribute(103, "checked", value is true);
          }
          else
          {
            var isNumber = type.IsPrimitive || type == typeof(decimal);
            builder.AddAttribute(104, "type", type == typeof(DateTime) ? "date" : isNumber ? "number" : "text");
            builder.AddAttribute(105, "value", value is DateTime date ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture));
          }
          builder.AddAttribute(106, "readonly", !adding && column.IsPrimaryKey);
          builder.AddAttribute(107, "onchange", change);
          builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
      }
      builder.CloseElement();
      DialogButton(builder, "Save", "Update");
      DialogButton(builder, "Cancel", "Cancel");
      builder.CloseElement();
    }

    private void DialogButton(RenderTreeBuilder builder, string text, string action)
    {
      builder.OpenElement(110, "button");
      builder.AddAttribute(111, "type", "button");
      builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAction(action)));
      builder.AddContent(113, text);
      builder.CloseElement();
    }
  }
}
