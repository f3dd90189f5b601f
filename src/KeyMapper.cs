using UnityEngine;
using System.Collections.Generic;
using XInputDotNetPure;
using LitJson;

/// <summary>
/// Maps actions to keys, making controlling the game easier to configure and change.
/// </summary>
public class KeyMapper
{
    /// <summary>
    /// Edge checks compare these two states. Update copies current into last, so currentGamePad
    /// must be refreshed after Update each frame for a press or release to show for exactly one
    /// frame.
    /// </summary>
    public GamePadState lastGamePad;
    public GamePadState currentGamePad;

    private float leftVibrate;
    private float rightVibrate;    
    private Timer vibrateTimer = new Timer(0);

    /// <summary>
    /// Each action can have two keyboard bindings and either one triggers it. An action with no
    /// entry in any dictionary never matches.
    /// </summary>
    public Dictionary<string, KeyCode> mainKeyMapping = new Dictionary<string, KeyCode>();
    public Dictionary<string, KeyCode> otherKeyMapping = new Dictionary<string, KeyCode>();
    public Dictionary<string, ControllerButtons> controllerMapping = new Dictionary<string, ControllerButtons>();

    /// <summary>
    /// Simplify boiler code triggering events
    /// </summary>
    public delegate void onCallback(); //A delegate simply defines the method signiture
    /// <summary>
    /// Raised after every Define call, even when the new key equals the old one.
    /// </summary>
    public event onCallback onChanged;

    public void CaptureKey(KeyCode keyCode)
    {
        // Dropped when no UIManager.v exists.
        if (UIManager.v != null)
            UIManager.v.TriggerEvent("CaptureKey", keyCode.ToString());
    }


    /// <summary>
    /// Register event delegates to the UI
    /// </summary>
    public static void Bind()
    {
        UIManager.RegisterEvent("GET_SAVED_KEYS_KEYMAPPER", () =>
        {
            // Returns an empty array rather than null while the game or its settings are not
            // ready.
            if (EGame.i == null || EGame.i.getSettings() == null)
                return new KeyConfigInfo[0];

            EGame.i.getSettings().OnKeymapChanged();

            var keys = EGame.i.getSettings().savedKeys;

            // Key codes are sent to the UI as their names. SET_SAVED_KEY_KEYMAPPER parses them
            // back.
            var convert = new KeyConfigInfo[keys.Count];
            for (int i = 0; i < keys.Count; i++)
                convert[i] = new KeyConfigInfo()
                {
                    keyName = keys[i].keyName,
                    mainKey = keys[i].mainKey + "",
                    otherKey = keys[i].otherKey + "",
                };

            return convert;
        });

        UIManager.RegisterEvent("SET_SAVED_KEY_KEYMAPPER", (string keyName, bool isMain, string keyCodeName) =>
        {
            // If the name cannot be parsed, the error is logged and the binding is still set, to
            // KeyCode.A.
            KeyCode keyCode = KeyCode.A;

            try
            {
                // Case is ignored, so "space" and "Space" give the same key.
                keyCode = (KeyCode)System.Enum.Parse(typeof(KeyCode), keyCodeName, true);
            }
            catch
            {
                Debug.LogError("Invalid key code passed from UI");
            }
            if (isMain)
                EGame.i.keyMapper.DefineMainKey(keyName, keyCode);
            else
                EGame.i.keyMapper.DefineOtherKey(keyName, keyCode);
        });

        UIManager.RegisterEvent("RESET_KEYS_KEYMAPPER", () =>
        {
            EGame.i.getSettings().ResetKeys();            
            return true;
        });
    }


    public void Update ()
    {
        // Call once per frame before currentGamePad is refreshed. Calling it twice without a
        // refresh makes both states equal and hides every press and release.
        lastGamePad = currentGamePad;
    }


    /// <summary>
    /// Only records the request: the duration restarts vibrateTimer and the two motor strengths are
    /// stored.
    /// </summary>
    public void VibrateController(float time, float left, float right)
    {
        vibrateTimer.set(time);
        leftVibrate = left;
        rightVibrate = right;
    }

    #region Define and Get Controls
    /// <summary>
    /// Allows you to set the control for an action
    /// </summary>
    /// <param name="map">Name of the action. Map by constants located /// in this class</param>
    /// <param name="key">The keycode you would like to set mapping to</param>
    public void DefineMainKey(string map, KeyCode key)
    {
        mainKeyMapping[map] = key;
        if (onChanged != null) onChanged();
    }
    /// <summary>
    /// Allows you to set the control for an action
    /// </summary>
    /// <param name="map">Name of the action. Map by constants located /// in this class</param>
    /// <param name="key">The keycode you would like to set mapping to</param>
    public void DefineOtherKey(string map, KeyCode key)
    {
        otherKeyMapping[map] = key;
        if (onChanged != null) onChanged();
    }
    /// <summary>
    /// Allows you to set the control for an action
    /// </summary>
    /// <param name="map">Name of the action. Map by constants located /// in this class</param>
    /// <param name="key">The keycode you would like to set mapping to</param>
    public void DefineControllerButton(string map, ControllerButtons button)
    {
        controllerMapping[map] = button;
        if (onChanged != null) onChanged();
    }

