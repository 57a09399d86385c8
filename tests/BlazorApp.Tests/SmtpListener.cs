using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace BlazorApp.Tests
{
  /// <summary>
  /// Takes one SMTP session on a free loopback port and hands back the mail's text.
  /// </summary>
  public sealed class SmtpListener
  {
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

    public SmtpListener()
    {
      listener.Start();
      Mail = Receive();
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public Task<string> Mail { get; }

    /// <summary>The first href of the mail's body, with quoted-printable and HTML encoding undone.</summary>
    public static string Link(string mail)
    {
      var body = Regex.Replace(mail.Replace("=\r\n", ""), "=([0-9A-F]{2})", m => ((char)System.Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
      return WebUtility.HtmlDecode(Regex.Match(body, "href='([^']+)'").Groups[1].Value);
    }

    private async Task<string> Receive()
    {
      using var client = await listener.AcceptTcpClientAsync();
      listener.Stop();
      using var stream = client.GetStream();
      using var reader = new StreamReader(stream, Encoding.ASCII);
      using var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
      var mail = new StringBuilder();
      await writer.WriteLineAsync("220 localhost");
      string line;
      // The session ends with the data; nothing the sender writes after it is read.
      while ((line = await reader.ReadLineAsync()) != null)
      {
        var command = line.ToUpperInvariant();
        if (command.StartsWith("DATA"))
        {
          await writer.WriteLineAsync("354 go ahead");
          while ((line = await reader.ReadLineAsync()) != ".")
          {
            mail.Append(line).Append("\r\n");
          }
          await writer.WriteLineAsync("250 ok");
          break;
        }
        else
        {
          await writer.WriteLineAsync("250 ok");
        }
      }
      return mail.ToString();
    }
  }
}
