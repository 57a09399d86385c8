/*
 * Static wrappers around the "Schulhaus" REST endpoint: reads deserialize the JSON text from a GET
 * of all rows, updates PUT one row under its ID, and inserts POST it to the collection. Each call
 * uses its own HttpClientHelper, and the write methods return nothing to the caller.
 */
using System.Collections.Generic;
using BlazorApp.Helper;
using Newtonsoft.Json;
using BWPMModels;


namespace BlazorApp.Controller
{
  public class SchulhausController

  {
    public static List<Schulhaus> GetAllData()
    {
      HttpClientHelper ClientHelper = new HttpClientHelper();
      ClientHelper.CallService("Schulhaus", "", "GET", null);
      return JsonConvert.DeserializeObject<List<Schulhaus>>(ClientHelper.Results.daten);
    }

    public static void savedata(Schulhaus Schulhausdata)
    {
      HttpClientHelper ClientHelper = new HttpClientHelper();
      ClientHelper.CallService("Schulhaus", Schulhausdata.ID.ToString(), "PUT", Schulhausdata);
    }
    public static void InsertData(Schulhaus Schulhausdata)
    {

      HttpClientHelper ClientHelper = new HttpClientHelper();
      ClientHelper.CallService("Schulhaus", "", "POST", Schulhausdata);

    }
  }
}
