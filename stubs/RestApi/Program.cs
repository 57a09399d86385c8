// Stand-in for the REST API server the app calls (Appsettings:API): a small in-memory web app for
// any resource name, seeded from restapi.data.json and guarded by the ApiKey header.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace RestApi
{
  public class Program
  {
    public static void Main(string[] args)
    {
      Build(args).Run();
    }

    public static WebApplication Build(string[] args)
    {
      var builder = WebApplication.CreateBuilder(args);
      builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "restapi.settings.json"), false);
      builder.Configuration.AddCommandLine(args);
      var app = builder.Build();
      var apiKey = app.Configuration["ApiKey"];
      var store = new Dictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);
      var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "restapi.data.json"))).AsObject();
      foreach (var resource in seed)
      {
        store[resource.Key] = resource.Value.AsArray().Select(row => row.AsObject()).ToList();
      }

      app.Use(async (context, next) =>
      {
        if (context.Request.Headers["ApiKey"] != apiKey)
        {
          context.Response.StatusCode = StatusCodes.Status401Unauthorized;
          return;
        }
        await next();
      });

      List<JsonObject> Rows(string resource)
      {
        if (!store.TryGetValue(resource, out var rows))
        {
          store[resource] = rows = new List<JsonObject>();
        }
        return rows;
      }

      app.MapGet("/api/{resource}", (string resource) =>
      {
        lock (store) return Results.Json(new JsonArray(Rows(resource).Select(r => r.DeepClone()).ToArray()));
      });
      app.MapGet("/api/{resource}/{id:int}", (string resource, int id) =>
      {
        lock (store)
        {
          var row = Rows(resource).FirstOrDefault(r => Id(r) == id);
          return row == null ? Results.NotFound() : Results.Json(row.DeepClone());
        }
      });
      app.MapPost("/api/{resource}", (string resource, JsonObject body) =>
      {
        lock (store)
        {
          var rows = Rows(resource);
          var id = rows.Select(Id).DefaultIfEmpty(0).Max() + 1;
          SetId(body, id);
          rows.Add(body);
          return Results.Json(body.DeepClone(), statusCode: StatusCodes.Status201Created);
        }
      });
      app.MapPut("/api/{resource}/{id:int}", (string resource, int id, JsonObject body) =>
      {
        lock (store)
        {
          var rows = Rows(resource);
          var index = rows.FindIndex(r => Id(r) == id);
          if (index < 0) return Results.NotFound();
          SetId(body, id);
          rows[index] = body;
          return Results.NoContent();
        }
      });
      app.MapDelete("/api/{resource}/{id:int}", (string resource, int id) =>
      {
        lock (store)
        {
          return Rows(resource).RemoveAll(r => Id(r) == id) == 0 ? Results.NotFound() : Results.NoContent();
        }
      });
      return app;
    }

    private static string IdName(JsonObject row)
    {
      return row.Select(p => p.Key).FirstOrDefault(k => string.Equals(k, "ID", StringComparison.OrdinalIgnoreCase)) ?? "ID";
    }

    private static int Id(JsonObject row)
    {
      return row[IdName(row)]?.GetValue<int>() ?? 0;
    }

    private static void SetId(JsonObject row, int id)
    {
      row[IdName(row)] = id;
    }
  }
}
