using System;
using System.Linq;
using BlazorApp.Controller;
using BlazorApp.Pages.Admin.Beruf;
using Bunit;
using Xunit;

namespace BlazorApp.Tests
{
  [Collection("api")]
  public class BerufListTests : ListPageTest
  {
    public BerufListTests()
      : base("firma@example.com")
    {
      auth.SetRoles("Firma");
    }

    [Fact]
    public void KeepsTheFirstClaimAsSessionUser()
    {
      Render<BerufListe>();

      // No StoredUser is set up here, so every sessionStorage.setItem call has to have written the
      // signed-in name under UserID, JSON-quoted the way a stored string is.
      var sets = JSInterop.Invocations["sessionStorage.setItem"];
      Assert.NotEmpty(sets);
      Assert.All(sets, set => Assert.Equal(new object[] { "UserID", "\"firma@example.com\"" }, set.Arguments));
    }

    [Fact]
    public void AddPostsStampsTheRowAndSelectsItOnItsPage()
    {
      StoredUser("beruf-add");
      var page = Render<BerufListe>();
      // Five rows per page plus a sort by ID set up the last check, which expects the grid to
      // leave page 1 to show the new selected row.
      page.Find("select.e-pagesizes").Change("5");
      page.FindAll("th").First(th => th.TextContent == "ID").Click();

      Click(page, "Add");
      page.Find("#edit-bezeichnung").Change("Gärtner/in EFZ");
      page.Find("#edit-lehrjahre").Change("3");
      Click(page, "Update");

      // The new row is found by its name, and its mutierer must equal the session's UserID, not
      // the signed-in name.
      var stored = BerufController.GetAllData().Single(b => b.bezeichnung == "Gärtner/in EFZ");
      Assert.Equal("beruf-add", stored.mutierer);
      Assert.True(stored.aktiv);
      Assert.Equal(3, stored.lehrjahre);
      Assert.Equal(DateTime.Today, stored.erstellt_am.Date);
      var selected = page.Find("tr.e-selected");
      // The first cell of a row holds its ID.
      Assert.Equal(stored.ID.ToString(), selected.QuerySelector("td").TextContent);
      Assert.NotEqual("1", page.Find("button.e-currentitem").TextContent);
    }

    [Fact]
    public void EditPutsTheRowWithMutierer()
    {
      StoredUser("beruf-edit");
      var page = Render<BerufListe>();
      page.FindAll("tr.e-row").First(tr => tr.QuerySelector("td").TextContent == "3").Click();

      Click(page, "Edit");
      // In edit mode the ID field is read-only.
      Assert.True(page.Find("#edit-ID").HasAttribute("readonly"));
      page.Find("#edit-beschreibung").Change("Gebäudeautomation");
      Click(page, "Update");

      var stored = BerufController.GetAllData().Single(b => b.ID == 3);
      Assert.Equal("Gebäudeautomation", stored.beschreibung);
      Assert.Equal("beruf-edit", stored.mutierer);
      Assert.Equal(DateTime.Today, stored.mutiert_am.Date);
      // The name was left alone, so the edit keeps the row's other fields.
      Assert.Equal("Elektroinstallateur/in EFZ", stored.bezeichnung);
    }

    [Fact]
    public void NavigateEndsWhenNoRowMatches()
    {
      var page = Render<BerufListe>();

      // A search that never ends would keep this click from returning; the test command's hang
      // timeout reports it.
      Click(page, "Navigate");

      // No row is selected once the search gives up.
      Assert.Empty(page.FindAll("tr.e-selected"));
    }
  }
}
