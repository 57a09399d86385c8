/*
 * Registers a new Identity user from the posted email and password, puts it in the role chosen by
 * the route's kind, and mails a link to confirm the email address. OnPostAsync stops at model
 * validation first. It then creates the user, and only if that succeeds does it add the role,
 * build the token link and redirect. If creation fails, it copies Identity's errors into
 * ModelState and shows the page again.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.WebUtilities;

namespace BlazorApp.Areas.Identity.Pages.Account
{
    /// <summary>
    /// Serves /identity/account/registercompany and /identity/account/registerteacher; the
    /// route's kind picks the role the new account is put in.
    /// </summary>
    [AllowAnonymous]
    public class RegisterAccountModel : PageModel
    {
        /// <summary>
        /// Keys are compared ignoring case, so a kind of "Teacher" finds the entry for "teacher"
        /// and gives "Lehrer".
        /// </summary>
        private static readonly Dictionary<string, string> RolesByKind =
            new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase) { ["company"] = "Firma", ["teacher"] = "Lehrer" };

        private readonly UserManager<IdentityUser> _userManager;
        private readonly IEmailSender _emailSender;

        public RegisterAccountModel(UserManager<IdentityUser> userManager, IEmailSender emailSender)
        {
            _userManager = userManager;
            _emailSender = emailSender;
        }

        [BindProperty]
        public InputModel Input { get; set; }

        /// <summary>
        /// Looked up again on every read; a kind that is not a key throws KeyNotFoundException
        /// rather than giving null.
        /// </summary>
        public string Role => RolesByKind[(string)RouteData.Values["kind"]];

        public class InputModel
        {
            [Required]
            [EmailAddress]
            [Display(Name = "Email")]
            public string Email { get; set; }

            [Required]
            [DataType(DataType.Password)]
            [Display(Name = "Password")]
            public string Password { get; set; }

            /// <summary>
            /// Has no Required attribute; this field is checked only by Compare against Password.
            /// </summary>
            [DataType(DataType.Password)]
            [Display(Name = "Confirm password")]
            [Compare("Password", ErrorMessage = "The password and confirmation password do not match.")]
            public string ConfirmPassword { get; set; }
        }

        public void OnGet()
        {
        }

        /// <summary>
        /// Creates the account in its role and mails the confirmation link, the token
        /// Base64Url-encoded the way ConfirmEmailModel decodes it.
        /// </summary>
        public async Task<IActionResult> OnPostAsync()
        {
            if (!ModelState.IsValid)
            {
                return Page();
            }

            var user = new IdentityUser { UserName = Input.Email, Email = Input.Email };
            // The email also serves as UserName, so Identity's user-name and password rules apply
            // here; a broken rule or a name already taken comes back as a failed result, not as an
            // exception.
            var result = await _userManager.CreateAsync(user, Input.Password);
            if (result.Succeeded)
            {
                await _userManager.AddToRoleAsync(user, Role);
                var code = await _userManager.GenerateEmailConfirmationTokenAsync(user);
                // The raw token can contain '+', '/' and '='; Base64Url replaces them, so the
                // token survives unchanged as a query value.
                code = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(code));
                // Passing Request.Scheme makes Url.Page return an absolute link, which a mail read
                // outside the site needs; userId and code become query values.
                var callbackUrl = Url.Page("/Account/ConfirmEmail", null, new { area = "Identity", userId = user.Id, code }, Request.Scheme);
                // The link goes inside an href attribute of an HTML body, so it is HTML-encoded
                // there.
                await _emailSender.SendEmailAsync(Input.Email, "Confirm your email",
                    $"Please confirm your account by <a href='{HtmlEncoder.Default.Encode(callbackUrl)}'>clicking here</a>.");
                // The user is not signed in here; with RequireConfirmedAccount set in Startup,
                // sign-in waits until the mailed link is followed.
                return RedirectToPage("/Account/RegisterConfirmation", new { area = "Identity", email = Input.Email });
            }

            foreach (var error in result.Errors)
            {
                // An empty key makes these model-level errors, not errors of one field.
                ModelState.AddModelError(string.Empty, error.Description);
            }
            return Page();
        }
    }
}
