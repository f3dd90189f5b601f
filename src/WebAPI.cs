/*
 * Routes HTTP requests under /api to controllers registered in the web singleton set, and setup
 * must run first to build that set. call answers the bare /api path with a welcome message. For
 * other paths it splits the rest of the path on '/' and parses the request body as '&'-separated
 * key=value pairs. Both go to the controller named by the first path segment, whose string result
 * is written out as JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using Bend.Util;
using LitJson;

//Web API Structure

public class WebAPI
{
  static SingletonSet<string, WebController> webMethod;

  public static void setup()
  {
    webMethod = new SingletonSet<string, WebController>("web");
  }

  //URL Format: "http://203.0.113.10:8080/api/{methodtype}/{param1}/{param2}"
  public static void call(HttpProcessor p, string inputData)
  {
    if (p.http_url == "/api/" || p.http_url == "/api")
    {
      p.writeSuccess("application/json");
      p.outputStream.WriteLine(JsonMapper.ToJson(new WebResult()
      {
        successful = true,
        result = "Welcome to EoS API, Query \"http://127.0.0.1:8080/api/{methodtype}\"."
      }));
      return;
    }

    // For /api/log/debug/5 this yields [log, debug, 5]. Segment 0 picks the controller, and the
    // whole array is passed on to it.
    string[] parameters = p.http_url.Replace("/api/", string.Empty).Split('/');

    //Insert input data
    Dictionary<string, string> inputDataDictionary = new Dictionary<string, string>();
    if (inputData != string.Empty)
    {
      // A body of a=1&b gives {a: 1, b: b}: a piece without '=' maps to itself, and for a=1=2 only
      // 1 is kept as the value.
      string[] datakeyValues = inputData.Split('&');
      foreach (string datakeyValue in datakeyValues)
      {
        if (datakeyValue.Contains("="))
        {
          string[] keyValues = datakeyValue.Split('=');
          string key = keyValues[0];
          string value = keyValues[1];

          inputDataDictionary.Add(key, value);
        }
        else
        {
          inputDataDictionary.Add(datakeyValue, datakeyValue);
        }
      }
    }

    // Any exception from the lookup or the controller is logged with Debug.Log and not rethrown.
    try {
      if (webMethod.HasSingleton(parameters[0]))
      {
        WebController webController = webMethod[parameters[0]];
        p.writeSuccess("application/json");
        p.outputStream.WriteLine(webController.invoke(p, inputDataDictionary, parameters));
      }
      else
      {
        p.writeFailure();
      }
    }
    catch(System.Exception e)
    {
      Debug.Log(e);
    }
  }
}
