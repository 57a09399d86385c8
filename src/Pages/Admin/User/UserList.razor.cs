/*
 * Builds an admin page that lists users in a Syncfusion grid. At initialization it loads all users
 * through UserController and a fixed two-entry table that maps usertype numbers to labels. It then
 * builds the render tree by hand: a heading, an authorization text, and the grid, which shows only
 * for users in the Administrators role. The grid's OnActionBegin event sends saves and deletes to
 * OnBeginHandler, which stamps mutiert_am and writes the row through UserController.savedata.
 * After each render, OnAfterRenderAsync fills the session key UserID from the authentication state
 * when that key is missing.
 */
using BWPMModels;
using BlazorApp.Controller;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazored.SessionStorage;
using System.Threading.Tasks;
using System;
using System.Linq;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;
using Syncfusion.Blazor.Grids;

namespace BlazorApp.Pages.Admin.User
{
    [Route("/Admin/User/UserList")]
    public class UserList : UserListBase
    {
        /// <summary>
        /// The grid binds directly to this list as its DataSource. It is filled by one call in
        /// OnInitialized, so changes written by other pages show only after this page is
        /// initialized again.
        /// </summary>
        public List<BWPMModels.User> users { get; set; }

        /// <summary>
        /// This is the foreign data source for the Typ column. A user whose usertype is 1 is
        /// matched to the entry with usertype 1 and shown as "User". Any other number than 0 or 1
        /// has no entry here.
        /// </summary>
        public List<usertypedata> usertypes { get; set; }
        protected override void OnInitialized()
        {
            users = UserController.GetAllData();
            usertypes = new List<usertypedata>();

            usertypes.Add(new usertypedata { usertype = 0, Typ = "Admin" });
            usertypes.Add(new usertypedata { usertype = 1, Typ = "User"  });

        
        }

        /// <summary>
        /// Shared by the save path and OnAfterRenderAsync, which both read the UserID key.
        /// </summary>
        [Inject]
        private ISessionStorageService sessionStorage { get; set; }
        /// <summary>
        /// Its property names must match the strings "usertype" and "Typ" that the foreign column
        /// uses to look up and display values.
        /// </summary>
        public class usertypedata
        {

