/*
 * A static facade that drives the loading screen by sending UI events on the main thread through
 * ThreadEvents.Main.
 */
using System.Xml.Schema;
using Coherent.UI.Binding;
using UnityEngine;

/// <summary>
/// UI Screen show while the game is loading.
/// </summary>
public class LoadingUI {
	private static bool isOpen = false;
	private static LoadingUI i = null;

	public LoadingUI() {
		i = this;
	}

	public static void Open() {
		if(UIManager.v == null) {
			return;
		}

		ThreadEvents.Main(delegate () {
			UIManager.v.TriggerEvent("toggleLoading");
		}, null);
		// isOpen changes at once, before the queued event runs, and is left unchanged when no
		// UIManager exists.
		isOpen = true;
	}

	public static void Close() {
		if(UIManager.v == null) {
			return;
		}

		ThreadEvents.Main(delegate () {
			UIManager.v.TriggerEvent("toggleGame");
		}, null);

		isOpen = false;
	}

	public static void SetProgress(float progress) {
		if(UIManager.v == null) {
			return;
		}
		
		ThreadEvents.Main(delegate () {
			UIManager.v.TriggerEvent("onSimulatedLoadProgressChange", progress);
		}, null);
	}

	/// <summary>
	/// Reads always return empty, and writes are discarded.
	/// </summary>
	public static string InfoText {
		get {
			return string.Empty;
		}
		set {
		}
	}
	
	public static bool Loading {get {return isOpen;}}
}
