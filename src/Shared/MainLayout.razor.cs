/*
 * Builds the app's main layout in code with RenderTreeBuilder. It emits an optional theme
 * stylesheet, the Radzen dialog, notification, tooltip and context-menu hosts, a header with a
 * sidebar toggle and a theme dropdown, a body that wraps the routed page, a role-driven sidebar
 * menu and a footer. OnInitialized runs before the first render: it may collapse the sidebar based
 * on the user agent, and it loads both menus from MenuService, which BuildRenderTree then reads.
 * The toggle, the components' ExpandedChanged callbacks and the render all share the
 * sidebarExpanded and bodyExpanded flags, while ChangeTheme writes ThemeState and navigates to the
 * current URI so the next render picks up the new stylesheet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Blazored.SessionStorage;

namespace BlazorApp.Shared
{
    /// <summary>
    /// Markup is produced by hand, and every builder call gets a fixed literal sequence number so
    /// the renderer can match frames between renders; reusing a number for a different frame within
    /// one fragment would confuse diffing.
    /// </summary>
    public class MainLayout : LayoutComponentBase
    {
        [Inject]
        private ISessionStorageService sessionStorage { get; set; }

        /// <summary>
        /// Read only in OnInitialized, where HttpContext may be missing; the null checks there keep
        /// the default expanded sidebar in that case.
        /// </summary>
        [Inject]
        private IHttpContextAccessor httpContextAccessor { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Used by ChangeTheme to navigate back to the current page after the theme changes.
        /// </summary>
        [Inject]
        private NavigationManager UriHelper { get; set; }

        /// <summary>
        /// Supplies both menu sequences, read once in OnInitialized.
        /// </summary>
        [Inject]
        private MenuService MenuService { get; set; }

        [Inject]
        private ExampleService ExampleService { get; set; }

        /// <summary>
        /// Holds the current theme name; every render reads it for the stylesheet link and the
        /// dropdown value, and ChangeTheme writes it.
        /// </summary>
        [Inject]
        private ThemeState ThemeState { get; set; }

        public Task<AuthenticationState> authenticationStateTask { get; set; }

        /// <summary>
        /// Derived from ThemeState, so CurrentTheme "dark" yields "dark.css", which BuildRenderTree
        /// turns into "_content/Radzen.Blazor/css/dark.css".
        /// </summary>
        string Theme
        {
            get
            {
                return $"{ThemeState.CurrentTheme}.css";
            }
        }
        /// <summary>
        /// Starts as the opposite of bodyExpanded; the toggle flips both and OnInitialized sets the
        /// inverse pair, so they stay complements unless a component's ExpandedChanged callback
        /// changes one alone.
        /// </summary>
        private bool sidebarExpanded = true;
        private bool bodyExpanded = false;

        private RadzenSidebar sidebar0;
        private RadzenBody body0;

        /// <summary>
        /// Declared as object holding an anonymous-type array and cast to IEnumerable for the
        /// dropdown; each Value doubles as the ThemeState name and the CSS file stem, while Text is
        /// the label shown.
        /// </summary>
        object themes = new[] { 
            new { Text = "Default", Value = "default" },
            new { Text = "Dark", Value = "dark" },
            new { Text = "Software", Value = "software" },
            new { Text = "Humanistic", Value = "humanistic" },
            new { Text = "Fluent", Value = "fluent" }
        };

        /// <summary>
        /// Null until OnInitialized; RenderMenu enumerates them without a null check, so
        /// MenuService must return non-null sequences.
        /// </summary>
        IEnumerable<BlazorApp.Models.MenuItem> AdminMenu;
		IEnumerable<BlazorApp.Models.MenuItem> CompanyMenu;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // No link element is emitted for the "default" theme; only the other themes add a
            // stylesheet.
            if (Theme != "default.css")
            {
                builder.OpenElement(0, "link");
                builder.AddAttribute(1, "href", "_content/Radzen.Blazor/css/" + Theme);
                builder.AddAttribute(2, "rel", "stylesheet");
                builder.CloseElement();
            }

            // These hosts take no parameters; they give dialogs, notifications, tooltips and
            // context menus opened through Radzen's services a place to render.
            builder.OpenComponent<RadzenDialog>(3);
            builder.CloseComponent();
            builder.OpenComponent<RadzenNotification>(4);
            builder.CloseComponent();
            builder.OpenComponent<RadzenTooltip>(5);
            builder.CloseComponent();
            builder.OpenComponent<RadzenContextMenu>(6);
            builder.CloseComponent();

            builder.OpenComponent<RadzenHeader>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenElement(9, "div");
                headerBuilder.AddAttribute(10, "class", "row justify-content-start align-items-center");

                headerBuilder.OpenElement(11, "div");
                headerBuilder.AddAttribute(12, "class", "col-6 d-flex align-items-center");
                headerBuilder.OpenComponent<RadzenSidebarToggle>(13);
                // Flipping both flags together keeps sidebar and body in opposite states; creating
                // the callback with this as receiver makes the layout re-render afterwards.
                headerBuilder.AddAttribute(14, "Click", EventCallback.Factory.Create<EventArgs>(this, args =>
                {
                    sidebarExpanded = !sidebarExpanded;
                    bodyExpanded = !bodyExpanded;
                }));
                headerBuilder.CloseComponent();
                headerBuilder.OpenComponent<RadzenLabel>(15);
                headerBuilder.AddAttribute(16, "Text", "Berufwahl-Parcours-Manager");
                headerBuilder.CloseComponent();
                headerBuilder.CloseElement();

                headerBuilder.OpenElement(17, "div");
                headerBuilder.AddAttribute(18, "class", "col-6 d-flex align-items-center justify-content-end");
                headerBuilder.AddMarkupContent(19, "<label class=\"d-none d-sm-inline-block\" style=\"margin-left: 1rem\">Ansicht:</label>\r\n                ");
                headerBuilder.OpenComponent<RadzenDropDown<string>>(20);
                headerBuilder.AddAttribute(21, "style", "margin:0 .5rem");
                headerBuilder.AddAttribute(22, "TextProperty", "Text");
                headerBuilder.AddAttribute(23, "ValueProperty", "Value");
                headerBuilder.AddAttribute(24, "Data", (IEnumerable)themes);
                // The dropdown is not two-way bound: its shown value comes from ThemeState on each
                // render, and Change hands the selected Value string to ChangeTheme.
                headerBuilder.AddAttribute(25, "Value", ThemeState.CurrentTheme);
                headerBuilder.AddAttribute(26, "Change", EventCallback.Factory.Create<object>(this, ChangeTheme));
                headerBuilder.CloseComponent();
                headerBuilder.CloseElement();

                headerBuilder.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "style", "width:100%");
            builder.OpenComponent<RadzenBody>(29);
            // Expanded together with ExpandedChanged acts as a two-way binding, so when RadzenBody
            // changes its own state the field follows and the next render does not undo it.
            builder.AddAttribute(30, "Expanded", bodyExpanded);
            builder.AddAttribute(31, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => bodyExpanded = value));
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(bodyBuilder =>
            {
                bodyBuilder.OpenComponent<RadzenContentContainer>(33);
                bodyBuilder.AddAttribute(34, "Name", "main");
                // Body is the routed page content supplied through LayoutComponentBase.
                bodyBuilder.AddAttribute(35, "ChildContent", Body);
                bodyBuilder.CloseComponent();
            }));
            // body0 is only assigned after this component has rendered, so it is null during the
            // first BuildRenderTree.
            builder.AddComponentReferenceCapture(36, value => body0 = (RadzenBody)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<RadzenSidebar>(37);
            builder.AddAttribute(38, "Expanded", sidebarExpanded);
            builder.AddAttribute(39, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => sidebarExpanded = value));
            builder.AddAttribute(40, "ChildContent", (RenderFragment)(sidebarBuilder =>
            {
                sidebarBuilder.OpenComponent<RadzenPanelMenu>(41);
                sidebarBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(menuBuilder =>
                {
                    // The two AuthorizeViews are evaluated independently; a user holding both
                    // "Firma" and "Administrators" sees both menus, each followed by its own
                    // logout link.
                    menuBuilder.OpenComponent<AuthorizeView>(43);
                    menuBuilder.AddAttribute(44, "Roles", "Firma");
                    menuBuilder.AddAttribute(45, "Authorized", (RenderFragment<AuthenticationState>)(context => viewBuilder =>
                    {
                        RenderMenu(viewBuilder, CompanyMenu);
                        RenderMenuLink(viewBuilder, "Abmelden", "/identity/account/logout");
                    }));
                    // Empty for non-"Firma" users, so the anonymous links come only from the
                    // second view and are not shown twice.
                    menuBuilder.AddAttribute(46, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => viewBuilder => { }));
                    menuBuilder.CloseComponent();

                    menuBuilder.OpenComponent<AuthorizeView>(47);
                    menuBuilder.AddAttribute(48, "Roles", "Administrators");
                    menuBuilder.AddAttribute(49, "Authorized", (RenderFragment<AuthenticationState>)(context => viewBuilder =>
                    {
                        RenderMenu(viewBuilder, AdminMenu);
                        RenderMenuLink(viewBuilder, "Abmelden", "/identity/account/logout");
                    }));
                    // This branch shows to anyone not in "Administrators"; users in "Firma" have
                    // the company menu above instead of these links.
                    menuBuilder.AddAttribute(50, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => viewBuilder =>
                    {
                        // An anonymous user has no roles, so IsInRole is false and all three links
                        // below render.
                        if (context.User.IsInRole("Firma")) return;
                        RenderMenuLink(viewBuilder, "Anmelden", "/identity/account/login");
                        RenderMenuLink(viewBuilder, "Registrierung Firma", "/identity/account/registercompany");
                        RenderMenuLink(viewBuilder, "Registrierung Lehrer", "/identity/account/registerteacher");
                    }));
                    menuBuilder.CloseComponent();
                }));
                sidebarBuilder.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(51, value => sidebar0 = (RadzenSidebar)value);
            builder.CloseComponent();

            builder.OpenComponent<RadzenFooter>(52);
            builder.AddAttribute(53, "ChildContent", (RenderFragment)(footerBuilder =>
            {
                footerBuilder.OpenComponent<RadzenLabel>(54);
                footerBuilder.AddAttribute(55, "Text", "Radzen Blazor Components, Copyright © 2020");
                footerBuilder.CloseComponent();
                footerBuilder.OpenComponent<RadzenLink>(56);
                footerBuilder.AddAttribute(57, "Text", "[source]");
                footerBuilder.AddAttribute(58, "Path", "https://github.com/radzenhq/radzen-blazor");
                footerBuilder.AddAttribute(59, "Target", "_blank");
                footerBuilder.AddAttribute(60, "Style", "margin-left:5px;vertical-align:bottom;");
                footerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders one flat menu entry with an empty icon; its sequence numbers start at 100 to
        /// stay clear of those used in BuildRenderTree.
        /// </summary>
        private void RenderMenuLink(RenderTreeBuilder builder, string text, string path)
        {
            builder.OpenComponent<RadzenPanelMenuItem>(100);
            builder.AddAttribute(101, "Text", text);
            builder.AddAttribute(102, "Path", path);
            builder.AddAttribute(103, "Icon", "");
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders at most three levels: top entries, their children and the children's children,
        /// and anything deeper is ignored. A child with non-null Children becomes a group without a
        /// Path; otherwise it becomes a leaf with Path and Icon. Each ExpandedChanged lambda
        /// captures its own loop variable, so toggling a group writes Expanded back to that model
        /// item and the state survives re-renders.
        /// </summary>
        private void RenderMenu(RenderTreeBuilder builder, IEnumerable<BlazorApp.Models.MenuItem> menu)
        {
            foreach (var mentry in menu)
            {
                builder.OpenComponent<RadzenPanelMenuItem>(200);
                builder.AddAttribute(201, "Text", mentry.Name);
                builder.AddAttribute(202, "Path", mentry.Path);
                builder.AddAttribute(203, "Icon", mentry.Icon);
                builder.AddAttribute(204, "Expanded", mentry.Expanded);
                builder.AddAttribute(205, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => mentry.Expanded = value));
                builder.AddAttribute(206, "ChildContent", (RenderFragment)(entryBuilder =>
                {
                    // A top entry with null Children renders with empty content.
                    if (mentry.Children != null)
                    {
                        foreach (var child in mentry.Children)
                        {
                            if (child.Children != null)
                            {
                                entryBuilder.OpenComponent<RadzenPanelMenuItem>(207);
                                entryBuilder.AddAttribute(208, "Text", child.Name);
                                entryBuilder.AddAttribute(209, "Icon", child.Icon);
                                entryBuilder.AddAttribute(210, "Expanded", child.Expanded);
                                entryBuilder.AddAttribute(211, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => child.Expanded = value));
                                entryBuilder.AddAttribute(212, "ChildContent", (RenderFragment)(childBuilder =>
                                {
                                    // Third-level items get only Text and Path, with no icon or
                                    // expansion state; for example, a child with two items renders
                                    // two plain links under that child's group.
                                    foreach (var item in child.Children)
                                    {
                                        childBuilder.OpenComponent<RadzenPanelMenuItem>(213);
                                        childBuilder.AddAttribute(214, "Text", item.Name);
                                        childBuilder.AddAttribute(215, "Path", item.Path);
                                        childBuilder.CloseComponent();
                                    }
                                }));
                                entryBuilder.CloseComponent();
                            }
                            else
                            {
                                entryBuilder.OpenComponent<RadzenPanelMenuItem>(216);
                                entryBuilder.AddAttribute(217, "Text", child.Name);
                                entryBuilder.AddAttribute(218, "Path", child.Path);
                                entryBuilder.AddAttribute(219, "Icon", child.Icon);
                                entryBuilder.CloseComponent();
                            }
                        }
                    }
                }));
                builder.CloseComponent();
            }
        }

        protected override void OnInitialized()
        {
            // Each link in this chain may be null, in which case the initial expanded-sidebar
            // defaults stay.
            if (httpContextAccessor != null && httpContextAccessor.HttpContext != null && httpContextAccessor.HttpContext.Request != null && httpContextAccessor.HttpContext.Request.Headers.ContainsKey("User-Agent"))
            {
                string userAgent = httpContextAccessor.HttpContext.Request.Headers["User-Agent"].FirstOrDefault();

                if (!string.IsNullOrEmpty(userAgent))
                {
                    // The match is case-sensitive; for example, a user agent containing "Android"
                    // starts with the sidebar collapsed and the body expanded.
                    if (userAgent.Contains("iPhone") || userAgent.Contains("Android") || userAgent.Contains("Googlebot"))
                    {
                        sidebarExpanded = false;
                        bodyExpanded = true;
                    }
                }
            }
            // Only the references are read here; if MenuService later replaces these properties,
            // this layout keeps the old sequences until it is initialized again.
            AdminMenu = MenuService.MenuAdmin;
			CompanyMenu = MenuService.MenuCompany;
            // Sets the culture of the current thread only, which affects number and date
            // formatting done on that thread afterwards.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        }

        private void ChangeTheme(object value)
        {
            // value is the selected Value string, for example "fluent"; a null value would throw
            // here.
            ThemeState.CurrentTheme = value.ToString();
            // Navigating to the page's own absolute URI without forceLoad triggers re-rendering,
            // so the new stylesheet link is emitted without a full browser reload.
            UriHelper.NavigateTo(UriHelper.ToAbsoluteUri(UriHelper.Uri).ToString(), false);
        }
    }
}
