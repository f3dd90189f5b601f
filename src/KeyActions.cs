/*
 * Defines the string names of input actions as constants, the kind of names a key-mapping lookup
 * can take to find a binding. Two static arrays also group the numbered action and toolbar names
 * for code that walks them by index.
 */
using UnityEngine;

public class KeyActions
{
    /// <summary>
    /// The order runs from Action_4 down to Action_1, with Action_Pet placed between Action_2 and
    /// Action_1. Index 0 is therefore Action_4, not Action_1.
    /// </summary>
    public static string[] ActionKeys = {
        "Action_4",
        "Action_3",
        "Action_2",
        "Action_Pet",
        "Action_1"
    };

    /// <summary>
    /// The slots are listed in reverse, so index i holds slot 8 - i. For example, index 0 is
    /// TOOLBAR_8 and index 7 is TOOLBAR_1.
    /// </summary>
    public static string[] ToolbarKeys = {
        "TOOLBAR_8",
        "TOOLBAR_7",
        "TOOLBAR_6",
        "TOOLBAR_5",
        "TOOLBAR_4",
        "TOOLBAR_3",
        "TOOLBAR_2",
        "TOOLBAR_1"
    };

    public const string MOVE_UP = "Move_Up";
    public const string MOVE_DOWN = "Move_Down";
    public const string MOVE_LEFT = "Move_Left";
    public const string MOVE_RIGHT = "Move_Right";

    public const string JUMP_JETPACK = "Jump_Jetpack";
    public const string PLATFORM_DROP = "Platform_Drop";

    /// <summary>
    /// A single action name covers both reloading and changing tool mode.
    /// </summary>
    public const string TOOL_RELOAD_MODE = "Tool_Reload-Change_Mode";
    public const string PLACEABLE_REMOVE = "Placeable_Remove";
    /// <summary>
    /// The string differs from the constant's name. Search by the string value when tracing where
    /// this action is bound.
    /// </summary>
    public const string TRIGGER_PLACEBLE = "Trigger_Ocuppying";

    public const string ZOOM_OUT = "Zoom_Out";
    public const string ZOOM_IN = "Zoom_In";

    public const string MAIN_TRIGGER = "Main_Trigger";
    public const string ALTERNATE_TRIGGER = "Alternate_Trigger";

    public const string OPEN_INVENTORY = "Open_Inventory";
    public const string OPEN_CHARACTER_PANEL = "Open_Character_Panel";
    public const string OPEN_CODEX = "Open_Codex";
    /// <summary>
    /// The constant is named for enhancements, but its string is "Open_Knowledges". The string is
    /// what gets stored and looked up.
    /// </summary>
    public const string OPEN_ENHANCEMENTS = "Open_Knowledges";
    public const string OPEN_CRAFT = "Open_Craft";
    public const string OPEN_OPTIONS = "Open_Options";
    public const string OPEN_MAP = "Open_Map";
    public const string OPEN_TASK_LOG = "Open_Task_Log";
    public const string OPEN_UPGRADES = "Open_Upgrades";

    public const string CLOSE_ALL_WINDOWS = "Close_All_Windows";
    public const string CONTROLLER_GUIDE = "Controller_Guide";

    public const string ACTION_1 = "Action_1";
    public const string ACTION_2 = "Action_2";
    public const string ACTION_3 = "Action_3";
    public const string ACTION_4 = "Action_4";
    public const string ACTION_PET = "Action_Pet";

    public const string TOOLBAR_1 = "TOOLBAR_1";
    public const string TOOLBAR_2 = "TOOLBAR_2";
    public const string TOOLBAR_3 = "TOOLBAR_3";
    public const string TOOLBAR_4 = "TOOLBAR_4";
    public const string TOOLBAR_5 = "TOOLBAR_5";
    public const string TOOLBAR_6 = "TOOLBAR_6";
    public const string TOOLBAR_7 = "TOOLBAR_7";
    public const string TOOLBAR_8 = "TOOLBAR_8";
    public const string TOOLBAR_SHIFT_LEFT = "Toolbar_Shift_Left";
    public const string TOOLBAR_SHIFT_RIGHT = "Toolbar_Shift_Right";

    public const string PIOS_MODE = "PIOS_Mode";
    public const string COMMAND_CENTER_MODE = "Command_Center_Mode";

    public const string HIDE_UI = "Hide_UI";

    // actions no default key is bound to, and the mouse wheel axis that steps the toolbar
    public const string buildMenu = "Build_Menu";
    public const string examine = "Examine";
    /// <summary>
    /// "Mouse ScrollWheel" is the name of Unity's default Input Manager axis for the mouse wheel,
    /// read as an axis rather than as a key.
    /// </summary>
    public const string toolbarScrollAxis = "Mouse ScrollWheel";
}
