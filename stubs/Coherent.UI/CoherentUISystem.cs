// Stand-in for Coherent UI's CoherentUISystem (the component that runs the renderer): nothing to run.
using UnityEngine;

public class CoherentUISystem : MonoBehaviour
{
}
