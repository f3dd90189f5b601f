/*
 * Callback that receives one LitJson JsonData value and returns nothing.
 */
using LitJson;

public delegate void JsonResult(JsonData json);
