/*
 * Snapshot of settings: integer volume levels and frame target, lists of available option strings
 * alongside current selections, game and UI zoom levels, and boolean toggles.
 */
using UnityEngine;


public struct SettingsInfo
{
	public int masterVolume;
	public int musicVolume;
	public int ambienceVolume;
	public int soundEffectVolume;
    public int offFocusVolume;
	public int targetFPS;

	public string[] validResolutions;
	public string[] displayModes;
	public string[] vsyncModes;
	public string[] detailModes;

	public string currentVsync;
	public string currentDetail;

	public string currentResolution;
	public string currentDisplayMode;
	public int gameZoom;
	public int uiZoom;
	public bool AA;
	public bool AO;
    public bool reverseToolbar;
    public bool disableShake;
    public bool toolbarInInventory;
}
