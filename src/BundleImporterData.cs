/*
 * Asset that holds a list of bundle name strings.
 */
using UnityEngine;

using System.Collections.Generic;

public class BundleImporterData : ScriptableObject 
{
    public List<string> bundles;

}
