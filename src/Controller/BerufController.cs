/*
 * Static wrappers around the "Beruf" REST endpoint. Every method builds its own HttpClientHelper
 * and sends one request; reads deserialize the JSON text left in Results.daten. InsertData learns
 * the new row's ID by re-reading all rows through GetLast, so it depends on GetAllData and on the
 * caller setting mutierer and erstellt_am before the POST.
 */
using System.Collections.Generic;
using BlazorApp.Helper;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http;
using BWPMModels;

namespace BlazorApp.Controller
{
  public class BerufController

  {
    public static List<Beruf> GetAllData()
    {
      HttpClientHelper ClientHelper = new HttpClientHelper();
      ClientHelper.CallService("Beruf", "", "GET", null);
      return JsonConvert.DeserializeObject<List<Beruf>>(ClientHelper.Results.daten);
    }

    public static void savedata(Beruf Berufdata)
    {
      HttpClientHelper ClientHelper = new HttpClientHelper();
      ClientHelper.CallService("Beruf", Berufdata.ID.ToString(), "PUT", Berufdata);
    }
    /// <summary>
    /// A POST the server rejects throws with its status; the new ID is taken from a fresh GET of
    /// all rows.
    /// </summary>
    public static int InsertData(Beruf Berufdata)
    {

      HttpClientHelper ClientHelper = new HttpClientHelper();
      ClientHelper.CallService("Beruf", "", "POST", Berufdata);
      if (!ClientHelper.Results.resultstatus)
        throw new HttpRequestException("POST Beruf: " + ClientHelper.Results.resultstatuscode);
      List<Beruf> Berufs = GetLast(Berufdata);
      return Berufs.First().ID;
    }
    /// <summary>
    /// Picks the newest row by erstellt_am among rows with the same mutierer; with no match the
    /// list is empty and InsertData's First throws.
    /// </summary>
    public static List<Beruf> GetLast(Beruf Berufdata)
    {
      return GetAllData()
        .Where(b => b.mutierer == Berufdata.mutierer)
        .OrderByDescending(b => b.erstellt_am)
        .Take(1)
        .ToList();
    }
  }

}
