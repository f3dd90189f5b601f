/// <summary>
/// A struct: assigning one copies it, and its unset strings are null.
/// </summary>
public struct LorePage
{
    public string title;
    public string body;
}
