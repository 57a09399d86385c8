using Microsoft.AspNetCore.Identity.UI.Services;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace BlazorApp.Helper
{
  /// <summary>
  /// Identity e-mail sender over SMTP; the login user name is also used as the From address.
  /// </summary>
  public class EmailSender : IEmailSender
  {
    private string host;
    private int port;
    private bool enableSSL;
    private string userName;
    private string password;

    public EmailSender(string host, int port, bool enableSSL, string userName, string password)
    {

      this.host = host;
      this.port = port;
      this.enableSSL = enableSSL;
      this.userName = userName;
      this.password = password;
    }
    /// <summary>
    /// A new SmtpClient is built for every message and disposed with it once sent. The body is
    /// sent as HTML without change.
    /// </summary>
    public async Task SendEmailAsync(string email, string subject, string htmlMessage)
    {
      using var client = new SmtpClient(host, port)
      {
        Credentials = new NetworkCredential(userName, password),
        EnableSsl = enableSSL,

      };
      using var message = new MailMessage(userName, email, subject, htmlMessage) { IsBodyHtml = true };
      await client.SendMailAsync(message);
    }
  }
}
