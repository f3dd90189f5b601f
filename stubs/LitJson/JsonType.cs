// Stand-in for LitJson's JsonType (what kind of value a JsonData holds); small working replacement.
namespace LitJson
{
	public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }
}
