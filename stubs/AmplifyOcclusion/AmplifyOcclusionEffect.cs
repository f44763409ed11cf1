// Stand-in for the Amplify Occlusion Unity asset: the camera effect component (enabled or not; nothing is rendered).
using UnityEngine;

public class AmplifyOcclusionEffect : MonoBehaviour
{
}
