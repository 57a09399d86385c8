using System.Linq;
using System.Threading.Tasks;
using Blazored.SessionStorage;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BlazorApp.Tests
{
  /// <summary>
  /// Runs the REST API stand-in in this process on the address the app's appsettings.json names.
  /// </summary>
  public sealed class ApiFixture : IAsyncLifetime
  {
    private WebApplication api;

    public async Task InitializeAsync()
    {
      api = RestApi.Program.Build(new string[0]);
      await api.StartAsync();
    }

    public async Task DisposeAsync()
    {
      await api.StopAsync();
      await api.DisposeAsync();
    }
  }

  [CollectionDefinition("api")]
  public class ApiCollection : ICollectionFixture<ApiFixture>
  {
  }

  /// <summary>
  /// A list page's test context: session storage over bUnit's JS interop, and a signed-in user.
  /// </summary>
  public abstract class ListPageTest : BunitContext
  {
    protected readonly BunitAuthorizationContext auth;

    protected ListPageTest(string userName)
    {
      JSInterop.Mode = JSRuntimeMode.Loose;
      Services.AddBlazoredSessionStorage();
      auth = AddAuthorization();
      auth.SetAuthorized(userName);
    }

    /// <summary>The UserID the session already holds when the page renders.</summary>
    protected void StoredUser(string userId)
    {
      JSInterop.Setup<string>("sessionStorage.getItem", "UserID").SetResult("\"" + userId + "\"");
    }

    /// <summary>Clicks the page's button with that text: a grid toolbar or dialog button, or Navigate.</summary>
    protected static void Click<T>(IRenderedComponent<T> page, string text) where T : IComponent
    {
      page.FindAll("button").First(b => b.TextContent == text).Click();
    }
  }
}