    /// <summary>
    /// Gets the key mapped to a action as KeyCode
    /// </summary>
    /// <param name="map">Name of the action. Map by constants located /// in this class</param>
    public KeyCode GetMainKey(string map)
    {
        // An unmapped action returns KeyCode 0, which is KeyCode.None.
        KeyCode keyCode = 0;
        if(mainKeyMapping.TryGetValue(map, out keyCode))
            return keyCode;     
        return keyCode;
    }

    /// <summary>
    /// Main bindings are searched first, so a key bound in both sets reports the main one. If
    /// several actions share a key, dictionary enumeration order decides which name comes back.
    /// </summary>
    public bool GetKeyBinding(KeyCode keycode, out string name, out bool isMainKey)
    {
        foreach(var mapping in mainKeyMapping)
        {
            if(mapping.Value == keycode)
            {
                name = mapping.Key;
                isMainKey = true;
                return true;
            }
        }

        foreach (var mapping in otherKeyMapping)
        {
            if (mapping.Value == keycode)
            {
                name = mapping.Key;
                isMainKey = false;
                return true;
            }
        }

        name = null;
        isMainKey = false;
        return false;
    }
    #endregion

    #region Key Checking
    /// <summary>
    /// Check if an action is has been pressed
    /// </summary>
    /// <param name="map">Name of the action. Map by constants located /// in this class</param>
    /// <returns></returns>
    public bool IsPressed(string map)
    {
        KeyCode mappedKey = KeyCode.A;
        // GetKeyDown is true only in the frame the key goes down. Either keyboard binding counts
        // before the controller is checked.
        if (mainKeyMapping.TryGetValue(map, out mappedKey)
            && Input.GetKeyDown(mappedKey))
            return true;
        if (otherKeyMapping.TryGetValue(map, out mappedKey)
            && Input.GetKeyDown(mappedKey))
            return true;

        if (IsControllerPressed(map) == true)
            return true;
        return false;
    }

    /// <summary>
    /// Check if an action is has been released
    /// </summary>
    /// <param name="map">Name of the action. Map by constants located /// in this class</param>
    /// <returns></returns>
    public bool IsReleased(string map)
    {
        KeyCode mappedKey = KeyCode.A;
        // GetKeyUp is true only in the frame the key comes up.
        if (mainKeyMapping.TryGetValue(map, out mappedKey)
            && Input.GetKeyUp(mappedKey))
            return true;
        if (otherKeyMapping.TryGetValue(map, out mappedKey)
            && Input.GetKeyUp(mappedKey))
            return true;

        if (IsControllerReleased(map) == true)
            return true;
        return false;
    }   

    /// <summary>
    /// Check if an action is being held down or not.
    /// </summary>
    /// <param name="map">Name of the action. Map by constants located /// in this class</param>
    /// <returns></returns>
    public bool IsHeld(string map)
    {
        KeyCode mappedKey = KeyCode.A;
        // GetKey stays true for every frame the key is held.
        if (mainKeyMapping.TryGetValue(map, out mappedKey)
            && Input.GetKey(mappedKey))
            return true;
        if (otherKeyMapping.TryGetValue(map, out mappedKey)
            && Input.GetKey(mappedKey))
            return true;

        if (IsControllerHeld(map) == true)
            return true;
        return false;
    }
    #endregion

