/*
 * Sets up the site: an Identity store with roles on SQLite that requires a confirmed account
 * before sign-in, one mail sender built from the EmailSender settings, Razor Pages with
 * server-side Blazor, and per-circuit UI services. Configure first seeds the database, the roles
 * and the administrator, blocking until done. Only then does it build the pipeline, where
 * authentication sits after routing and before authorization and the endpoints.
 */
using System;
using System.Threading.Tasks;
using BlazorApp.Data;
using BlazorApp.Helper;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Radzen;

namespace BlazorApp
{
  public class Startup
  {
    /// <summary>
    /// Holds every role name the code assigns: "Administrators" to the seeded administrator, and
    /// "Firma" or "Lehrer" in RegisterAccountModel. Adding a user to a role that does not exist
    /// fails, so a new role must be added here.
    /// </summary>
    private static readonly string[] Roles = { "Administrators", "Firma", "Lehrer" };

    public Startup(IConfiguration configuration)
    {
      Configuration = configuration;
    }

    public IConfiguration Configuration { get; }

    public void ConfigureServices(IServiceCollection services)
    {
      services.AddDbContext<ApplicationDbContext>(options =>
        options.UseSqlite(Configuration.GetConnectionString("DefaultConnection")));
      // AddRoles registers RoleManager<IdentityRole>, which InitializeIdentity resolves.
      services.AddDefaultIdentity<IdentityUser>(options => options.SignIn.RequireConfirmedAccount = true)
        .AddRoles<IdentityRole>()
        .AddEntityFrameworkStores<ApplicationDbContext>();
      var mail = Configuration.GetSection("EmailSender");
      // One sender is built at startup and shared by every request; a missing Port or EnableSSL
      // setting reads as 0 or false.
      services.AddSingleton<IEmailSender>(new EmailSender(mail["Host"], mail.GetValue<int>("Port"),
        mail.GetValue<bool>("EnableSSL"), mail["UserName"], mail["Password"]));

      services.AddRazorPages();
      services.AddServerSideBlazor();
      services.AddHttpContextAccessor();
      services.AddRadzenComponents();
      services.AddBlazoredSessionStorage();
      services.AddScoped<MenuService>();
      services.AddScoped<ThemeState>();
      services.AddScoped<ExampleService>();
    }

    public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
    {
      // Blocking here means the roles and administrator exist before any request is served; an
      // exception thrown here stops startup.
      InitializeIdentity(app.ApplicationServices).GetAwaiter().GetResult();
      if (!env.IsDevelopment())
      {
        // Only outside development do unhandled errors go to the Identity error page.
        app.UseExceptionHandler("/Identity/Error");
      }

      app.UseStaticFiles();
      app.UseRouting();
      app.UseAuthentication();
      app.UseAuthorization();
      app.UseEndpoints(endpoints =>
      {
        endpoints.MapRazorPages();
        endpoints.MapBlazorHub();
        // Any path that no page or hub matches is served by the /Index page.
        endpoints.MapFallbackToPage("/Index");
      });
    }

    /// <summary>
    /// Creates the database when missing, the roles the menu checks, and the administrator from
    /// settings, since nothing in the app can make one.
    /// </summary>
    private async Task InitializeIdentity(IServiceProvider services)
    {
      using var scope = services.CreateScope();
      // Creates the schema only when the database does not exist; it applies no migrations and
      // leaves an existing schema as it is.
      scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureCreated();
      var roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
      foreach (var role in Roles)
      {
        // Checking first keeps a restart from trying to create the same role twice.
        if (!await roleManager.RoleExistsAsync(role))
        {
          await roleManager.CreateAsync(new IdentityRole(role));
        }
      }

      var userManager = scope.ServiceProvider.GetRequiredService<UserManager<IdentityUser>>();
      var email = Configuration["Administrator:Email"];
      // Keyed on the configured email; if Administrator:Email is not set, FindByEmailAsync is
      // handed null and throws.
      if (await userManager.FindByEmailAsync(email) == null)
      {
        // EmailConfirmed is set because RequireConfirmedAccount would otherwise block sign-in, and
        // no link is ever mailed for this account.
        var admin = new IdentityUser { UserName = email, Email = email, EmailConfirmed = true };
        await userManager.CreateAsync(admin, Configuration["Administrator:Password"]);
        await userManager.AddToRoleAsync(admin, "Administrators");
      }
    }
  }
}
