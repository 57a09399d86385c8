// Stand-in for the Syncfusion Blazor button, which is not served here: a plain HTML button with
// only the parameters the app's pages set.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Buttons
{
  public class SfButton : ComponentBase
  {
    [Parameter]
    public string Content { get; set; }

    [Parameter]
    public EventCallback<MouseEventArgs> OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenElement(0, "button");
      builder.AddAttribute(1, "type", "button");
      builder.AddAttribute(2, "class", "e-btn");
      builder.AddAttribute(3, "onclick", OnClick);
      builder.AddContent(4, Content);
      builder.CloseElement();
    }
  }
}
