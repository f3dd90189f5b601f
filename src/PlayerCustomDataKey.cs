/// <summary>
/// Groups three public string constants under one class for use by other code.
/// </summary>
public class PlayerCustomDataKey {

    public const string CURRENT_TUTORIAL = "crnttut";
    public const string TUTORIAL_BIND = "prgtut";
    public const string ADMIN_EDIT = "adminedit";
}
