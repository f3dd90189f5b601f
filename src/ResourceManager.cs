/*
 * A Unity component whose Start and Update hooks are empty.
 */
using UnityEngine;

public class ResourceManager : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
    }
}
