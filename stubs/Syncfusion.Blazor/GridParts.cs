// Stand-in for the Syncfusion Blazor grid, which is not served here: the child components,
// event arguments and enums that the app's pages name. Each child registers with the SfGrid it
// sits in; SfGrid.cs does the work.
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Grids
{
  /// <summary>
  /// Holds only the edit request types. This stub raises action events only for add, edit, save,
  /// delete and cancel, while Syncfusion also raises them for paging, sorting and filtering.
  /// </summary>
  public enum Action { Add, BeginEdit, Save, Delete, Cancel }

  public enum EditMode { Dialog }

  public enum ColumnType { None, Date, CheckBox }

  public enum FilterType { Menu }

  public enum SelectionType { Single, Multiple }

  /// <summary>
  /// Unlike Syncfusion's arguments, these have no Cancel flag, so an OnActionBegin handler cannot
  /// stop the action.
  /// </summary>
  public class ActionEventArgs<T>
  {
    public Action RequestType { get; set; }
    public string Action { get; set; }
    public T Data { get; set; }
  }

  public class BeforeDataBoundArgs<T>
  {
  }

  internal interface IGrid
  {
    void Register(object part);
  }

  public class GridColumns : ComponentBase
  {
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.AddContent(0, ChildContent);
    }
  }

  public class GridColumn : ComponentBase
  {
    [CascadingParameter]
    internal IGrid Grid { get; set; }

    [Parameter] public string Field { get; set; }
    [Parameter] public string HeaderText { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public bool IsPrimaryKey { get; set; }
    [Parameter] public bool IsIdentity { get; set; }
    [Parameter] public bool AllowAdding { get; set; } = true;
    [Parameter] public bool AllowFiltering { get; set; } = true;
    [Parameter] public bool AllowSorting { get; set; } = true;
    [Parameter] public bool DisplayAsCheckBox { get; set; }
    [Parameter] public string Format { get; set; }
    [Parameter] public ColumnType Type { get; set; }

    protected override void OnInitialized()
    {
      Grid?.Register(this);
    }

    /// <summary>The (value, text) pairs a foreign column offers; null for a plain column.</summary>
    internal virtual IEnumerable<KeyValuePair<object, string>> ForeignOptions()
    {
      return null;
    }
  }

  public class GridForeignColumn<T> : GridColumn
  {
    [Parameter] public string ForeignKeyValue { get; set; }
    [Parameter] public IEnumerable<T> ForeignDataSource { get; set; }

    internal override IEnumerable<KeyValuePair<object, string>> ForeignOptions()
    {
      // The key is read from each foreign item through this column's Field; Syncfusion does that
      // only when ForeignKeyField is unset, and this stub has no ForeignKeyField.
      var key = typeof(T).GetProperty(Field);
      var text = typeof(T).GetProperty(ForeignKeyValue);
      return (ForeignDataSource ?? Enumerable.Empty<T>())
        .Select(item => new KeyValuePair<object, string>(key.GetValue(item), text.GetValue(item)?.ToString()));
    }
  }

  public class GridPageSettings : ComponentBase
  {
    [CascadingParameter]
    internal IGrid Grid { get; set; }

    [Parameter] public int PageSize { get; set; } = 12;
    [Parameter] public int PageCount { get; set; } = 8;
    [Parameter] public bool PageSizes { get; set; }

    protected override void OnInitialized()
    {
      Grid?.Register(this);
    }
  }

  public class GridEditSettings : ComponentBase
  {
    [CascadingParameter]
    internal IGrid Grid { get; set; }

    [Parameter] public bool AllowAdding { get; set; }
    [Parameter] public bool AllowEditing { get; set; }
    [Parameter] public bool AllowDeleting { get; set; }
    [Parameter] public EditMode Mode { get; set; }

    protected override void OnInitialized()
    {
      Grid?.Register(this);
    }
  }

  /// <summary>Filtering is always one text box per column; the type is taken and not used.</summary>
  public class GridFilterSettings : ComponentBase
  {
    [Parameter] public FilterType Type { get; set; }
  }

  public class GridSelectionSettings : ComponentBase
  {
    [CascadingParameter]
    internal IGrid Grid { get; set; }

    [Parameter] public bool CheckboxOnly { get; set; }
    [Parameter] public bool PersistSelection { get; set; }
    [Parameter] public SelectionType Type { get; set; }

    protected override void OnInitialized()
    {
      Grid?.Register(this);
    }
  }

  public class GridEvents<T> : ComponentBase
  {
    [CascadingParameter]
    internal IGrid Grid { get; set; }

    [Parameter] public EventCallback<ActionEventArgs<T>> OnActionBegin { get; set; }
    [Parameter] public EventCallback<ActionEventArgs<T>> OnActionComplete { get; set; }
    [Parameter] public EventCallback<BeforeDataBoundArgs<T>> OnDataBound { get; set; }

    protected override void OnInitialized()
    {
      Grid?.Register(this);
    }
  }
}
