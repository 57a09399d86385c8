/*
 * Static wrappers around the "user" REST endpoint: GetAllData deserializes the JSON text of all
 * users, and savedata PUTs one user under its ID. Each call uses its own HttpClientHelper.
 */
using System.Collections.Generic;
using BlazorApp.Helper;
using Newtonsoft.Json;
using BWPMModels;

namespace BlazorApp.Controller
{
  public class UserController
  {

    public static List<User> GetAllData()
    {
      HttpClientHelper ClientHelper = new HttpClientHelper();
      ClientHelper.CallService("user", "", "GET", null);
      return JsonConvert.DeserializeObject<List<User>>(ClientHelper.Results.daten);

    }

    public static void savedata(User userdata)
    {
      HttpClientHelper ClientHelper = new HttpClientHelper();
      ClientHelper.CallService("user", userdata.ID.ToString(), "PUT", userdata);
    }


  }
}
