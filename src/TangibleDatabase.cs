/*
 * Keeps an in-memory catalogue of tangibles. Raw JSON records are fetched page by page from a web
 * gateway on a background thread, then parsed into TangibleData objects that are indexed by GUID
 * and by a numeric ID assigned locally. requestDatabase and requestTangibleType both end in
 * parseTangibles, which rebuilds every index from scratch so that the raw list, the object list
 * and the lookups stay in step. A map from GUID to raw-list position lets later downloads and
 * saves overwrite one raw entry in place. One download thread is kept at a time, and starting a
 * new request aborts the running one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Net;
using System.IO;
using System.Linq;
using UnityEngine;
using LitJson;

public class TangibleDatabase
{
    /// <summary>
    /// parseTangible asks this factory for an object matching a record's "type"; when Create
    /// returns false it falls back to a plain TangibleData.
    /// </summary>
    private Factory<string, TangibleData> tangibleDataFactory = new Factory<string, TangibleData>("Tangibles");
    /// <summary>
    /// Holds the accepted tangibles in parse order and is cleared on every parse. Records starting
    /// with note-from, repeated GUIDs and records without a type are left out.
    /// </summary>
    public List<TangibleData> tangibles = new List<TangibleData> ();
    private Dictionary<string, TangibleData> tangiblesByGUID = new Dictionary<string, TangibleData> ();
    /// <summary>
    /// Keyed by uniqueID. lastTangibleID is not reset by parseTangibles, so a reparse gives every
    /// tangible a new, higher ID, and IDs held from before it no longer resolve.
    /// </summary>
    private Dictionary<uint, TangibleData> tangiblesByUniqueID = new Dictionary<uint, TangibleData> ();
    /// <summary>
    /// Maps a GUID to its position in tangiblesRaw, so ReplaceLocalRawTangible can overwrite that
    /// slot. Records that parseTangible rejected keep their raw slot but get no entry here.
    /// </summary>
    private Dictionary<string, int> tangiblesIndex = new Dictionary<string, int>();
    /// <summary>
    /// getTangiblesDatabase returns this list, and parseTangibles replaces it with a copy of
    /// whatever array it parses.
    /// </summary>
    private List<string> tangiblesRaw = new List<string>();

    private List<TangibleData> starter = new List<TangibleData>();

    /// <summary>
    /// Starts at 1 and is post-incremented once per accepted tangible, so the first ID handed out
    /// is 1.
    /// </summary>
    private uint lastTangibleID = 1;

    /// <summary>
    /// Page size for the paginated list calls; for example, 160 rows take 3 pages at offsets 0, 75
    /// and 150.
    /// </summary>
    private const int COUNT_PER_PULL = 75;

    ///<DownloadVariables 
    public string downloadInfo = "";
    /// <summary>
    /// Called at the end of parseTangibles when it is non-null.
    /// </summary>
    private onCallback doneCallback;
    public float progress = 0;
    /// <summary>
    /// Fraction set by requestDatabase before each progress callback.
    /// </summary>
    public float downloadProgress = 0;
    private onCallback progressCallback;

    public void Reload(onCallback callback) {
    }

    /// <summary>
    /// Shared by requestTangibleType, requestDatabase and UpdateTangibleView, each of which aborts
    /// the running thread before starting its own.
    /// </summary>
    Thread downloadThread;

    /// <summary>
    /// Seeds the database from the bundled build-settings list, then pages through the
    /// type-filtered server list and finally reparses everything. Known GUIDs overwrite their raw
    /// slot and unknown ones are appended. onComplete runs on the worker thread even after a logged
    /// exception.
    /// </summary>
    public void requestTangibleType(string url, string type, onCallback onProgressUpdate, onCallback onComplete){

        if (downloadThread != null) {
            downloadThread.Abort ();
            downloadThread = null;
        }
        // Settings are loaded on the calling thread, before the worker reads settings.tangibles.
        BuildSettings.Load();
        downloadThread = new Thread(()=>{
            try{

                // Fills tangiblesRaw and tangiblesIndex from the bundled records so that the
                // downloaded records can be matched against them by GUID.
                this.parseTangibles(BuildSettings.settings.tangibles);

                string req = url+"&type=list_tangibles_paginate_filter&filter_type="+type+"&offset=%OFFSET%&count=%COUNT%";
                int page = 0;
                while(true)
                {
                    string call = req.Replace("%OFFSET%", ""+(page*COUNT_PER_PULL)).Replace("%COUNT%", ""+COUNT_PER_PULL);
                    // Each page is a JSON object whose "result" array holds entries, and each
                    // entry's "data" object is one tangible record.
                    JsonData data = JsonMapper.ToObject(DoWebRequest(call));
                    JsonData all = data["result"];
                

                    for (int i =0; i < all.Count; i ++)
                    {
                        JsonData tangibleData = all[i]["data"];
                        string tangibleJSON = JsonMapper.ToJson(tangibleData);
                        string guid = (string)tangibleData["guidstring"];
                        // Only GUIDs accepted from the bundled set have an index. A GUID
                        // downloaded twice is appended twice, and the reparse keeps the first copy
                        // because parseTangible drops repeated GUIDs.
                        if(tangiblesIndex.ContainsKey(guid)){
                            ReplaceLocalRawTangible(guid,tangibleData);
                        } else {
                            tangiblesRaw.Add (tangibleJSON);
                        }
                    }
                    downloadInfo = "batching...";
                    onProgressUpdate();
                    page++;
                
                    // A short page ends the loop, so a result of exactly 75 rows costs a second
                    // request that returns an empty page.
                    if (all.Count < COUNT_PER_PULL)
                        break;
                }

                Debug.Log("downloading done");
                downloadInfo = "downloading done";

                // Reparses the merged raw list, which clears every lookup and reassigns all unique
                // IDs.
                this.parseTangibles(tangiblesRaw.ToArray());

            }catch(Exception ex){
                Debug.LogError(ex+"\n"+System.Environment.StackTrace);
            }     
            Debug.Log("onComplete");
            onComplete.Invoke();
        });
        downloadThread.Start();
    }

    /// <summary>
    /// Asks the bare URL for row_count, fetches the computed number of full pages, and parses only
    /// the records downloaded in this call. onComplete runs on the worker thread even when an
    /// exception was caught and logged.
    /// </summary>
    public void requestDatabase(string url, onCallback onProgressUpdate, onCallback onComplete)
    {
        if (downloadThread != null) {
            downloadThread.Abort ();
            downloadThread = null;
        }
        downloadThread = new Thread(()=>{
            try{
                JsonData tansCountData = JsonMapper.ToObject(DoWebRequest(url));
                int tanCount = (int)tansCountData["row_count"];

                string req = url+"&type=list_tangibles_paginate&offset=%OFFSET%&count=%COUNT%";

                List<string> jsonTangibles = new List<string>();

                // For example, row_count 200 gives ceil(200/75) = 3 pages, reported as progress 0,
                // 0.375 and 0.75. A row_count of 0 gives zero pages, so an empty array is parsed
                // and every lookup ends up empty.
                int pages = Mathf.CeilToInt((float)tanCount/(float)COUNT_PER_PULL);
                for (int page = 0; page < pages; page ++)
                {
                    string call = req.Replace("%OFFSET%", ""+(page*COUNT_PER_PULL)).Replace("%COUNT%", ""+COUNT_PER_PULL);
                    JsonData data = JsonMapper.ToObject(DoWebRequest(call));
                    JsonData all = data["result"];
                    

                    for (int i =0; i < all.Count; i ++)
                    {
                        string jsonTangible = JsonMapper.ToJson(all[i]["data"]);
                        jsonTangibles.Add (jsonTangible);
                        // Whatever is appended here is replaced when parseTangibles copies
                        // jsonTangibles into tangiblesRaw.
                        tangiblesRaw.Add (jsonTangible);
                    }
                    downloadInfo = "downloading "+(page*COUNT_PER_PULL)+" of "+tanCount;
                    downloadProgress = ((float)(page*COUNT_PER_PULL)/ (float)tanCount);
                    onProgressUpdate();
                    Debug.Log(downloadInfo);
                }
                downloadInfo = "downloading done";

                this.parseTangibles(jsonTangibles.ToArray());

                
            }catch(Exception ex){
                Debug.LogError(ex+"\n"+System.Environment.StackTrace);
            }
            onComplete();
        });
        downloadThread.Start();
    }

    /// <summary>
    /// Rebuilds the whole database from a complete set of raw JSON strings. Each accepted record's
    /// GUID is mapped to its array position, and the position of a rejected record is left without
    /// an index.
    /// </summary>
    private void parseTangibles(string[] tangibles)
    {
        this.tangiblesByGUID.Clear();
        this.tangibles.Clear ();
        this.tangiblesByUniqueID.Clear();
        tangiblesIndex.Clear();
        starter.Clear();
        // A new list is built from the input, so the array passed in and the stored raw list are
        // separate.
        tangiblesRaw = new List<string>(tangibles);
        for (int i = 0; i < tangibles.Length; i ++)
        {
            string parsedGUID = parseTangible(tangibles[i]);
            if(parsedGUID!=null){
                tangiblesIndex.Add(parsedGUID,i);
            }
        }

        if(doneCallback!=null)
            doneCallback();
    }

    //returns GUID if added, else null
    private string parseTangible(string tangibleRaw)
    {
        // Returns null to reject a record whose guidstring starts with note-from, whose GUID was
        // already accepted in this pass, or which has no type. Only a record with no type is
        // logged.
        JsonData parsedData = JsonMapper.ToObject(tangibleRaw);
        string guid = (string)parsedData["guidstring"];        
        if(guid.StartsWith("note-from"))
            return null;
        if (tangiblesByGUID.ContainsKey (guid))
            return null;

        if (!parsedData.Contains ("type")) {
            Debug.LogError("error in tangible data: "+parsedData["guidstring"]);
            return null;
        }

        string type = (string)parsedData ["type"];

        TangibleData newTangible = null;

        // The factory is handed the parsed JsonData as the single constructor argument.
        if(!tangibleDataFactory.Create(type, out newTangible, new object[]{parsedData}))
            newTangible = new TangibleData (parsedData);

        if(newTangible.starter)
            starter.Add(newTangible);

        

        tangibles.Add (newTangible);

        newTangible.uniqueID = lastTangibleID++;

        // The earlier ContainsKey check keeps this Add from meeting a duplicate key.
        tangiblesByGUID.Add (guid, newTangible);
        tangiblesByUniqueID.Add(newTangible.uniqueID, newTangible);
        return guid;
    }

    /// <summary>
    /// Parses on the caller's thread, then invokes callback, which must be non-null.
    /// </summary>
    public void loadTangibles(string[] tangibles, onCallback callback)
    {
        parseTangibles(tangibles);
        callback();
    }

    public string[] getTangiblesDatabase()
    {
        return tangiblesRaw.ToArray();
    }


    /// <summary>
    /// Returns null for a null GUID, an unknown GUID, or a stored object that is not a T. For
    /// example, asking for a subclass when a plain TangibleData was stored gives null.
    /// </summary>
    public T getTangible<T>(string guid) where T: TangibleData
    {
        if (guid == null)
            return null;
        if (!tangiblesByGUID.ContainsKey (guid))
            return null;
        TangibleData data = tangiblesByGUID[guid];
        if (data is T)
            return (T)data;
        return null;
    }

    /// <summary>
    /// Same lookup by the locally assigned ID, which changes on every reparse.
    /// </summary>
    public T getTangible<T>(uint uniqueID) where T: TangibleData
    {
        if (!tangiblesByUniqueID.ContainsKey (uniqueID))
            return null;
        TangibleData data = tangiblesByUniqueID[uniqueID];
        if (data is T)
            return (T)data;
        return null;
    }

    public List<T> getTangibles<T>() where T: TangibleData
    {
        // Iterates over a copy of the tangibles list. With T set to TangibleData, every tangible
        // is returned.
        List<TangibleData> alldata = new List<TangibleData>(this.tangibles);
        List<T> tangiblesoftype = new List<T>();
        
        foreach(TangibleData td in alldata)
        {
            if (td is T)
                tangiblesoftype.Add((T)td);
        }
        return tangiblesoftype;
    }




    /// <summary>
    /// Returns the live list, which the next parse clears and refills.
    /// </summary>
    public List<TangibleData> getStarter()
    {
        return starter;
    }

    /// <summary>
    /// Performs a blocking GET and returns the whole response body as text. A failed request raises
    /// an exception to the caller; in the download threads that exception is caught and logged.
    /// </summary>
    public static string DoWebRequest(string host)
    {
        HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(new Uri(host));
        WebResponse response = req.GetResponse();
        Stream resStream = response.GetResponseStream ();
        StreamReader sr = new StreamReader(resStream);

        string result = sr.ReadToEnd();
        return result;
    }


    #region TangibleTypeView

    /// <summary>
    /// On the shared thread, reads the user from oldurl's user_info and builds one
    /// augmentation-type-views record. It then posts that record as the form field "data" to url's
    /// update call. For example, types ["a"] map a to {"js":"/scripts/type-views/a.js"}. onComplete
    /// is called only when the reply has no statusCode.
    /// </summary>
    public void UpdateTangibleView(string[] types, string oldurl, string url, string password, onCallback onComplete)
    {
        if (downloadThread != null) {
            downloadThread.Abort ();
            downloadThread = null;
        }
        downloadThread = new Thread(()=>{
            try{
                JsonData getOld = JsonMapper.ToObject(DoWebRequest(oldurl+"&type=user_info"));



                WebClient client = new WebClient();

                JsonData passData = new JsonData ();
                passData ["guidstring"] = "augmentation-type-views";
                passData ["type"] = "sysfw_augmentation";
                passData ["user"] = getOld ["user"];

                JsonData typeView = new JsonData ();
                passData ["augmentation_type_views"] = typeView;

                for (int i =0; i < types.Length; i ++)
                {
                    JsonData type = new JsonData ();
                    typeView [types [i]] = type;
                    type ["js"] = "/scripts/type-views/" +types [i]+ ".js";
                }

                string variables = JsonMapper.ToJson (passData);
                NameValueCollection nvc = new NameValueCollection ();
                nvc.Add ("data", variables);
                byte[] response = client.UploadValues(url + "&type=update&guid=" + (string)passData ["guidstring"] + "&password=" + password, "POST", nvc);

                string output = System.Text.Encoding.UTF8.GetString (response);
                Debug.Log(output);               

                JsonData jsonResult = JsonMapper.ToObject (output);

                // A statusCode in the reply marks a failure; 401 is logged as a credentials error
                // and any other code is logged with its message.
                if (jsonResult.Contains ("statusCode")) {
                    string statusCode = (string)jsonResult ["statusCode"];
                    string response2 = (string)jsonResult ["statusMessage"];

                    switch (statusCode) {                       
                    case "401":
                        Debug.Log ("username/password invalid");
                            
                        break;
                    default:
                        Debug.Log(statusCode+" error updating type "+response2);
                        break;
                    }
                } else {
                    onComplete ();
                }
            }catch(Exception ex){
                Debug.Log(ex+"\n"+System.Environment.StackTrace);
            }
        });
        downloadThread.Start();
    }
  
    #endregion

    #region Editor

    /// <summary>
    /// Posts jsonData synchronously as the "data" form field to the update call for guid. A reply
    /// containing statusCode is logged and returns false. On success the method stamps the server's
    /// last_modified into jsonData, writes the record to the raw slot and re-registers data in both
    /// lookups.
    /// </summary>
    public bool SaveTangible(TangibleData data, JsonData jsonData, string guid, string url, string password)
    {
        WebClient client = new WebClient();
        string passVariables = jsonData.ToJson();
        NameValueCollection nvc = new NameValueCollection ();
        nvc.Add ("data", passVariables);

        byte[] response = client.UploadValues(url + "&type=update&guid=" + guid + "&password=" + password, "POST", nvc);

        string output = System.Text.Encoding.UTF8.GetString (response);
        Debug.Log(output);

        JsonData jsonResult = JsonMapper.ToObject (output);

        if (jsonResult.Contains ("statusCode")) {
            string statusCode = (string)jsonResult ["statusCode"];
            string statusMsg = (string)jsonResult ["statusMessage"];

            switch(statusCode){
            case "401":

                Debug.Log("username/password invalid");
                
                break;
            default:
                Debug.Log(statusCode+" error updating tangible "+statusMsg);
                break;
            }            
            return false;
        }

        // The notification request runs on its own thread so that the save returns without waiting
        // for it, and its reply is not read.
        Thread touchThread = new Thread(()=>{
            string url2 = "login.php?username="+guid+"&status="+ (string)jsonResult["last_modified"];
            url2 = WWW.EscapeURL(url2);
            client.DownloadString ("https://tangibles.example/ts/index.php?action=gateway&type=proxy&r="+url2);
        });
        touchThread.Start ();

        // Setting the timestamp before the replace makes the stored raw JSON carry the server's
        // last_modified.
        jsonData ["last_modified"] = (string)jsonResult ["last_modified"];
        ReplaceLocalRawTangible(guid, jsonData);

        // Entries are removed under the old guid and added under data.guid, so a changed GUID is
        // filed under its new key. The Add throws if data.guid already belongs to another
        // tangible.
        tangiblesByGUID.Remove (guid);
        tangiblesByUniqueID.Remove (data.uniqueID);

        tangiblesByGUID.Add (data.guid, data);
        tangiblesByUniqueID.Add (data.uniqueID, data);
        return true;
    }

    /// <summary>
    /// Asks the server with a GET to create a resource of the given augmentation type. A reply
    /// containing statusCode is logged as an error and returns false. Nothing is added to the local
    /// lookups or the raw list here.
    /// </summary>
    public bool CreateTangible(string guid, string type, string url, string password)
    {
        WebClient client = new WebClient();
        client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
        String Url = url + "&type=resource_upload_augmentation&guid=" + guid + "&password=" + password+"&augmentation_type="+type;
        string result = client.DownloadString(Url);

        JsonData jsonResult = JsonMapper.ToObject (result);

        if(jsonResult.Contains("statusCode")){
            Debug.LogError(result);
            return false;
        }

        Thread touchThread = new Thread(()=>{
            string url2 = "login.php?username="+guid+"&status=created%20locally";
            url2 = WWW.EscapeURL(url2);
            client.DownloadString ("https://tangibles.example/ts/index.php?action=gateway&type=proxy&r="+url2);
        });
        touchThread.Start ();
        return true;
    }

    /// <summary>
    /// GUIDs without a recorded position are ignored, so this never appends. Parsed objects and
    /// lookups are left as they are.
    /// </summary>
    private void ReplaceLocalRawTangible(string guid, JsonData newData){
        if(tangiblesIndex.ContainsKey(guid)){
            tangiblesRaw[tangiblesIndex[guid]] = JsonMapper.ToJson(newData);
        }

    }
    #endregion
}
