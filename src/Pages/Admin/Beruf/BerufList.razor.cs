/*
 * Admin page that shows all Beruf rows in a Syncfusion grid built entirely in code; it loads them
 * once through BerufController and writes dialog edits back through it. When a Save begins, new
 * rows get timestamps, the session user as mutierer and the ID returned by InsertData, while
 * edited rows get a fresh mutation stamp and are PUT. After the save completes, the grid row is
 * updated, DataHandler pages through the grid to find the saved ID, and that row is selected. The
 * user ID is read from session storage after each render and stored there from the authentication
 * state when absent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor;
using System.Threading.Tasks;
using System.Net.Http;
using BlazorApp.Controller;
using BlazorApp.Helper;
using Newtonsoft.Json;
using Blazored.SessionStorage;
using System.Collections.Generic;
using System.Security.Claims;
using System.Linq;
using System;

namespace BlazorApp.Pages.Admin.Beruf
{
    using BWPMModels;

    /// <summary>
    /// The route makes this code-only component a page; all its markup comes from BuildRenderTree.
    /// </summary>
    [Route("/Admin/Beruf/BerufList")]
    public class BerufListe : ListBase
    {
      [Inject]
        private ISessionStorageService sessionStorage { get; set; }
        /// <summary>
        /// Starts true and is set false whenever the grid raises OnDataBound.
        /// </summary>
        public bool Initial { get; set; } = true;
        /// <summary>
        /// Session user ID stamped into mutierer on saves. It is empty until the first
        /// OnAfterRenderAsync reads it, and null if storage holds none.
        /// </summary>
        string userid = "";
      /// <summary>
      /// Filled by the component reference capture after the grid renders; DataHandler and
      /// OnCompletedHandler call into it.
      /// </summary>
      SfGrid<Beruf> Grid;
      public List<Beruf> GridData { get; set; }
      public List<Beruf> Berufs { get; set; }
      public static int? pkey { get; set; }
      /// <summary>
      /// Cleared by DataHandler when it finds the sought ID, which ends its page walk.
      /// </summary>
      public bool ContinuePaging = true;
      /// <summary>
      /// The ID that DataHandler searches for, set from the row just inserted or saved.
      /// </summary>
      public int Value = 0;
      /// <summary>
      /// Index of the match within the grid's current page; a search that finds nothing leaves the
      /// previous value.
      /// </summary>
      public int foundrow = 0;
      public bool InitialRender { get; set; }

      /// <summary>
      /// Sequence numbers are fixed literals so Blazor's diff can pair frames across renders; a new
      /// attribute or component needs its own unused number, not a computed one.
      /// </summary>
      protected override void BuildRenderTree(RenderTreeBuilder builder)
      {
         builder.AddMarkupContent(0, "<h1>Beruf</h1>\r\n");
         builder.OpenComponent<SfButton>(1);
         // The Navigate button reruns the search for Value's row; the index it returns is
         // discarded here.
         builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DataHandler));
         builder.AddAttribute(3, "Content", "Navigate");
         builder.CloseComponent();
         builder.OpenElement(4, "div");
         builder.AddAttribute(5, "class", "col-lg-12 control-section");
         builder.OpenElement(6, "div");
         builder.AddAttribute(7, "class", "content-wrapper");
         builder.OpenElement(8, "div");
         builder.AddAttribute(9, "class", "row");
         builder.OpenComponent<SfGrid<Beruf>>(10);
         builder.AddAttribute(11, "DataSource", GridData);
         builder.AddAttribute(12, "AllowPaging", true);
         builder.AddAttribute(13, "AllowSorting", true);
         builder.AddAttribute(14, "Toolbar", new List<string>() { "Add", "Edit", "Update", "Cancel" });
         builder.AddAttribute(15, "ChildContent", (RenderFragment)(gridContent =>
         {
            gridContent.OpenComponent<GridPageSettings>(16);
            // PageCount is how many page links the pager shows, not the number of rows per page.
            gridContent.AddAttribute(17, "PageCount", 5);
            gridContent.AddAttribute(18, "PageSizes", true);
            gridContent.CloseComponent();

            gridContent.OpenComponent<GridEditSettings>(19);
            gridContent.AddAttribute(20, "AllowAdding", true);
            gridContent.AddAttribute(21, "AllowDeleting", false);
            gridContent.AddAttribute(22, "AllowEditing", true);
            // Adding and editing happen in a dialog; its Save raises OnActionBegin and then
            // OnActionComplete with RequestType Save.
            gridContent.AddAttribute(23, "Mode", EditMode.Dialog);
            gridContent.CloseComponent();

            gridContent.OpenComponent<GridEvents<Beruf>>(24);
            gridContent.AddAttribute(25, "OnActionBegin", EventCallback.Factory.Create<ActionEventArgs<Beruf>>(this, OnBeginHandler));
            gridContent.AddAttribute(26, "OnActionComplete", EventCallback.Factory.Create<ActionEventArgs<Beruf>>(this, OnCompletedHandler));
            gridContent.AddAttribute(27, "OnDataBound", EventCallback.Factory.Create<BeforeDataBoundArgs<Beruf>>(this, RowDataBoundHandler));
            gridContent.CloseComponent();

            gridContent.OpenComponent<GridColumns>(28);
            gridContent.AddAttribute(29, "ChildContent", (RenderFragment)(columns =>
            {
               columns.OpenComponent<GridColumn>(30);
               columns.AddAttribute(31, "Field", "ID");
               columns.AddAttribute(32, "HeaderText", "ID");
               // The primary key lets SetRowData find a row by ID. As an identity column it is not
               // entered in the Add dialog, and OnBeginHandler fills it from InsertData.
               columns.AddAttribute(33, "IsPrimaryKey", true);
               columns.AddAttribute(34, "IsIdentity", true);
               columns.AddAttribute(35, "AllowAdding", false);
               columns.AddAttribute(36, "Width", "60");
               columns.CloseComponent();

               columns.OpenComponent<GridColumn>(37);
               columns.AddAttribute(38, "Field", "bezeichnung");
               columns.AddAttribute(39, "HeaderText", "bezeichnung");
               columns.AddAttribute(40, "Width", "200");
               columns.AddAttribute(41, "Visible", true);
               columns.CloseComponent();

               columns.OpenComponent<GridColumn>(42);
               columns.AddAttribute(43, "Field", "lehrjahre");
               columns.AddAttribute(44, "HeaderText", "lehrjahre");
               columns.AddAttribute(45, "Width", "100");
               columns.AddAttribute(46, "Visible", true);
               columns.CloseComponent();

               columns.OpenComponent<GridColumn>(47);
               columns.AddAttribute(48, "Field", "anmerkung");
               columns.AddAttribute(49, "HeaderText", "anmerkung");
               columns.AddAttribute(50, "Width", "100");
               columns.AddAttribute(51, "Visible", true);
               columns.CloseComponent();

               columns.OpenComponent<GridColumn>(52);
               columns.AddAttribute(53, "Field", "beschreibung");
               columns.AddAttribute(54, "HeaderText", "beschreibung");
               columns.AddAttribute(55, "Width", "100");
               columns.AddAttribute(56, "Visible", true);
               columns.CloseComponent();

               columns.OpenComponent<GridColumn>(57);
               columns.AddAttribute(58, "Field", "klasseNr");
               columns.AddAttribute(59, "HeaderText", "klasseNr");
               columns.AddAttribute(60, "Width", "100");
               columns.AddAttribute(61, "Visible", true);
               columns.CloseComponent();

               columns.OpenComponent<GridColumn>(62);
               columns.AddAttribute(63, "Field", "aktiv");
               columns.AddAttribute(64, "HeaderText", "aktiv");
               columns.AddAttribute(65, "Width", "100");
               columns.AddAttribute(66, "Visible", true);
               columns.AddAttribute(67, "DisplayAsCheckBox", true);
               columns.CloseComponent();

               columns.OpenComponent<GridColumn>(68);
               columns.AddAttribute(69, "Field", "erstellt_am");
               columns.AddAttribute(70, "HeaderText", "erstellt_am");
               columns.AddAttribute(71, "Width", "100");
               // This and the next two hidden columns hold audit values that OnBeginHandler fills
               // on save.
               columns.AddAttribute(72, "Visible", false);
               columns.AddAttribute(73, "Format", "d");
               columns.AddAttribute(74, "Type", ColumnType.Date);
               columns.CloseComponent();

               columns.OpenComponent<GridColumn>(75);
               columns.AddAttribute(76, "Field", "mutiert_am");
               columns.AddAttribute(77, "HeaderText", "mutiert_am");
               columns.AddAttribute(78, "Width", "100");
               columns.AddAttribute(79, "Visible", false);
               columns.AddAttribute(80, "Format", "d");
               columns.AddAttribute(81, "Type", ColumnType.Date);
               columns.CloseComponent();

               columns.OpenComponent<GridColumn>(82);
               columns.AddAttribute(83, "Field", "mutierer");
               columns.AddAttribute(84, "HeaderText", "mutierer");
               columns.AddAttribute(85, "Width", "100");
               columns.AddAttribute(86, "Visible", false);
               columns.CloseComponent();

               columns.OpenComponent<GridColumn>(87);
               columns.AddAttribute(88, "Field", "mandantnr");
               columns.AddAttribute(89, "HeaderText", "mandantnr");
               columns.AddAttribute(90, "Width", "100");
               columns.AddAttribute(91, "Visible", false);
               columns.CloseComponent();
            }));
            gridContent.CloseComponent();
         }));
         // Must follow all of the grid's attributes and precede CloseComponent, so the capture
         // binds to the SfGrid instance.
         builder.AddComponentReferenceCapture(92, component => Grid = (SfGrid<Beruf>)component);
         builder.CloseComponent();
         builder.CloseElement();
         builder.CloseElement();
         builder.CloseElement();
      }

      protected override void OnInitialized()
      {
         // Rows are fetched only here, synchronously; the grid works on this list from then on.
         GridData = BerufController.GetAllData();
      }
      protected override async Task OnAfterRenderAsync(bool firstRender)
      {
         // Runs after every render, not only the first, so the stored ID is re-read each time.
         userid = await sessionStorage.GetItemAsync<string>("UserID");

         // With no stored ID, the value of the current principal's first claim is stored, or null
         // when it has no claims. userid itself stays unchanged until a later render reads it
         // back.
         if (userid == null)
         {
            var authState = await authenticationStateTask;
            var userId = authState.User.Claims.FirstOrDefault()?.Value;
            var user = authState.User;
            if (user.Identity.IsAuthenticated)
            {
               await sessionStorage.SetItemAsync("UserID", userId);
            }

            else
            {
               await sessionStorage.SetItemAsync("UserID", userId);
            }
         }
      }

      /// <summary>
      /// Runs before the grid commits the save, so values assigned to Args.Data here are what the
      /// grid keeps.
      /// </summary>
      private async Task OnBeginHandler(ActionEventArgs<Beruf> Args)
      {
            if (Args.RequestType == Syncfusion.Blazor.Grids.Action.Save)
            {
                if (Args.Action == "Add")
                {
                    // erstellt_am and mutierer must be set before InsertData, since GetLast finds
                    // the new row as the newest erstellt_am among rows with this mutierer.
                    Args.Data.erstellt_am = DateTime.Now;
                    Args.Data.mutierer = userid;
                    Args.Data.mutiert_am = DateTime.Now;
                    Args.Data.aktiv = true;
                    // A rejected POST throws HttpRequestException out of this handler. Otherwise
                    // the ID from the server replaces the blank one and becomes the search target.
                    Args.Data.ID = BerufController.InsertData(Args.Data);
                    Value = Args.Data.ID;
          }
                else
                {
                    // Edits leave erstellt_am untouched and only renew mutierer and mutiert_am
                    // before the PUT.
                    Args.Data.mutierer = userid.ToString();
                    Args.Data.mutiert_am = DateTime.Now;
                    BerufController.savedata(Args.Data);
                }
            }
      }
      public async Task OnCompletedHandler(ActionEventArgs<Beruf> Args)
      {

            if (Args.RequestType == Syncfusion.Blazor.Grids.Action.Save)
            {
                // Rows are matched by the ID primary key, so the inserted row now carries its
                // server ID.
                await Grid.SetRowData(Args.Data.ID, Args.Data);
                Value = Args.Data.ID;
                // The returned index is relative to the page DataHandler stopped on, which is the
                // page the grid now shows, so SelectRow picks the row there.
                double rowIndex = await DataHandler();
                await Grid.SelectRow(rowIndex);
            }

      }
      public async void RowDataBoundHandler(BeforeDataBoundArgs<Beruf> args)
      {
        Initial = false;
      }
      public async Task<double> DataHandler()
      {
         // Example: 25 rows with a page size of 12 give 25 / 12 + 1 = 3 pages to visit.
         int PageCount = (GridData.Count / Grid.PageSettings.PageSize) + 1;
         ContinuePaging = true;
         // After the refresh, the search always starts from page one, whatever page was showing.
         Grid.Refresh();
         await Grid.GoToPage(1);
         for (int i = 1; i <= PageCount; i++)
         {
            List<Beruf> Rows = await Grid.GetCurrentViewRecords();
            for (int j = 0; j < Grid.PageSettings.PageSize; j++)
            {
               if ((j < Rows.Count) && (Rows[j].ID == Value))
               {

                  // Example: Value 42 found as the third row of page 2 gives foundrow 2, and the
                  // grid stays on page 2.
                  foundrow = j;
                  ContinuePaging = false;
                  break;
               }
            }

            if (ContinuePaging)
            {
               // One pass over the pages: the search ends on the last page when nothing matched.
               if (i < PageCount)
                  await Grid.GoToPage(i + 1);
            }
            else
            {
               break;
            }
         }
         return foundrow;
      }

  }
}
