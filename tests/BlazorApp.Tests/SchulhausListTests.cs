using System.Linq;
using BlazorApp.Controller;
using BlazorApp.Pages.Admin.Schulhaus;
using Blazored.SessionStorage;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BlazorApp.Tests
{
  [Collection("api")]
  public class SchulhausListTests : BunitContext
  {
    private readonly BunitAuthorizationContext auth;

    public SchulhausListTests()
    {
      JSInterop.Mode = JSRuntimeMode.Loose;
      JSInterop.Setup<string>("sessionStorage.getItem", "UserID").SetResult("\"schulhaus-admin\"");
      Services.AddBlazoredSessionStorage();
      auth = AddAuthorization();
      auth.SetAuthorized("admin@bwpm.local");
    }

    [Fact]
    public void OnlyAdministratorsSeeTheGrid()
    {
      auth.SetRoles("Firma");
      var page = Render<SchulhausList>();
      Assert.Equal("Schulhaus", page.Find("h1").TextContent);
      Assert.Empty(page.FindAll("table"));

      auth.SetRoles("Administrators");
      page.Render();
      Assert.Contains(page.FindAll("tr.e-row"), tr => tr.TextContent.Contains("Schulhaus Zentrum"));
    }

    [Fact]
    public void AddPostsAndTheListIsReloaded()
    {
      auth.SetRoles("Administrators");
      var page = Render<SchulhausList>();

      PageButtons.Click(page, "Add");
      page.Find("#edit-bezeichnung").Change("Schulhaus West");
      page.Find("#edit-ort").Change("Basel");
      PageButtons.Click(page, "Update");

      var stored = SchulhausController.GetAllData().Single(s => s.bezeichnung == "Schulhaus West");
      Assert.True(stored.aktiv);
      Assert.Equal("schulhaus-admin", stored.mutierer);
      Assert.Contains(page.FindAll("tr.e-row"), tr => tr.TextContent.Contains(stored.ID + "Schulhaus West"));
    }

    [Fact]
    public void DeleteStoresAktivFalseAndKeepsTheRow()
    {
      auth.SetRoles("Administrators");
      var page = Render<SchulhausList>();
      var row = page.FindAll("tr.e-row").First(tr => tr.TextContent.Contains("Schulhaus Süd"));
      row.QuerySelector("input.e-checkselect").Change(true);

      PageButtons.Click(page, "Delete");

      var stored = SchulhausController.GetAllData().Single(s => s.ID == 3);
      Assert.False(stored.aktiv);
      Assert.Equal("schulhaus-admin", stored.mutierer);
      var shown = page.FindAll("tr.e-row").Single(tr => tr.TextContent.Contains("Schulhaus Süd"));
      Assert.False(shown.QuerySelectorAll("input[disabled]").Single().HasAttribute("checked"));
    }
  }
}
