// Stand-in for Unity's UnityEngine.AssetBundle: there are no bundles to read, so one holds nothing
// (the game then loads through Resources).
namespace UnityEngine
{
	public class AssetBundle : Object
	{
		public static AssetBundle CreateFromFile(string path) { return new AssetBundle { name = System.IO.Path.GetFileNameWithoutExtension(path) }; }

		public Object LoadAsset(string name) { return null; }
		public Object[] LoadAllAssets() { return new Object[0]; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
