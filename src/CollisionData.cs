/// <summary>
/// Contract with two methods: one returns an int of collision data, the other reports whether the
/// object is a platform.
/// </summary>
public interface CollisionData
{
	int GetCollisionData();

	bool IsPlatform();
}
