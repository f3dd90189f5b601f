/*
 * Shows a live count of every loaded UnityEngine.Object, grouped by runtime type name and listed
 * from most to fewest, on each OnGUI call. The full search and sort run again on every GUI event.
 */
using System.Collections.Generic;
using UnityEngine;

public class DetectLeak : MonoBehaviour
{
    void OnGUI()
    {
        Object[] objects = GameObject.FindObjectsOfType(typeof(Object));
        Dictionary<string, int> objectsCount = new Dictionary<string, int>();
        foreach (Object o in objects) {
            string typeName = o.GetType().ToString();

            if (objectsCount.ContainsKey(typeName)) {
                objectsCount[typeName]++;
            }
            else {
                objectsCount[typeName] = 1;
            }
        }

        List<KeyValuePair<string, int>> aList = new List<KeyValuePair<string, int>>(objectsCount);
        // Compares the second pair to the first, which reverses the order so the largest counts
        // come first.
        aList.Sort(
            delegate(KeyValuePair<string, int> firstPair, KeyValuePair<string, int> nextPair) {
                return nextPair.Value.CompareTo(firstPair.Value);
            }
        );

        foreach (KeyValuePair<string, int> pair in aList) {
            GUILayout.Label(pair.Key + " " + pair.Value);
        }
    }
}
