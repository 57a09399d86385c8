using System.Collections.Generic;
using BlazorApp.Models;

namespace BlazorApp
{
  /// <summary>
  /// The sidebar menus per role; one instance per circuit, so the Expanded state stays per user.
  /// </summary>
  public class MenuService
  {
    public IEnumerable<MenuItem> MenuAdmin { get; } = new[]
    {
      new MenuItem { Name = "Beruf", Path = "/Admin/Beruf/BerufList", Icon = "work" },
      new MenuItem { Name = "Schulhaus", Path = "/Admin/Schulhaus/SchulhausList", Icon = "school" },
      new MenuItem { Name = "Benutzer", Path = "/Admin/User/UserList", Icon = "person" }
    };

    public IEnumerable<MenuItem> MenuCompany { get; } = new[]
    {
      new MenuItem { Name = "Beruf", Path = "/Admin/Beruf/BerufList", Icon = "work" }
    };
  }
}
