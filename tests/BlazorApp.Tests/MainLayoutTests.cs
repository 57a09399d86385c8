/*
 * Renders MainLayout with bUnit, with Radzen components, session storage, and an
 * IHttpContextAccessor over a DefaultHttpContext that a test can change before rendering. One
 * theory checks that the panel menu follows the role: no role, Firma or Administrators. The other
 * tests check that choosing a theme adds its stylesheet link and that a phone user agent starts
 * with the sidebar folded. These tests don't join the "api" collection and don't call the REST
 * API.
 */
using System.Linq;
using Blazored.SessionStorage;
using BlazorApp.Shared;
using Bunit;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Radzen.Blazor;
using Xunit;

namespace BlazorApp.Tests
{
  public class MainLayoutTests : BunitContext
  {
    /// <summary>
    /// The field is kept so a test can set request headers on the same context the layout reads.
    /// </summary>
    private readonly DefaultHttpContext httpContext = new DefaultHttpContext();

    public MainLayoutTests()
    {
      JSInterop.Mode = JSRuntimeMode.Loose;
      Services.AddRadzenComponents();
      Services.AddBlazoredSessionStorage();
      Services.AddSingleton<IHttpContextAccessor>(new HttpContextAccessor { HttpContext = httpContext });
      Services.AddScoped<MenuService>();
      Services.AddScoped<ThemeState>();
      Services.AddScoped<ExampleService>();
    }

    /// <summary>
    /// Gives the texts of the rendered panel menu items in render order, ready to compare with an
    /// expected array.
    /// </summary>
    private string[] MenuTexts(IRenderedComponent<MainLayout> layout)
    {
      return layout.FindComponents<RadzenPanelMenuItem>().Select(item => item.Instance.Text).ToArray();
    }

    [Theory]
    [InlineData(null, new[] { "Anmelden", "Registrierung Firma", "Registrierung Lehrer" })]
    [InlineData("Firma", new[] { "Beruf", "Abmelden" })]
    [InlineData("Administrators", new[] { "Beruf", "Schulhaus", "Benutzer", "Abmelden" })]
    public void MenuFollowsTheRole(string role, string[] expected)
    {
      var auth = AddAuthorization();
      // With a null role the user stays unauthorized and sees the sign-in and registration items;
      // with Firma, for example, only Beruf and Abmelden show.
      if (role != null)
      {
        auth.SetAuthorized("someone");
        auth.SetRoles(role);
      }
      var layout = Render<MainLayout>();

      Assert.Equal(expected, MenuTexts(layout));
      if (role == "Administrators")
      {
        // The administrator menu has to link to the user list page.
        Assert.Contains(layout.FindComponents<RadzenPanelMenuItem>(), item => item.Instance.Path == "/Admin/User/UserList");
      }
    }

    [Fact]
    public void ThemeSwitchAddsTheThemeStylesheet()
    {
      AddAuthorization();
      var layout = Render<MainLayout>();
      // Before a theme is chosen the layout renders no stylesheet link.
      Assert.Empty(layout.FindAll("link"));

      var dropDown = layout.FindComponent<RadzenDropDown<string>>();
      // The change goes through the renderer's dispatcher, as a real drop-down selection would.
      layout.InvokeAsync(() => dropDown.Instance.Change.InvokeAsync("dark"));

      Assert.Equal("dark", Services.GetRequiredService<ThemeState>().CurrentTheme);
      // The href is built from the theme name: "dark" gives the Radzen dark.css.
      Assert.Equal("_content/Radzen.Blazor/css/dark.css", layout.Find("link").GetAttribute("href"));
    }

    [Fact]
    public void PhonesStartFoldedAndTheToggleFlipsSidebarAndBody()
    {
      AddAuthorization();
      // The user agent has to be set before Render, because the first render decides whether the
      // sidebar starts folded.
      httpContext.Request.Headers.UserAgent = "Mozilla/5.0 (iPhone; CPU iPhone OS 17_0 like Mac OS X)";
      var layout = Render<MainLayout>();
      Assert.False(layout.FindComponent<RadzenSidebar>().Instance.Expanded);
      Assert.True(layout.FindComponent<RadzenBody>().Instance.Expanded);

      // One click on the toggle swaps both flags, so the sidebar and the body never expand
      // together.
      layout.Find(".rz-sidebar-toggle").Click();

      Assert.True(layout.FindComponent<RadzenSidebar>().Instance.Expanded);
      Assert.False(layout.FindComponent<RadzenBody>().Instance.Expanded);
    }
  }
}
