/*
 * Sends short notices to the UI. Each sender builds an ElementLayout, or passes a raw string, on
 * the calling thread and defers only the UI event to the main thread through ThreadEvents.Main.
 * Senders return without effect while UIManager.v is null. Item and info text go to
 * "NewBannerText", warning and centre text to "NewCenterText", and popups to "BannerPopup".
 */
using UnityEngine;
using Coherent.UI.Binding;

public class BannerTextUIAPI {

    public static void Bind() {
    }

    public static void AddItemBannerText(Item item) {
        if (UIManager.v == null) {
            return;
        }

        var layout = new ElementLayout();
        layout.AddItemTitle(item);
        
        ThreadEvents.Main(() => UIManager.v.TriggerEvent("NewBannerText", layout.GetInfoObject()));
    }
    
    public static void AddWarningBannerText(string text) {
        if (UIManager.v == null) {
            return;
        }

        var layout = new ElementLayout();
        layout.AddParagraph(text, "#A01010");
        ThreadEvents.Main(() => UIManager.v.TriggerEvent("NewCenterText", layout.GetInfoObject()));
    }
    
    public static void AddInfoBannerText(string text) {
        if (UIManager.v == null) {
            return;
        }

        var layout = new ElementLayout();
        layout.AddParagraph(text, "white");
        ThreadEvents.Main(() => UIManager.v.TriggerEvent("NewBannerText", layout.GetInfoObject()));
    }
    
    public static void AddCenterBannerText(string text, string color = "white") {
        if (UIManager.v == null) {
            return;
        }

        var layout = new ElementLayout();
        // Unlike the other paragraph calls, the colour is passed wrapped in a "<color=...>" tag.
        layout.AddParagraph(text, $"<color={color}>");
        ThreadEvents.Main(() => UIManager.v.TriggerEvent("NewCenterText", layout.GetInfoObject()));

    }

    public static void AddBannerPopup(string popup) {
        if (UIManager.v == null) return;
        ThreadEvents.Main(() => UIManager.v.TriggerEvent("BannerPopup", popup));
    }
}
