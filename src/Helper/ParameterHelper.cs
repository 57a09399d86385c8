using System.IO;
using Microsoft.Extensions.Configuration;

namespace BlazorApp.Helper
{
  public class ParameterHelper
  {
    /// <summary>
    /// Reads Appsettings:Keyvalue; a missing key returns null.
    /// </summary>
    public string GetParameter(string Keyvalue)
    {
      var configuration = GetConfiguration();
      return configuration.GetSection("Appsettings").GetSection(Keyvalue).Value;
    }
    public IConfigurationRoot GetConfiguration()
    {
      // The file is optional, so a missing appsettings.json yields empty settings and no error. It
      // is read again on each call, so it is not watched for changes.
      var builder = new ConfigurationBuilder()
      .SetBasePath(Directory.GetCurrentDirectory()).AddJsonFile("appsettings.json", true, false);
      return builder.Build();
    }


  }
}
