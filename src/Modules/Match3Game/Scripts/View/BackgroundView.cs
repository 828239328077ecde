/*
 * Serialized anchor objects on a background prefab for placing win and lose elements.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
	public class BackgroundView : MonoBehaviour 
	{
        public GameObject WinCameraAnchor;
        public GameObject WinDialogAnchor;
        public GameObject WinHugoAnchor;
        public GameObject LoseHugoAnchor;
	}
}
