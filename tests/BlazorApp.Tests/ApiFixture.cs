using System.Linq;
using System.Threading.Tasks;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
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

  public static class PageButtons
  {
    /// <summary>Clicks the page's button with that text: a grid toolbar or dialog button, or Navigate.</summary>
    public static void Click<T>(IRenderedComponent<T> page, string text) where T : IComponent
    {
      page.FindAll("button").First(b => b.TextContent == text).Click();
    }
  }
}