    #region Controller
    /// <summary>
    /// Check if a controller state has been pressed
    /// </summary>
    /// <param name="map">The map.</param>
    bool IsControllerPressed(string map)
    {
        //make sure the controller is plugged in
        if (currentGamePad.IsConnected == false || lastGamePad.IsConnected == false)
            return false;

        // A mapped Start button, or any button without a case here, never reports a press.
        ControllerButtons mappedKey;
        if (controllerMapping.TryGetValue(map, out mappedKey))
        {
            //check for button presses
            switch (mappedKey)
            {
                case ControllerButtons.Start:
                    break;
                case ControllerButtons.A:
                    if (currentGamePad.Buttons.A == ButtonState.Pressed) if (lastGamePad.Buttons.A == ButtonState.Released) return true;
                    break;             
                case ControllerButtons.LeftTrigger:
                    // A press is the trigger crossing 0.1 upward, for example 0.05 then 0.4. A
                    // previous value of exactly 0.1 counts as neither below nor above.
                    if (currentGamePad.Triggers.Left > 0.1f) if (lastGamePad.Triggers.Left < 0.1f) return true;
                    break;
                case ControllerButtons.RightTrigger:
                    if (currentGamePad.Triggers.Right > 0.1f) if (lastGamePad.Triggers.Right < 0.1f) return true;
                    break;
                case ControllerButtons.LeftThumbButton:
                    if (currentGamePad.Buttons.LeftStick == ButtonState.Pressed) if (lastGamePad.Buttons.LeftStick == ButtonState.Released) return true;
                    break;
                case ControllerButtons.LeftDPad:
                    return (currentGamePad.DPad.Left == ButtonState.Pressed && lastGamePad.DPad.Left == ButtonState.Released);
                case ControllerButtons.RightDPad:
                    return (currentGamePad.DPad.Right == ButtonState.Pressed && lastGamePad.DPad.Right == ButtonState.Released);
                case ControllerButtons.Back:
                    return (currentGamePad.Buttons.Back == ButtonState.Pressed && lastGamePad.Buttons.Back == ButtonState.Released);
            }
        }

        return false;
    }
    /// <summary>
    /// Check if a controller state has been released
    /// </summary>
    /// <param name="map">The map.</param>
    bool IsControllerReleased(string map)
    {
        //make sure the controller is plugged in
        if (currentGamePad.IsConnected == false || lastGamePad.IsConnected == false)
            return false;

        ControllerButtons mappedKey;
        if (controllerMapping.TryGetValue(map, out mappedKey))
        {
            //check if controller things were released
            switch (mappedKey)
            {
                // A mapped B, X or Y button never reports a release.
                case ControllerButtons.B:
                    break;
                case ControllerButtons.X:
                    break;
                case ControllerButtons.Y:
                    break;
                case ControllerButtons.A:
                    return (currentGamePad.Buttons.A == ButtonState.Released && lastGamePad.Buttons.A == ButtonState.Pressed);
                case ControllerButtons.LeftTrigger:
                    // A release is the trigger crossing 0.1 downward, for example 0.4 then 0.05.
                    return (currentGamePad.Triggers.Left < 0.1f && lastGamePad.Triggers.Left > 0.1f);
                case ControllerButtons.RightTrigger:
                    return (currentGamePad.Triggers.Right < 0.1f && lastGamePad.Triggers.Right > 0.1f);
                case ControllerButtons.LeftThumbButton:
                    return (currentGamePad.Buttons.LeftStick == ButtonState.Released && lastGamePad.Buttons.LeftStick == ButtonState.Pressed);
                case ControllerButtons.LeftBumper:
                    return (currentGamePad.Buttons.LeftShoulder == ButtonState.Released && lastGamePad.Buttons.LeftShoulder == ButtonState.Pressed);
                case ControllerButtons.RightBumper:
                    return (currentGamePad.Buttons.RightShoulder == ButtonState.Released && lastGamePad.Buttons.RightShoulder == ButtonState.Pressed);
                case ControllerButtons.LeftDPad:
                    return (currentGamePad.DPad.Left == ButtonState.Released && lastGamePad.DPad.Left == ButtonState.Pressed);
                case ControllerButtons.RightDPad:
                    return (currentGamePad.DPad.Right == ButtonState.Released && lastGamePad.DPad.Right == ButtonState.Pressed);
                case ControllerButtons.Back:
                    return (currentGamePad.Buttons.Back == ButtonState.Released && lastGamePad.Buttons.Back == ButtonState.Pressed);
                // This case ignores lastGamePad, so it is true every frame the stick's Y is below
                // -0.33. For example, -0.5 is true and -0.2 is false.
                case ControllerButtons.DownLThumb:
                    if (Mathf.Abs(currentGamePad.ThumbSticks.Left.Y) < 0.33f) return false;
                        return (currentGamePad.ThumbSticks.Left.Y < 0);
            }
        }
        return false;
    }

    /// <summary>
    /// Check if a controller state is held down
    /// </summary>
    /// <param name="map">The map.</param>
    bool IsControllerHeld(string map)
    {
        //make sure the controller is plugged in
        if (currentGamePad.IsConnected == false)
            return false;

        ControllerButtons mappedKey;
        if (controllerMapping.TryGetValue(map, out mappedKey))
        {
            //check for keys held down
            switch (mappedKey)
            {
                // Stick axes use a 0.33 dead zone on magnitude, and the sign picks the direction.
                // For example, X = -0.4 holds left, and X = 0.2 holds neither side.
                case ControllerButtons.LeftLThumb:
                    if (Mathf.Abs(currentGamePad.ThumbSticks.Left.X) < 0.33f) return false;
                        return (currentGamePad.ThumbSticks.Left.X < 0);
                case ControllerButtons.RightLThumb:
                        if (Mathf.Abs(currentGamePad.ThumbSticks.Left.X) < 0.33f) return false;
                        return (currentGamePad.ThumbSticks.Left.X > 0);
                case ControllerButtons.DownLThumb:
                    if (Mathf.Abs(currentGamePad.ThumbSticks.Left.Y) < 0.33f) return false;
                        return (currentGamePad.ThumbSticks.Left.Y < 0);                
                case ControllerButtons.A:
                    return (currentGamePad.Buttons.A == ButtonState.Pressed);
                case ControllerButtons.LeftTrigger:
                    return (currentGamePad.Triggers.Left > 0.1f);
                case ControllerButtons.RightTrigger:
                    return (currentGamePad.Triggers.Right > 0.1f);
                case ControllerButtons.LeftThumbButton:
                    return (currentGamePad.Buttons.LeftStick == ButtonState.Pressed);

            }
        }
        return false;
    }
    #endregion
}
