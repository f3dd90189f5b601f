/*
 * Sends one asynchronous HTTP request with WebClient and passes the response text to a
 * WebRequestResult callback. A non-null jsonData makes it a UTF-8 POST; otherwise it is a GET. The
 * callback travels as the async user state and is read back in the matching completed handler.
 */
using UnityEngine;
using System;
using System.Net;
using System.Text;
using LitJson;

public class WebRequest
{

    public WebRequest(string url, WebRequestResult callback, string jsonData = null)
    {
        WebClient client = new WebClient();

        client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(DownloadStringCompleted);
        client.UploadDataCompleted += new UploadDataCompletedEventHandler(UploadDataCompleted);

        if (jsonData != null)
        {

            client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            client.Encoding = Encoding.UTF8;

            byte[] data = System.Text.Encoding.UTF8.GetBytes(jsonData);
            client.UploadDataAsync(new Uri(url), "POST", data, callback);

        }
        else
            client.DownloadStringAsync(new Uri(url), callback);
    }

    void DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
    {

        try
        {
            WebRequestResult callback = e.UserState as WebRequestResult;

            // Reading e.Result throws when the request failed. Failures and callback exceptions
            // both land in the catch and are logged, and the callback does not see them.
            if (callback != null)
                callback(e.Result);
        }
        catch (Exception exc)
        {
            Debug.LogError(exc + "\n" + Environment.StackTrace);
        }
    }

    void UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
    {

        try
        {
            WebRequestResult callback = e.UserState as WebRequestResult;

            if (callback != null)
                callback(Encoding.UTF8.GetString(e.Result));
        }
        catch (Exception exc)
        {
            Debug.LogError(exc + "\n" + Environment.StackTrace);
        }
    }

}
