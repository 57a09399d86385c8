/*
 * Starts the whole app through WebApplicationFactory<Program> and overrides two settings: a fresh
 * SQLite file and the EmailSender port of a new SmtpListener. Forms are fetched with GET and
 * posted back with the antiforgery token taken from them. Redirects are not followed, so the tests
 * can assert redirect and OK statuses. The Identity store is checked through a service scope.
 * xUnit builds one instance per test, so each test gets its own database and listener, and Dispose
 * removes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BlazorApp.Helper;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BlazorApp.Tests
{
  /// <summary>
  /// The app as Program starts it, on a fresh SQLite file, mailing to a local SMTP listener.
  /// </summary>
  public class IdentityTests : IDisposable
  {
    /// <summary>
    /// The listener takes one SMTP session only, so a test can see at most one mail.
    /// </summary>
    private readonly SmtpListener smtp = new SmtpListener();
    /// <summary>
    /// A GUID file name keeps each test's database apart.
    /// </summary>
    private readonly string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
    private readonly WebApplicationFactory<Program> factory;

    public IdentityTests()
    {
      // These in-memory entries override the app's own values for the connection string and the
      // mail port.
      factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
        builder.ConfigureAppConfiguration((context, config) => config.AddInMemoryCollection(new Dictionary<string, string>
        {
          ["ConnectionStrings:DefaultConnection"] = "Data Source=" + database,
          ["EmailSender:Port"] = smtp.Port.ToString()
        })));
    }

    public void Dispose()
    {
      factory.Dispose();
      // The factory is disposed first, so the host stops before its database file is deleted.
      File.Delete(database);
    }

    private HttpClient Client()
    {
      // With redirects off, a 302 reaches the test as is instead of turning into the status of the
      // page it points to.
      return factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
    }

    private static async Task<HttpResponseMessage> PostForm(HttpClient client, string path, Dictionary<string, string> fields)
    {
      var form = await client.GetStringAsync(path);
      // The token is read from the hidden input of the form just fetched, and it goes out through
      // the same client.
      fields["__RequestVerificationToken"] = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
      return await client.PostAsync(path, new FormUrlEncodedContent(fields));
    }

    private static Task<HttpResponseMessage> Login(HttpClient client, string email, string password)
    {
      return PostForm(client, "/Identity/Account/Login", new Dictionary<string, string>
      {
        ["Input.Email"] = email, ["Input.Password"] = password, ["Input.RememberMe"] = "false"
      });
    }

    [Fact]
    public async Task RegisteredCompanyGetsItsRoleAndSignsInAfterConfirming()
    {
      var client = Client();
      var register = await PostForm(client, "/identity/account/registercompany", new Dictionary<string, string>
      {
        ["Input.Email"] = "firma@example.com", ["Input.Password"] = "Firma-1234", ["Input.ConfirmPassword"] = "Firma-1234"
      });
      // A successful registration redirects.
      Assert.Equal(HttpStatusCode.Redirect, register.StatusCode);
      // Before the address is confirmed, login answers OK and shows the form again instead of
      // redirecting, so the sign-in was refused.
      Assert.Equal(HttpStatusCode.OK, (await Login(client, "firma@example.com", "Firma-1234")).StatusCode);

      // WaitAsync throws if no mail arrives within ten seconds.
      var mail = await smtp.Mail.WaitAsync(TimeSpan.FromSeconds(10));
      Assert.Contains("From: noreply@bwpm.local", mail);
      Assert.Contains("To: firma@example.com", mail);
      // Link undoes quoted-printable soft breaks and =XX escapes, then HTML entities, to get the
      // confirmation URL.
      var link = new Uri(SmtpListener.Link(mail));
      Assert.Equal("/Identity/Account/ConfirmEmail", link.AbsolutePath);
      Assert.Contains("Thank you for confirming your email.", await client.GetStringAsync(link.PathAndQuery));

      using (var scope = factory.Services.CreateScope())
      {
        var users = scope.ServiceProvider.GetRequiredService<UserManager<IdentityUser>>();
        var user = await users.FindByEmailAsync("firma@example.com");
        Assert.Equal(new[] { "Firma" }, await users.GetRolesAsync(user));
      }
      var login = await Login(client, "firma@example.com", "Firma-1234");
      // Once the address is confirmed, the same login redirects.
      Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
    }

    [Fact]
    public async Task RegistrationShowsErrorsOnTheForm()
    {
      var client = Client();
      var response = await PostForm(client, "/identity/account/registerteacher", new Dictionary<string, string>
      {
        ["Input.Email"] = "lehrer@example.com", ["Input.Password"] = "short", ["Input.ConfirmPassword"] = "short"
      });

      // Invalid input comes back as the form with status OK, not as a redirect.
      Assert.Equal(HttpStatusCode.OK, response.StatusCode);
      Assert.Contains("Passwords must be at least 6 characters.", await response.Content.ReadAsStringAsync());
      // No SMTP session has finished, so no confirmation mail went out.
      Assert.False(smtp.Mail.IsCompleted);
    }

    [Fact]
    public async Task AdministratorFromSettingsIsCreatedAtStart()
    {
      var client = Client();
      // These credentials exist only because the app creates the administrator from its settings
      // at startup.
      var login = await Login(client, "admin@bwpm.local", "Admin-1234");

      Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
      using var scope = factory.Services.CreateScope();
      var users = scope.ServiceProvider.GetRequiredService<UserManager<IdentityUser>>();
      Assert.True(await users.IsInRoleAsync(await users.FindByEmailAsync("admin@bwpm.local"), "Administrators"));
    }

    [Fact]
    public async Task ConfirmEmailRedirectsRefusesAndReportsErrors()
    {
      var client = Client();
      string userId;
      using (var scope = factory.Services.CreateScope())
      {
        var users = scope.ServiceProvider.GetRequiredService<UserManager<IdentityUser>>();
        var user = new IdentityUser { UserName = "lehrer@example.com", Email = "lehrer@example.com" };
        await users.CreateAsync(user, "Lehrer-1234");
        userId = user.Id;
      }
      // The code decodes as base64url but is no valid token, so the check goes as far as token
      // validation.
      var wrongCode = WebEncoders.Base64UrlEncode(System.Text.Encoding.UTF8.GetBytes("not-a-token"));

      // Without userId and code the page redirects to the root.
      var bare = await client.GetAsync("/Identity/Account/ConfirmEmail");
      Assert.Equal(HttpStatusCode.Redirect, bare.StatusCode);
      Assert.Equal("/", bare.Headers.Location.OriginalString);
      // An unknown user gives 404, while a known user with a bad code gets the page with an error
      // text.
      var unknown = await client.GetAsync("/Identity/Account/ConfirmEmail?userId=nobody&code=" + wrongCode);
      Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
      var wrong = await client.GetStringAsync($"/Identity/Account/ConfirmEmail?userId={userId}&code={wrongCode}");
      Assert.Contains("Error confirming your email.", wrong);
    }

    [Fact]
    public async Task AccessDeniedAndErrorPagesRender()
    {
      var client = Client();

      Assert.Contains("Access denied", await client.GetStringAsync("/Identity/Account/AccessDenied"));
      Assert.Contains("Request ID:", await client.GetStringAsync("/Identity/Error"));
    }

    [Fact]
    public async Task EmailSenderDeliversOverSmtp()
    {
      // The sender is built directly with the listener's port, without the app's host.
      var sender = new EmailSender("localhost", smtp.Port, false, "noreply@bwpm.local", "");

      await sender.SendEmailAsync("lehrer@example.com", "Hallo", "<b>Willkommen</b>");

      var mail = await smtp.Mail.WaitAsync(TimeSpan.FromSeconds(10));
      Assert.Contains("From: noreply@bwpm.local", mail);
      Assert.Contains("Subject: Hallo", mail);
      Assert.Contains("Content-Type: text/html", mail);
      Assert.Contains("<b>Willkommen</b>", mail);
    }
  }
}
