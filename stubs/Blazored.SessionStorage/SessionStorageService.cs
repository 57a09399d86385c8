// Stand-in for the Blazored.SessionStorage package, which is not served here: only the members
// the app calls. Values are kept as JSON in the browser's sessionStorage through JS interop.
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Blazored.SessionStorage
{
  public interface ISessionStorageService
  {
    ValueTask<T> GetItemAsync<T>(string key);
    ValueTask SetItemAsync<T>(string key, T data);
  }

  public class SessionStorageService : ISessionStorageService
  {
    private readonly IJSRuntime jsRuntime;

    public SessionStorageService(IJSRuntime jsRuntime)
    {
      this.jsRuntime = jsRuntime;
    }

    public async ValueTask<T> GetItemAsync<T>(string key)
    {
      var json = await jsRuntime.InvokeAsync<string>("sessionStorage.getItem", key);
      return string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json);
    }

    public ValueTask SetItemAsync<T>(string key, T data)
    {
      return jsRuntime.InvokeVoidAsync("sessionStorage.setItem", key, JsonSerializer.Serialize(data));
    }
  }

  public static class ServiceCollectionExtensions
  {
    public static IServiceCollection AddBlazoredSessionStorage(this IServiceCollection services)
    {
      return services.AddScoped<ISessionStorageService, SessionStorageService>();
    }
  }
}
