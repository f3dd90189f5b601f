/*
 * Loads every asset bundle file from a folder under the game's data path in a coroutine, then
 * serves typed asset lookups from those bundles and falls back to Resources when a path names no
 * loaded bundle. The constructor's callback runs only after all bundles are in the dictionary, so
 * Load and LoadAll should not be relied on before it fires.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

public class ContentManager
{
    Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();
    
	public ContentManager(onCallback callback)
    {
        gc.system.StartCoroutine(LoadAssets(callback));
    }

    IEnumerator LoadAssets(onCallback callback)
    {
        //load all game resource bundles
        string path = Application.dataPath + f.S.A.jn(-1639526318);
        string[] files = System.IO.Directory.GetFiles(path);
        foreach (string file in files)
        {
            if (!file.ToLower().EndsWith(f.S.A.jn(-1639526331)))
                continue;

            // The key is the file name after the last backslash with the extension text removed;
            // Add throws if two files give the same key.
            string assetName = file.Substring(file.LastIndexOf('\\') + 1).Replace(f.S.A.jn(-1639526331), string.Empty);
            AssetBundle bundle = AssetBundle.CreateFromFile(file);
            // Yielding once per bundle spreads the loading over several frames.
            yield return 0;
            Debug.Log(f.S.A.jn(-1639526328) + assetName + f.S.A.jn(-1639529378) + file + f.S.A.jn(-1639529401));
            assetBundles.Add(assetName, bundle);
        }

        System.GC.Collect();
        yield return 0;
        callback.Invoke();
    }

    public void Quit()
    {
        List<AssetBundle> bundles = new List<AssetBundle>(assetBundles.Values);
        for (int i = 0; i < bundles.Count; i++)
        {
            bundles[i].Unload(true);
            UnityEngine.Object.Destroy(bundles[i]);
        }
    }

    public T Load<T>(string file) where T : UnityEngine.Object
    {
        if (file == string.Empty || file == null)
        {
            Debug.LogError(
                f.S.A.jn(-1639526214) + typeof(T)
            );
            return (T)((object)null);
        }

        // Paths need two slashes to reach a bundle: for "a/b/c/d", idx1 is 1 and idx2 is 3, so the
        // bundle key joins "a" and "b" and the asset name becomes "c~d".
        int idx1 = file.IndexOf('/');
        int idx2 = file.IndexOf('/', idx1 + 1);
        if (idx1 == -1 || idx2 == -1)
            return (T)Resources.Load(file, typeof(T));

        string bundleName = file.Substring(0, idx1) + f.S.A.jn(-1639526270) + file.Substring(idx1 + 1, idx2 - idx1 - 1);
        string assetName = file.Substring(idx2 + 1).Replace('/', '~');
        AssetBundle bundle = null;
        if (!assetBundles.TryGetValue(bundleName, out bundle))
            return (T)Resources.Load(file, typeof(T));

        // assetName holds no '/' after the replace, so IndexOf gives -1 and assetPath equals
        // assetName; it is empty only for a path ending at its second slash, such as "a/b/".
        string assetPath = assetName.Substring(assetName.IndexOf('/') + 1).Replace('/', '~');
        if(assetPath == string.Empty)
        {
            Debug.LogError(f.S.A.jn(-1639526262) + file);
            return (T)((object)null);
        }

        return (T)bundle.LoadAsset(
                assetPath
            );
    }

    public UnityEngine.Object[] LoadAll(string path)
    {
        // LoadAll keys bundles by the whole path with every '/' turned into '_'.
        string bundleName = path.Replace('/', '_');

        AssetBundle bundle = null;
        if (!assetBundles.TryGetValue(bundleName, out bundle))
            return Resources.LoadAll(path);

        return bundle.LoadAllAssets();
    }
}
