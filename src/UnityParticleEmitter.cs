/*
 * Plain data holder pairing three name and path strings with a list of emitter GameObjects.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnityParticleEmitter
{
    public string uniqueName;
    public string placeableNameTag;
    public string unityParticleEmitterPath;
    public List<GameObject> emitters = new List<GameObject>();
}
