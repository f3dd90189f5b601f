using System.Collections.Generic;
using UnityEngine;
using Coherent.UI;
using Coherent.UI.Binding;

public class PopupDialog {
  public OnDialogEvent onDialogEvent;
  public string title = "";
  public string body = "";
  public string[] buttons = new string[0];
  public bool resizeable = false;
  public int width = 300;
  public int height = 250;
  public bool modal = true;
  public bool draggable = true;
  public UIPosition position;
}

#if CLIENT
public class PopupDialogUI {
  private static Queue<PopupDialog> dialogs = new Queue<PopupDialog>();
  private static bool _isOpen = false;

  public static void Bind() {
    UIManager.RegisterEvent("onDialogClick", OnDialogClick);
  }

  private static void OnDialogClick(int buttonIndex) {
    if (dialogs.Count == 0) return;
    PopupDialog target = dialogs.Dequeue();

    if (target.onDialogEvent != null) {
      target.onDialogEvent(buttonIndex);
    }

    UIManager.v.TriggerEvent("onDialogClose");
    _isOpen = false;

    // Check if theres a new dialog waiting to be shown, and open it
    if (dialogs.Count > 0) {
      PopupDialog dialog = dialogs.Peek();
      UIManager.v.TriggerEvent("onDialogOpen", new _PopupDialog(dialog));
      _isOpen = true;
    }
  }

  public static void QuickConfirm(string title, string body, string button, OnDialogEvent evt = null) {
    PopupDialog dialog = new PopupDialog();
    dialog.title = title;
    dialog.body = body;
    dialog.buttons = new string[]{button};
    dialog.onDialogEvent = evt;

    Open(dialog);
  }

  public static void Open(PopupDialog dialog) {
    if (UIManager.v == null) return;

    Debug.Log("Open dialog: " + IsOpen() + " | " + dialog.title + " | " + dialog.body);
    
    ThreadEvents.Main(() => {
      if (!IsOpen()) {
        dialogs.Clear();
        UIManager.v.TriggerEvent("onDialogOpen", new _PopupDialog(dialog));
        _isOpen = true;
      }
      dialogs.Enqueue(dialog);
    });

  }

  public static void Close() {
    if (UIManager.v == null) return;
    if (!IsOpen()) return;

    dialogs.Dequeue();
    UIManager.v.TriggerEvent("onDialogClose");
    _isOpen = false;

    // Check if theres a new dialog waiting to be shown, and open it
    if (dialogs.Count > 0) {
      PopupDialog dialog = dialogs.Peek();
      UIManager.v.TriggerEvent("onDialogOpen", new _PopupDialog(dialog));
      _isOpen = true;
    }
  }

  public static bool IsOpen() {
    return _isOpen;
  }

}
#endif