            public int usertype { get; set; }
            public string Typ { get; set; }

        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders.
        /// Each nested fragment method counts from 0 again in its own builder. Both AuthorizeView
        /// components check the same role, but only the second renders the grid. It has no
        /// NotAuthorized fragment, so unauthorized users see nothing in its place.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h1>Benutzer</h1>\r\n");
            builder.OpenComponent<AuthorizeView>(1);
            builder.AddAttribute(2, "Roles", "Administrators");
            builder.AddAttribute(3, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
                content.AddMarkupContent(4, "This content is displayed only if the user is Authorized")));
            builder.AddAttribute(5, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content =>
                content.AddMarkupContent(6, "This content is displayed if the user is Not Authorized")));
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\r\n");
            builder.OpenComponent<AuthorizeView>(8);
            builder.AddAttribute(9, "Roles", "Administrators");
            // The authentication context is ignored and the BuildGrid method group is used as the
            // render fragment.
            builder.AddAttribute(10, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildGrid));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps the grid in four nested divs for layout classes. The four CloseElement calls at
        /// the end must stay paired with the four OpenElement calls.
        /// </summary>
        private void BuildGrid(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-lg-12 control-section");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "content-wrapper");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "id", "container");

            builder.OpenComponent<SfGrid<BWPMModels.User>>(8);
            builder.AddAttribute(9, "DataSource", users);
            builder.AddAttribute(10, "Toolbar", new List<string> { "Add", "Edit", "Delete", "Update", "Cancel" });
            builder.AddAttribute(11, "Height", "315");
            builder.AddAttribute(12, "AllowPaging", true);
            builder.AddAttribute(13, "AllowSorting", true);
            builder.AddAttribute(14, "AllowFiltering", true);
            builder.AddAttribute(15, "AllowSelection", true);
            // The grid's settings, events and columns all come from this child fragment.
            builder.AddAttribute(16, "ChildContent", (RenderFragment)BuildGridSettings);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Sets up the grid's child components. It uses menu filtering and editing in a dialog. The
        /// event hook routes save and delete actions to OnBeginHandler. Selection allows multiple
        /// rows through the checkbox column only, with PersistSelection relying on the ID column
        /// being marked as primary key.
        /// </summary>
        private void BuildGridSettings(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridFilterSettings>(0);
            builder.AddAttribute(1, "Type", FilterType.Menu);
            builder.CloseComponent();

            builder.OpenComponent<GridEditSettings>(2);
            builder.AddAttribute(3, "AllowAdding", true);
            builder.AddAttribute(4, "AllowDeleting", true);
            builder.AddAttribute(5, "AllowEditing", true);
            builder.AddAttribute(6, "Mode", EditMode.Dialog);
            builder.CloseComponent();

            builder.OpenComponent<GridEvents<BWPMModels.User>>(7);
            // Using this component as receiver makes Blazor re-render the page after the async
            // handler finishes.
            builder.AddAttribute(8, "OnActionBegin",
                EventCallback.Factory.Create<ActionEventArgs<BWPMModels.User>>(this, OnBeginHandler));
            builder.CloseComponent();

            builder.OpenComponent<GridSelectionSettings>(9);
            builder.AddAttribute(10, "CheckboxOnly", true);
            builder.AddAttribute(11, "PersistSelection", true);
            builder.AddAttribute(12, "Type", SelectionType.Multiple);
            builder.CloseComponent();

            builder.OpenComponent<GridColumns>(13);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)BuildColumns);
            builder.CloseComponent();
        }

        /// <summary>
        /// Each Field string must exactly match a property name on BWPMModels.User, or the column
        /// stays empty.
        /// </summary>
        private void BuildColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridColumn>(0);
            builder.AddAttribute(1, "Type", ColumnType.CheckBox);
            builder.AddAttribute(2, "AllowFiltering", false);
            builder.AddAttribute(3, "AllowSorting", false);
            builder.AddAttribute(4, "Width", "60");
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(5);
            builder.AddAttribute(6, "Field", "ID");
            builder.AddAttribute(7, "HeaderText", "ID");
            builder.AddAttribute(8, "IsPrimaryKey", true);
            builder.AddAttribute(9, "Visible", true);
            builder.AddAttribute(10, "Width", "40");
            builder.CloseComponent();

            // Displays Typ from usertypes for the row's usertype number, in place of the number
            // itself.
            builder.OpenComponent<GridForeignColumn<usertypedata>>(11);
            builder.AddAttribute(12, "Field", "usertype");
            builder.AddAttribute(13, "HeaderText", "Typ");
            builder.AddAttribute(14, "ForeignKeyValue", "Typ");
            builder.AddAttribute(15, "ForeignDataSource", usertypes);
            builder.AddAttribute(16, "Width", "150");
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(17);
            builder.AddAttribute(18, "Field", "username");
            builder.AddAttribute(19, "HeaderText", "Username");
            builder.AddAttribute(20, "Visible", true);
            builder.AddAttribute(21, "Width", "60");
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(22);
            builder.AddAttribute(23, "Field", "passwort");
            builder.AddAttribute(24, "HeaderText", "Passwort");
            builder.AddAttribute(25, "Visible", false);
            builder.AddAttribute(26, "Width", "60");
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(27);
            builder.AddAttribute(28, "Field", "email");
            builder.AddAttribute(29, "HeaderText", "Mail");
            builder.AddAttribute(30, "Visible", true);
            builder.AddAttribute(31, "Width", "60");
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(32);
            builder.AddAttribute(33, "Field", "mutiert_am");
            builder.AddAttribute(34, "HeaderText", "Mutiert");
            builder.AddAttribute(35, "Visible", true);
            // With Type Date, Format "d" shows mutiert_am as a short date without a time.
            builder.AddAttribute(36, "Format", "d");
            builder.AddAttribute(37, "Type", ColumnType.Date);
            builder.AddAttribute(38, "Width", "100");
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(39);
            builder.AddAttribute(40, "Field", "aktiv");
            builder.AddAttribute(41, "HeaderText", "Aktiv");
            builder.AddAttribute(42, "Visible", true);
            builder.AddAttribute(43, "Width", "60");
            builder.AddAttribute(44, "DisplayAsCheckBox", true);
            builder.CloseComponent();
        }

        /// <summary>
        /// Both request-type checks are independent ifs, and every other request type passes
        /// through untouched. A Save is split by Args.Action: "Add" for a new row, anything else
        /// for an edit.
        /// </summary>
        private async Task OnBeginHandler(Syncfusion.Blazor.Grids.ActionEventArgs<BWPMModels.User> Args)
        {
            if (Args.RequestType == Syncfusion.Blazor.Grids.Action.Save)
            {
                if (Args.Action == "Add")
                {
                    // There is no insert for users, so an added row is not saved.
                }
                else

                {


                    // The read value is used only to decide whether UserID gets set after the
                    // save.
                    string user = await sessionStorage.GetItemAsync<string>("UserID");

                    // The change time is set before savedata so the stored row carries it. It uses
                    // local server time.
                    Args.Data.mutiert_am = DateTime.Now;
                    UserController.savedata(Args.Data);



                    if (user == null)
                    {
                        await sessionStorage.SetItemAsync("UserID", "Alex");

                    }

                }
            }
            // A delete is kept as a soft delete, as on the Schulhaus page: aktiv is set to false
            // and the row is written through savedata.
            if (Args.RequestType == Syncfusion.Blazor.Grids.Action.Delete)
            {
                // The row is updated as on a save, so mutiert_am also records when it was
                // deactivated.
                Args.Data.mutiert_am = DateTime.Now;
                Args.Data.aktiv = false;
                UserController.savedata(Args.Data);
            }
        }
        /// <summary>
        /// Runs after every render, and firstRender is not checked. Once UserID is in session
        /// storage, later calls only read it and skip the authentication lookup.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            string userid = await sessionStorage.GetItemAsync<string>("UserID");

            if (userid ==null )
            {
                var authState = await authenticationStateTask;

                // Takes the value of the first claim in the principal's list, or null when there
                // are no claims. What ends up stored therefore depends on claim order.
                var userId = authState.User.Claims.FirstOrDefault()?.Value;
                ClaimsPrincipal user = authState.User;
                if (user.Identity.IsAuthenticated)
                {

                    await sessionStorage.SetItemAsync("UserID", userId);

                }
                else {
                    await sessionStorage.SetItemAsync("UserID", userId);

                }


            }
        }
    }

}
