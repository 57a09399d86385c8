/*
 * Tests the Schulhaus list page against the in-process API. The constructor signs in the
 * administrator and stores "schulhaus-admin" as the session UserID, so every row the page writes
 * carries that mutierer. Each test sets its role before rendering, because the grid renders for
 * Administrators only.
 */
using System.Linq;
using BlazorApp.Controller;
using BlazorApp.Pages.Admin.Schulhaus;
using Bunit;
using Xunit;

namespace BlazorApp.Tests
{
  [Collection("api")]
  public class SchulhausListTests : ListPageTest
  {
    public SchulhausListTests()
      : base("admin@bwpm.local")
    {
      StoredUser("schulhaus-admin");
    }

    [Fact]
    public void OnlyAdministratorsSeeTheGrid()
    {
      // With Firma the heading still shows but no table does.
      auth.SetRoles("Firma");
      var page = Render<SchulhausList>();
      Assert.Equal("Schulhaus", page.Find("h1").TextContent);
      Assert.Empty(page.FindAll("table"));

      auth.SetRoles("Administrators");
      // A new render after the role change shows the grid, so authorization is checked on each
      // render and not just the first.
      page.Render();
      Assert.Contains(page.FindAll("tr.e-row"), tr => tr.TextContent.Contains("Schulhaus Zentrum"));
    }

    [Fact]
    public void AddPostsAndTheListIsReloaded()
    {
      auth.SetRoles("Administrators");
      var page = Render<SchulhausList>();

      Click(page, "Add");
      page.Find("#edit-bezeichnung").Change("Schulhaus West");
      page.Find("#edit-ort").Change("Basel");
      Click(page, "Update");

      var stored = SchulhausController.GetAllData().Single(s => s.bezeichnung == "Schulhaus West");
      Assert.True(stored.aktiv);
      Assert.Equal("schulhaus-admin", stored.mutierer);
      // A row's text runs its cells together, so ID 4 would read "4Schulhaus West".
      Assert.Contains(page.FindAll("tr.e-row"), tr => tr.TextContent.Contains(stored.ID + "Schulhaus West"));
    }

    [Fact]
    public void DeleteStoresAktivFalseAndKeepsTheRow()
    {
      auth.SetRoles("Administrators");
      var page = Render<SchulhausList>();
      var row = page.FindAll("tr.e-row").First(tr => tr.TextContent.Contains("Schulhaus Süd"));
      // The row is selected through its check-select box before Delete.
      row.QuerySelector("input.e-checkselect").Change(true);

      Click(page, "Delete");

      var stored = SchulhausController.GetAllData().Single(s => s.ID == 3);
      Assert.False(stored.aktiv);
      Assert.Equal("schulhaus-admin", stored.mutierer);
      var shown = page.FindAll("tr.e-row").Single(tr => tr.TextContent.Contains("Schulhaus Süd"));
      // Delete keeps the row, and its disabled aktiv checkbox is now unchecked.
      Assert.False(shown.QuerySelectorAll("input[disabled]").Single().HasAttribute("checked"));
    }
  }
}
