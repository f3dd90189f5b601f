/// <summary>
/// Generic delegate that takes any number of object arguments and returns an object.
/// </summary>
public delegate object ObjectActivator<T>(params object[] args);
