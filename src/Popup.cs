/*
 * Draws an immediate-mode GUI drop-down: a label serves as the button, a press inside it opens a
 * one-column selection list, and the next release closes it, runs callBack and makes List return
 * true. Callers keep showList and listEntry between calls and pass them by ref.
 */
using System;
using UnityEngine;

public class Popup {
  public delegate void ListCallBack();

  static int popupListHash = "PopupList".GetHashCode();
  
  public static bool List(Rect position, ref bool showList, ref int listEntry, GUIContent buttonContent, object[] list, GUIStyle listStyle, ListCallBack callBack) {
    // The style names "button" and "box" convert to GUIStyle implicitly.
    return List(position, ref showList, ref listEntry, buttonContent, list, "button", "box", listStyle, callBack);
  }
  
  public static bool List(Rect position, ref bool showList, ref int listEntry, GUIContent buttonContent, object[] list, GUIStyle buttonStyle, GUIStyle boxStyle, GUIStyle listStyle, ListCallBack callBack) {
    int controlID = GUIUtility.GetControlID(popupListHash, FocusType.Passive);
    bool done = false;
    switch (Event.current.GetTypeForControl(controlID)) {
      case EventType.mouseDown:
        if (position.Contains(Event.current.mousePosition)) {
          GUIUtility.hotControl = controlID;
          showList = true;
        }
        break;
      case EventType.mouseUp:
        if (showList) {
          done = true;
          callBack();
        }   
        break;
    }
    GUI.Label(position, buttonContent, buttonStyle);
    
    if (showList) {
      string[] elems = new string[list.Length];
      for (int  i = 0; i < list.Length; i ++) {
        elems[i] = list[i].ToString();
      }
      // Rows are 20 pixels tall from the button's top-left, so 5 items give a 100-pixel list drawn
      // over the button.
      Rect listRect = new Rect(position.x, position.y, position.width, list.Length*20);
      GUI.Box(listRect, string.Empty, boxStyle);
      listEntry = GUI.SelectionGrid(listRect, listEntry, elems, 1, listStyle);
    }
    // showList is cleared only after the list was drawn for this event.
    if (done) {
      showList = false;
    }
    
    return done;
  }
}
