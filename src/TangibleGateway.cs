/*
 * Static helpers that send requests to the tangible service gateway through WebRequest. Each query
 * carries the shared username and password and a type naming the gateway call. Four helpers parse
 * the reply as JSON and pass it to an optional callback. UpdateTangible passes newData's JSON as
 * the third WebRequest argument and ignores the reply. updateTypeViews issues one request per type
 * known to the Tangibles factory.
 */
using UnityEngine;
using System.Net;
using LitJson;


public class TangibleGateway : MonoBehaviour {

    static WebRequestResult getJson;

    /// <summary>
    /// The host and port come from the TANGIBLE_SERVICE environment variable, falling back to a
    /// loopback default when it is unset.
    /// </summary>
    private static string url = "http://" + (System.Environment.GetEnvironmentVariable("TANGIBLE_SERVICE") ?? "127.0.0.1:1339") + "/ts/index.php?action=gateway";
    public static string username = "TangibleEditor";
    public static string password = "YOUR_PASSWORD";

    public static void getAllTangibles(JsonResult callback)
    {
        WebRequest req = new WebRequest(url + "&username="+username+"&password="+password+"&type=list_tangibles_full",delegate(string result){

            Debug.Log(result);

            JsonData json = JsonMapper.ToObject(result);

            if(callback!=null)
                callback(json);
        },null);
    }

    public static void getTangible(string id, JsonResult callback)
    {
        WebRequest req = new WebRequest(url + "&username=" + username + "&password=" + password + "&type=resource_get&guid=" + id, delegate (string result) {

            JsonData json = JsonMapper.ToObject(result);

            if(callback!=null)
                callback(json);
        },null);
    }

    public static void getTemplates(JsonResult callback)
    {
        WebRequest req = new WebRequest(url + "&username=" + username + "&password=" + password + "&type=list_templates", delegate (string result) {

            JsonData json = JsonMapper.ToObject(result);
            
            if(callback!=null)
                callback(json);
        },null);
    }

    public static void GetTangibleByType(string type, JsonResult callback)
    {
        WebRequest req = new WebRequest(url + "&username=" + username + "&password=" + password + "&type=resource_get_type&augmentation_type=" + type, delegate (string result) {

            JsonData json = JsonMapper.ToObject(result);
            if(callback!=null)
                callback(json);
        },null);
    }

    public static void UpdateTangible(string tangibleGUID, JsonData newData, JsonResult callback)
    {
        WebRequest req = new WebRequest(url + "&username=" + username + "&password=" + password + "&type=resource_update_augmentation", delegate (string result) {
            return;
        },newData.ToJson());
    }

    /// <summary>
    /// count starts at the number of factory keys, and each reply decrements it; the callback fires
    /// once count reaches zero. With no keys nothing is requested and the callback is never called,
    /// so TangibleEditor never hooks its GUI.
    /// </summary>
    public static void updateTypeViews(onCallback callback){
        Factory<string,TangibleData> tangibleTypeViews = new Factory<string, TangibleData>("Tangibles");
        int count = tangibleTypeViews.activators.Keys.Count;
        foreach (string type in tangibleTypeViews.activators.Keys) {
            WebRequest req = new WebRequest(url + "&username=" + username + "&password=" + password + "&type=resource_get_webpath&augmentation_type=" + type, delegate (string result) {
                count--;
                if(count<=0 && callback !=null)
                    callback();
            },null);
        }
    }

}
