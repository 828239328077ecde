using UnityEngine;
using Quavinix.MatchThreeGame;

/// <summary>
/// Global-namespace component; code inside Quavinix.MatchThreeGame resolves CarpetSwapAction to the
/// pooled action class instead.
/// </summary>
public class CarpetSwapAction : MonoBehaviour
{
	public CarpetSwapAction ()
	{
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
