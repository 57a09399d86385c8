/*
 * Tests the user list page against the in-process API with the administrator signed in and no
 * session UserID set up. Row finds a grid row by the ID in its second cell. Edit and Delete work
 * on the row picked with its check-select box, and results are read back through UserController.
 */
using System.Linq;
using BlazorApp.Controller;
using BlazorApp.Pages.Admin.User;
using Bunit;
using Xunit;

namespace BlazorApp.Tests
{
  [Collection("api")]
  public class UserListTests : ListPageTest
  {
    public UserListTests()
      : base("admin@bwpm.local")
    {
    }

    private static AngleSharp.Dom.IElement Row(IRenderedComponent<UserList> page, string id)
    {
      // The ID sits in the second cell, so the first is skipped.
      return page.FindAll("tr.e-row").First(tr => tr.QuerySelectorAll("td")[1].TextContent == id);
    }

    [Fact]
    public void OthersSeeOnlyTheNotAuthorizedLine()
    {
      auth.SetRoles("Lehrer");
      var page = Render<UserList>();

      // A role other than Administrators gets only the not-authorized text and no table.
      Assert.Contains("displayed if the user is Not Authorized", page.Markup);
      Assert.Empty(page.FindAll("table"));
    }

    [Fact]
    public void TypShowsTheUsertypeName()
    {
      auth.SetRoles("Administrators");
      var page = Render<UserList>();

      Assert.Contains("displayed only if the user is Authorized", page.Markup);
      // User 1 has usertype 0, which the third cell shows as "Admin".
      Assert.Equal("Admin", Row(page, "1").QuerySelectorAll("td")[2].TextContent);
      Assert.Equal("User", Row(page, "3").QuerySelectorAll("td")[2].TextContent);
      // The password column is not shown.
      Assert.DoesNotContain(page.FindAll("th"), th => th.TextContent == "Passwort");
    }

    [Fact]
    public void EditPutsTheUser()
    {
      auth.SetRoles("Administrators");
      var page = Render<UserList>();
      Row(page, "2").QuerySelector("input.e-checkselect").Change(true);

      Click(page, "Edit");
      page.Find("#edit-email").Change("chef@bwpm.local");
      // Setting usertype 0 makes user 2 an administrator type, as user 1 is.
      page.Find("#edit-usertype").Change("0");
      Click(page, "Update");

      var stored = UserController.GetAllData().Single(u => u.ID == 2);
      Assert.Equal("chef@bwpm.local", stored.email);
      Assert.Equal(0, stored.usertype);
      Assert.Equal(System.DateTime.Today, stored.mutiert_am.Date);
    }

    [Fact]
    public void DeleteStoresAktivFalse()
    {
      auth.SetRoles("Administrators");
      var page = Render<UserList>();
      Row(page, "1").QuerySelector("input.e-checkselect").Change(true);

      Click(page, "Delete");

      var stored = UserController.GetAllData().Single(u => u.ID == 1);
      Assert.False(stored.aktiv);
      // Delete changes aktiv and mutiert_am only, and the stored password stays "admin".
      Assert.Equal("admin", stored.passwort);
      Assert.Equal(System.DateTime.Today, stored.mutiert_am.Date);
    }

    [Fact]
    public void AddSendsNoPut()
    {
      auth.SetRoles("Administrators");
      var page = Render<UserList>();

      Click(page, "Add");
      // ID 3 already exists, which sets up the check that an add doesn't overwrite it.
      page.Find("#edit-ID").Change("3");
      page.Find("#edit-username").Change("neu");
      Click(page, "Update");

      // User 3 keeps its name and the grid still has four rows, so the add sent no PUT.
      Assert.Equal("firma", UserController.GetAllData().Single(u => u.ID == 3).username);
      Assert.Equal(4, page.FindAll("tr.e-row").Count);
    }
  }
}
