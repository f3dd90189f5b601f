/*
 * Holds sound, display, control and server settings and saves them as a versioned binary file in
 * the app data folder. Load reads that file or falls back to defaults. It then pushes saved keys
 * into the key mapper, or resets them, and subscribes so every mapper change rebuilds savedKeys
 * and saves. GetSettings and SetSettings move values to and from a SettingsInfo; SetSettings also
 * applies frame rate, quality and volumes. Write and Read list fields in exactly the same order,
 * and Read rejects a file whose leading version differs from fileVersion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// the player's and the server's settings, kept in appDataPath/settings.dat
public class Settings
{
	/// <summary>
	/// Written first. Read throws on any other value, so LoadFromFile reports failure and Load
	/// falls back to defaults.
	/// </summary>
	private const int fileVersion = 1;
	/// <summary>
	/// Offered through GetSettings; the chosen mode is stored as one of these strings.
	/// </summary>
	private static readonly string[] displayModes = { "Windowed", "Fullscreen" };
	private static readonly string[] vsyncModes = { "Off", "On" };

	// the keys a reset gives
	private static readonly Dictionary<string, KeyCode> defaultKeys = new Dictionary<string, KeyCode>() {
		{ KeyActions.MOVE_UP, KeyCode.W }, { KeyActions.MOVE_DOWN, KeyCode.S }, { KeyActions.MOVE_LEFT, KeyCode.A }, { KeyActions.MOVE_RIGHT, KeyCode.D },
		{ KeyActions.JUMP_JETPACK, KeyCode.Space }, { KeyActions.PLATFORM_DROP, KeyCode.S }, { KeyActions.TOOL_RELOAD_MODE, KeyCode.R },
		{ KeyActions.PLACEABLE_REMOVE, KeyCode.Delete }, { KeyActions.TRIGGER_PLACEBLE, KeyCode.E }, { KeyActions.ZOOM_OUT, KeyCode.X }, { KeyActions.ZOOM_IN, KeyCode.Z },
		{ KeyActions.MAIN_TRIGGER, KeyCode.Mouse0 }, { KeyActions.ALTERNATE_TRIGGER, KeyCode.Mouse1 }, { KeyActions.OPEN_INVENTORY, KeyCode.I },
		{ KeyActions.OPEN_CHARACTER_PANEL, KeyCode.C }, { KeyActions.OPEN_CODEX, KeyCode.K }, { KeyActions.OPEN_ENHANCEMENTS, KeyCode.N }, { KeyActions.OPEN_CRAFT, KeyCode.B },
		{ KeyActions.OPEN_OPTIONS, KeyCode.O }, { KeyActions.OPEN_MAP, KeyCode.M }, { KeyActions.OPEN_TASK_LOG, KeyCode.L }, { KeyActions.OPEN_UPGRADES, KeyCode.U },
		{ KeyActions.CLOSE_ALL_WINDOWS, KeyCode.Escape }, { KeyActions.CONTROLLER_GUIDE, KeyCode.F1 }, { KeyActions.HIDE_UI, KeyCode.F2 },
		{ KeyActions.ACTION_1, KeyCode.Q }, { KeyActions.ACTION_2, KeyCode.F }, { KeyActions.ACTION_3, KeyCode.G }, { KeyActions.ACTION_4, KeyCode.H }, { KeyActions.ACTION_PET, KeyCode.P },
		{ KeyActions.TOOLBAR_1, KeyCode.Alpha1 }, { KeyActions.TOOLBAR_2, KeyCode.Alpha2 }, { KeyActions.TOOLBAR_3, KeyCode.Alpha3 }, { KeyActions.TOOLBAR_4, KeyCode.Alpha4 },
		{ KeyActions.TOOLBAR_5, KeyCode.Alpha5 }, { KeyActions.TOOLBAR_6, KeyCode.Alpha6 }, { KeyActions.TOOLBAR_7, KeyCode.Alpha7 }, { KeyActions.TOOLBAR_8, KeyCode.Alpha8 },
		{ "social window", KeyCode.J }, { "vehicle_swap", KeyCode.T },
		{ KeyActions.TOOLBAR_SHIFT_LEFT, KeyCode.LeftArrow }, { KeyActions.TOOLBAR_SHIFT_RIGHT, KeyCode.RightArrow }, { KeyActions.PIOS_MODE, KeyCode.Tab }, { KeyActions.COMMAND_CENTER_MODE, KeyCode.V }
	};

	// sound
	public int masterVolume = 100;
	public int musicVolume = 100;
	public int ambienceVolume = 100;
	public int soundEffectVolume = 100;
	public int offFocusVolume = 0;

	// display
	public int targetFPS = 60;
	public string currentResolution = string.Empty;
	public string currentDisplayMode = "Windowed";
	public string currentVsync = "On";
	public string currentDetail = string.Empty;
	public int gameZoom = 100;
	public int uiZoom = 100;
	public bool AA = true;
	public bool AO = true;

	// controls
	public bool reverseToolbar;
	public bool disableShake;
	public bool toolbarInInventory;
	public List<KeyConfigSave> savedKeys = new List<KeyConfigSave>();
	/// <summary>
	/// Set only by Load and never saved. ResetKeys and OnKeymapChanged use it, so they need a
	/// Settings that came through Load.
	/// </summary>
	private KeyMapper keyMapper;

	// server
	public string password = string.Empty;
	public int port;
	public int maxPlayers = 8;
	public bool nosave;
	public List<string> adminList = new List<string>();
	public List<ServerSave> serverSaves = new List<ServerSave>();

	// the build that last saved these settings
	public int lastVersionLoaded;

	// the settings of settings.dat, with the key mapper taking the saved keys (or the default keys)
	public static Settings Load(KeyMapper keyMapper)
	{
		Settings settings;
		// A missing or unreadable file gives fresh defaults. These have no saved keys, so they
		// take the reset branch below.
		if (!LoadFromFile(gc.system.appDataPath + "settings.dat", out settings))
			settings = new Settings();

		settings.keyMapper = keyMapper;
		if (settings.savedKeys.Count == 0)
		{
			// ResetKeys also saves, so a first run writes the file at once.
			settings.ResetKeys();
		}
		else
		{
			foreach (KeyConfigSave key in settings.savedKeys)
			{
				// A zero KeyCode (None) marks an unset slot and leaves the mapper's existing
				// binding for that action.
				if (key.mainKey != 0) keyMapper.mainKeyMapping[key.keyName] = key.mainKey;
				if (key.otherKey != 0) keyMapper.otherKeyMapping[key.keyName] = key.otherKey;
			}
		}
		// Each mapper change rebuilds savedKeys from the mapper and rewrites the file.
		keyMapper.onChanged += () => { settings.OnKeymapChanged(); Save(settings); };
		return settings;
	}

	public static bool LoadFromFile(string path, out Settings settings)
	{
		settings = null;
		// A missing file returns false without logging.
		if (!File.Exists(path))
			return false;
		try
		{
			using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
			{
				// Reads into a new instance and hands it out only after Read finishes, so a
				// truncated or wrong-version file never yields half-read settings.
				Settings read = new Settings();
				read.Read(reader);
				settings = read;
			}
			return true;
		}
		catch (Exception e)
		{
			// Any read error, version mismatch included, is logged and returned as false.
			Debug.LogError("Could not read settings " + path + ": " + e.Message);
			return false;
		}
	}

	public static void Save(Settings settings)
	{
		if (settings == null)
			return;
		// Stamps the running build number when build settings exist; otherwise the previously read
		// value is kept.
		if (BuildSettings.settings != null)
			settings.lastVersionLoaded = BuildSettings.settings.versionNumber;
		// File.Create replaces the whole file; exceptions here are not caught.
		using (BinaryWriter writer = new BinaryWriter(File.Create(gc.system.appDataPath + "settings.dat")))
			settings.Write(writer);
	}

	public SettingsInfo GetSettings()
	{
		// validResolutions offers only the current screen size, e.g. "1920x1080".
		return new SettingsInfo() {
			masterVolume = masterVolume, musicVolume = musicVolume, ambienceVolume = ambienceVolume,
			soundEffectVolume = soundEffectVolume, offFocusVolume = offFocusVolume, targetFPS = targetFPS,
			validResolutions = new string[] { Screen.width + "x" + Screen.height }, displayModes = displayModes,
			vsyncModes = vsyncModes, detailModes = QualitySettings.names,
			currentVsync = currentVsync, currentDetail = currentDetail, currentResolution = currentResolution,
			currentDisplayMode = currentDisplayMode, gameZoom = gameZoom, uiZoom = uiZoom, AA = AA, AO = AO,
			reverseToolbar = reverseToolbar, disableShake = disableShake, toolbarInInventory = toolbarInInventory
		};
	}

	public void SetSettings(SettingsInfo info)
	{
		masterVolume = info.masterVolume; musicVolume = info.musicVolume; ambienceVolume = info.ambienceVolume;
		soundEffectVolume = info.soundEffectVolume; offFocusVolume = info.offFocusVolume; targetFPS = info.targetFPS;
		currentVsync = info.currentVsync; currentDetail = info.currentDetail; currentResolution = info.currentResolution;
		currentDisplayMode = info.currentDisplayMode; gameZoom = info.gameZoom; uiZoom = info.uiZoom; AA = info.AA; AO = info.AO;
		reverseToolbar = info.reverseToolbar; disableShake = info.disableShake; toolbarInInventory = info.toolbarInInventory;
		// Applies immediately but does not call Save.
		Apply();
	}

	public void Apply()
	{
		Application.targetFrameRate = targetFPS;
		// Quality changes only when currentDetail equals one of QualitySettings.names; otherwise
		// the level is left alone.
		int detail = Array.IndexOf(QualitySettings.names, currentDetail);
		if (detail >= 0)
			QualitySettings.SetQualityLevel(detail, true);
		if (EGame.i != null && EGame.i.music != null)
			EGame.i.music.maxVolume = 0.3f * masterVolume / 100f * musicVolume / 100f;
		if (EGame.i != null && EGame.i.ambience != null)
			EGame.i.ambience.maxVolume = 0.3f * masterVolume / 100f * ambienceVolume / 100f;
	}

	// the key mapper's keys, as saved
	public void OnKeymapChanged()
	{
		// Rebuilt from scratch: first every main binding with its alternate (None when absent),
		// then actions bound only to an alternate key.
		savedKeys.Clear();
		foreach (KeyValuePair<string, KeyCode> main in keyMapper.mainKeyMapping)
		{
			KeyCode other;
			keyMapper.otherKeyMapping.TryGetValue(main.Key, out other);
			savedKeys.Add(new KeyConfigSave() { keyName = main.Key, mainKey = main.Value, otherKey = other });
		}
		foreach (KeyValuePair<string, KeyCode> other in keyMapper.otherKeyMapping)
			if (!keyMapper.mainKeyMapping.ContainsKey(other.Key))
				savedKeys.Add(new KeyConfigSave() { keyName = other.Key, otherKey = other.Value });
	}

	public void ResetKeys()
	{
		// Alternates are cleared too, so a reset leaves only the default main keys.
		keyMapper.mainKeyMapping.Clear();
		keyMapper.otherKeyMapping.Clear();
		foreach (KeyValuePair<string, KeyCode> key in defaultKeys)
			keyMapper.mainKeyMapping[key.Key] = key.Value;
		OnKeymapChanged();
		// Writes the default keys to disk right after the reset.
		Save(this);
	}

	private void Write(BinaryWriter w)
	{
		// The field order here defines the file format; Read mirrors it line for line.
		w.Write(fileVersion);
		w.Write(masterVolume); w.Write(musicVolume); w.Write(ambienceVolume); w.Write(soundEffectVolume); w.Write(offFocusVolume);
		// Null strings are written as empty because BinaryWriter.Write(string) throws on null.
		w.Write(targetFPS); w.Write(currentResolution ?? ""); w.Write(currentDisplayMode ?? ""); w.Write(currentVsync ?? ""); w.Write(currentDetail ?? "");
		w.Write(gameZoom); w.Write(uiZoom); w.Write(AA); w.Write(AO);
		w.Write(reverseToolbar); w.Write(disableShake); w.Write(toolbarInInventory);
		// Lists are written as an int count followed by their entries; key codes are stored as
		// ints.
		w.Write(savedKeys.Count);
		foreach (KeyConfigSave key in savedKeys) { w.Write(key.keyName); w.Write((int)key.mainKey); w.Write((int)key.otherKey); }
		w.Write(password ?? ""); w.Write(port); w.Write(maxPlayers); w.Write(nosave);
		w.Write(adminList.Count);
		foreach (string admin in adminList) w.Write(admin);
		w.Write(serverSaves.Count);
		foreach (ServerSave server in serverSaves) { w.Write(server.nickname ?? ""); w.Write(server.address ?? ""); }
		w.Write(lastVersionLoaded);
	}

	private void Read(BinaryReader r)
	{
		// Checked before any field is read; a mismatch ends in LoadFromFile's catch.
		if (r.ReadInt32() != fileVersion)
			throw new IOException("unknown settings version");
		masterVolume = r.ReadInt32(); musicVolume = r.ReadInt32(); ambienceVolume = r.ReadInt32(); soundEffectVolume = r.ReadInt32(); offFocusVolume = r.ReadInt32();
		targetFPS = r.ReadInt32(); currentResolution = r.ReadString(); currentDisplayMode = r.ReadString(); currentVsync = r.ReadString(); currentDetail = r.ReadString();
		gameZoom = r.ReadInt32(); uiZoom = r.ReadInt32(); AA = r.ReadBoolean(); AO = r.ReadBoolean();
		reverseToolbar = r.ReadBoolean(); disableShake = r.ReadBoolean(); toolbarInInventory = r.ReadBoolean();
		// Appends to the lists. LoadFromFile calls Read only on a new instance, so they start
		// empty.
		for (int i = r.ReadInt32(); i > 0; i--)
			savedKeys.Add(new KeyConfigSave() { keyName = r.ReadString(), mainKey = (KeyCode)r.ReadInt32(), otherKey = (KeyCode)r.ReadInt32() });
		password = r.ReadString(); port = r.ReadInt32(); maxPlayers = r.ReadInt32(); nosave = r.ReadBoolean();
		for (int i = r.ReadInt32(); i > 0; i--)
			adminList.Add(r.ReadString());
		for (int i = r.ReadInt32(); i > 0; i--)
			serverSaves.Add(new ServerSave() { nickname = r.ReadString(), address = r.ReadString() });
		lastVersionLoaded = r.ReadInt32();
	}
}
