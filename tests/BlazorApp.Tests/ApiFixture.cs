using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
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
}
