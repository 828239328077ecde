/*
 * Marker component holding only a persistentChildren flag set in the Inspector.
 */
using UnityEngine;

namespace Quavinix {
public class SceneAnchor : MonoBehaviour
{
	public bool persistentChildren;
}
}
