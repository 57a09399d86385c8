/*
 * Sends one REST request per CallService call to a base URI and API key, both read from the
 * Appsettings configuration when the helper is constructed, and blocks until the response arrives.
 * The outcome is written into Results, which callers read after the call. Any value a request type
 * does not set keeps whatever an earlier call on the same instance left there.
 */
using Microsoft.AspNetCore.Components.Authorization;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Security.Principal;

namespace BlazorApp.Helper
{
    public class HttpClientHelper
  {
    public class DataStore<T>
    {
      public string daten { get; set; }
      public bool resultstatus { get; set; }
      public string resultstatuscode { get; set; }
    }
    public HttpResponseMessage ResponsTask;
    public HttpResponseMessage ResponsResult;
    public DataStore<object> Results = new DataStore<object>();
    public string BaseAPI = "";
    string apikey = "";
    string uri = "";
    
    public HttpClientHelper()
    {
        var param = new ParameterHelper();
        uri=param.GetParameter("API");
        apikey = param.GetParameter("ApiKey");
    }

    public void CallService(string api, string key, string fnkt, object daten)
    {
        // A new HttpClient is created for every call and disposed when the call returns.
        using HttpClient client = new HttpClient();
        client.BaseAddress = new Uri(uri);
        client.DefaultRequestHeaders.Add("ApiKey", apikey);

        // An fnkt other than the four names below sends nothing and leaves Results as it was.
        switch (fnkt)
      {

        case "GET":
          // Example: api "Beruf" with key "5" requests "Beruf/5" under the base address; an empty
          // key targets the whole collection.
          if (key != "") api += "/" + key;
          var ResponsTask = client.GetAsync(api);
          ResponsTask.Wait();
          HttpResponseMessage Responsmsg = ResponsTask.Result;
          // GET and POST set resultstatus: whether the response status was a success. Only GET
          // sets daten.
          Results.resultstatus=Responsmsg.IsSuccessStatusCode;
          Results.resultstatuscode = Responsmsg.StatusCode.ToString();
          if (Responsmsg.IsSuccessStatusCode)
          {
            var result = Responsmsg.Content.ReadAsStringAsync();
            result.Wait();
            Results.daten = result.Result;
          }
          break;

        case "PUT":
          if (key != "") api += "/" + key;
          // PUT records only the status code; resultstatus and daten keep their earlier values.
          var ResponsResult = client.PutAsJsonAsync(api, daten).Result;
          Results.resultstatuscode = ResponsResult.StatusCode.ToString();
          break;

        case "POST":
          // POST never appends key and always targets the collection path.
          var ResponsPost = client.PostAsJsonAsync(api, daten).Result;
          Results.resultstatus = ResponsPost.IsSuccessStatusCode;
          Results.resultstatuscode = ResponsPost.StatusCode.ToString();
          break;

        case "DELETE":
          if (key != "") api += "/" + key;
          var ResponsDelete = client.DeleteAsync(api).Result;
          Results.resultstatuscode = ResponsDelete.StatusCode.ToString();
          break;

                    
      }


    }


  }
}
