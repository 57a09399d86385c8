/*
 * Page model for the access-denied page; its GET handler does nothing, so the page renders
 * unchanged.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace BlazorApp.Areas.Identity.Pages.Account
{
    public class AccessDeniedModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
