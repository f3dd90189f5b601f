/*
 * JSON response envelope for web calls: success flag, error text, payload.
 */
using LitJson;

public class WebResult
{
    public bool successful;
    public string error = string.Empty;
    public object result;
}
