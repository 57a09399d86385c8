using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace BlazorApp.Pages.Admin
{
  /// <summary>
  /// Base of the admin list pages: hands them the signed-in user's authentication state.
  /// </summary>
  public class ListBase : ComponentBase
  {
    [CascadingParameter]
    protected Task<AuthenticationState> authenticationStateTask { get; set; }
  }

  public class UserListBase : ListBase
  {
  }
}
