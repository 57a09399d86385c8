/*
 * Shows an administrators-only Syncfusion grid of Schulhaus records, which is loaded from
 * SchulhausController when the page initialises and loaded again after every save or delete. The
 * render methods nest into each other: the page, then the authorized content, then the grid
 * settings, then the columns. Grid events route adds, edits and deletes to the controller. Before
 * an add or edit is written, it is stamped with the current user id and time. That user id is read
 * from session storage after rendering, and it is seeded from the authentication claims when
 * missing.
 */
using Blazored.SessionStorage;
using BlazorApp.Controller;
using BWPMModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Grids;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace BlazorApp.Pages.Admin.Schulhaus
{
    [Route("/Admin/Schulhaus/SchulhausList")]
    public class SchulhausList : ListBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h1>Schulhaus</h1>\r\n");
            builder.OpenComponent<AuthorizeView>(1);
            builder.AddAttribute(2, "Roles", "Administrators");
            // The lambda ignores the authentication state and returns BuildAuthorizedContent as
            // the fragment, so the grid renders only for users in the Administrators role.
            builder.AddAttribute(3, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildAuthorizedContent));
            builder.CloseComponent();
        }

        private void BuildAuthorizedContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-lg-12 control-section");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "content-wrapper");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "id", "container");

            builder.OpenComponent<SfGrid<BWPMModels.Schulhaus>>(8);
            builder.AddAttribute(9, "DataSource", Schulhauss);
            builder.AddAttribute(10, "Toolbar", new List<string>() { "Add", "Edit", "Delete", "Update", "Cancel" });
            builder.AddAttribute(11, "Height", "315");
            builder.AddAttribute(12, "AllowPaging", true);
            builder.AddAttribute(13, "AllowSorting", true);
            builder.AddAttribute(14, "AllowFiltering", true);
            builder.AddAttribute(15, "AllowSelection", true);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)BuildGridContent);
            // Keeps a reference to the rendered grid instance in Grid each time the component is
            // attached.
            builder.AddComponentReferenceCapture(17, component => Grid = (SfGrid<BWPMModels.Schulhaus>)component);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildGridContent(RenderTreeBuilder builder)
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

            builder.OpenComponent<GridEvents<BWPMModels.Schulhaus>>(7);
            builder.AddAttribute(8, "OnActionBegin", EventCallback.Factory.Create<ActionEventArgs<BWPMModels.Schulhaus>>(this, OnBeginHandler));
            builder.AddAttribute(9, "OnActionComplete", EventCallback.Factory.Create<ActionEventArgs<BWPMModels.Schulhaus>>(this, OnCompletedHandler));
            builder.CloseComponent();

            builder.OpenComponent<GridSelectionSettings>(10);
            // Rows are selected only through the checkbox column. PersistSelection keeps the
            // selection across paging and relies on the ID column being marked as primary key.
            builder.AddAttribute(11, "CheckboxOnly", true);
            builder.AddAttribute(12, "PersistSelection", true);
            builder.AddAttribute(13, "Type", SelectionType.Multiple);
            builder.CloseComponent();

            builder.OpenComponent<GridColumns>(14);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)BuildColumns);
            builder.CloseComponent();
        }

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
            // ID is the key the grid uses to identify rows for editing, deleting and persisted
            // selection. AllowAdding false keeps it out of the add dialog.
            builder.AddAttribute(8, "IsPrimaryKey", true);
            builder.AddAttribute(9, "AllowAdding", false);
            builder.AddAttribute(10, "Width", "60");
            builder.CloseComponent();

            AddColumn(builder, "bezeichnung", true);
            AddColumn(builder, "strasse", true);
            AddColumn(builder, "plz", true);
            AddColumn(builder, "ort", true);
            AddColumn(builder, "telefon", true);
            AddColumn(builder, "aktiv", true, displayAsCheckBox: true);
            // The creation date and the remaining audit columns below are hidden but still bound,
            // so the edit dialog carries their values through to the saved record.
            AddColumn(builder, "erstellt_am", false, isDate: true);
            AddColumn(builder, "mutiert_am", true, isDate: true);
            AddColumn(builder, "mutierer", false);
            AddColumn(builder, "sort", false);
            AddColumn(builder, "mandantnr", false);
        }

        /// <summary>
        /// Every call emits the same sequence numbers 20 to 27. The renderer therefore sees all
        /// these columns as repeats of one source position and matches them by order.
        /// </summary>
        private static void AddColumn(RenderTreeBuilder builder, string field, bool visible, bool isDate = false, bool displayAsCheckBox = false)
        {
            builder.OpenComponent<GridColumn>(20);
            builder.AddAttribute(21, "Field", field);
            builder.AddAttribute(22, "HeaderText", field);
            builder.AddAttribute(23, "Width", "100");
            builder.AddAttribute(24, "Visible", visible);
            if (displayAsCheckBox)
            {
                builder.AddAttribute(25, "DisplayAsCheckBox", true);
            }
            if (isDate)
            {
                // "d" is the short date pattern, so only the date part of the timestamp is
                // displayed.
                builder.AddAttribute(26, "Format", "d");
                builder.AddAttribute(27, "Type", ColumnType.Date);
            }
            builder.CloseComponent();
        }

        private SfGrid<BWPMModels.Schulhaus> Grid { get; set; }
        public List<BWPMModels.Schulhaus> Schulhauss { get; set; }

        protected override void OnInitialized()
        {
            // The list is fetched once here. The grid edits this in-memory list until
            // OnCompletedHandler replaces it.
            Schulhauss = SchulhausController.GetAllData();
        }

        private void OnBeginHandler(ActionEventArgs<BWPMModels.Schulhaus> Args)
        {
            // Save is raised for both new and edited rows. Args.Action tells them apart, because
            // only a new row reports "Add".
            if (Args.RequestType == Syncfusion.Blazor.Grids.Action.Save)
            {

                if (Args.Action == "Add")
                {
                    // A new record gets both timestamps set to the same moment and is forced
                    // active, whatever the dialog contained.
                    Args.Data.erstellt_am = DateTime.Now;
                    Args.Data.mutierer = userid;
                    Args.Data.mutiert_am = DateTime.Now;
                    Args.Data.aktiv = true;
                    SchulhausController.InsertData(Args.Data);
                }
                else
                {
                    Args.Data.mutierer = userid.ToString();
                    Args.Data.mutiert_am = DateTime.Now;
                    SchulhausController.savedata(Args.Data);
                }

            }

            // A delete is not passed on as a removal. The row is marked inactive and saved as an
            // update, with the modifier and time stamped as for an edit.
            if (Args.RequestType == Syncfusion.Blazor.Grids.Action.Delete)
            {
                Args.Data.mutierer = userid.ToString();
                Args.Data.mutiert_am = DateTime.Now;
                Args.Data.aktiv = false;
                SchulhausController.savedata(Args.Data);
            }
        }

        public async Task OnCompletedHandler(ActionEventArgs<BWPMModels.Schulhaus> Args)
        {
            if (Args.RequestType == Syncfusion.Blazor.Grids.Action.Save || Args.RequestType == Syncfusion.Blazor.Grids.Action.Delete)
            {
                // Reloading after the action finishes makes the grid show the stored state,
                // including the fields stamped in OnBeginHandler, instead of the grid's local
                // copy.
                Schulhauss = SchulhausController.GetAllData();
            }

        }

        [Inject]
        private ISessionStorageService sessionStorage { get; set; }

        /// <summary>
        /// Stays empty until the first OnAfterRenderAsync completes, so a save before then stamps
        /// an empty modifier.
        /// </summary>
        string userid = "";

        /// <summary>
        /// Session storage is read here and not in OnInitialized because it goes through JS
        /// interop, which is only usable once the component has rendered. This runs after every
        /// render and re-reads the value each time.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // GetItemAsync yields null when the "UserID" key is absent, which triggers the
            // fallback below.
            userid = await sessionStorage.GetItemAsync<string>("UserID");

            if (userid == null)
            {
                var authState = await authenticationStateTask;
                // Takes the value of whichever claim comes first, whatever its type. It is null
                // when the principal has no claims.
                var userId = authState.User.Claims.FirstOrDefault()?.Value;
                var user = authState.User;
                if (user.Identity.IsAuthenticated)
                {
                    await sessionStorage.SetItemAsync<string>("UserID", userId);

                }
                else
                {
                    await sessionStorage.SetItemAsync<string>("UserID", userId);

                }
                // The fallback value is used for the current page as well, so stamping does not
                // wait for the next read from storage.
                userid = userId;
            }
        }
    }
}
