using UnityEngine;

//Stores common event names to play audio with 
// and brokers playback of them
public class GenericAudioPlayer : MonoBehaviour
{
	public const string SFX_EVENT_PREFIX = "SFX_";

    public const string SFX_EVENT_SUFFIX_UI_SHOW = "_Show";
    public const string SFX_EVENT_UI_GENERIC_CONFIRM = "SFX_ui_generic_confirmation";
    public const string SFX_EVENT_UI_GENERIC_X_TO_CLOSE = "SFX_ui_generic_x_to_close";
    public const string SFX_EVENT_BOMB_LINEAR_GENERIC = "SFX_bomb_linear_generic";
    public const string SFX_EVENT_BOMB_RADIAL = "SFX_bomb_radial";
    public const string SFX_EVENT_BOMB_RAINBOW = "SFX_bomb_rainbow";
    public const string SFX_EVENT_BOMB_LINEAR_LINEAR = "SFX_bomb_linear_to_linear";
    public const string SFX_EVENT_BOMB_LINEAR_RADIAL = "SFX_bomb_linear_to_radial";
    public const string SFX_EVENT_BOMB_RADIAL_RADIAL = "SFX_bomb_radial_to_radial";
    public const string SFX_EVENT_BOMB_RAINBOW_MERGE_GENERIC = "SFX_bomb_rainbow_merge_generic";
    public const string SFX_EVENT_BOMB_RAINBOW_RAINBOW = "SFX_bomb_rainbow_to_rainbow";
    public const string SFX_EVENT_BOMB_FINALE = "SFX_bomb_finale";


	private static GenericAudioPlayer Instance;
	public string[] bundlesWithGenericAudio;
	
	private void Awake()
	{
		// The most recently awakened instance wins; PlaySFX calls made before any Awake are
		// ignored.
		Instance = this;
	}

	/// <summary>
	/// Event names must match asset names in the listed bundles exactly.
	/// </summary>
	public static void PlaySFX(string argsSFXEventName)
	{
		if(Instance != null)
		{	
			Instance.PlaySFX_Internal(argsSFXEventName);
		}
		else
		{
			//Function called but instance not found
			//this can occur when a play handler calls
			// a sound to be played that is a common sound
			// that doesn't exist in the local audio context
		}
	}

	private void PlaySFX_Internal(string argsSFXEventName)
	{
		UnityEngine.AudioClip foundClip = null;
		
		// Bundles are searched in array order, and the first one that is loaded and contains the
		// clip is used. Bundles that are not loaded are skipped, not loaded.
		for(int i = 0;i < bundlesWithGenericAudio.Length;++i)
		{
			if(Quavinix.BaseManager<Quavinix.AssetManager>.Instance.IsBundleLoaded(bundlesWithGenericAudio[i]) && 
				Quavinix.AssetManager.DoesBundleContainAsset(bundlesWithGenericAudio[i], argsSFXEventName))
			{
				foundClip = Quavinix.AssetManager.LoadAsset<UnityEngine.AudioClip>(bundlesWithGenericAudio[i],argsSFXEventName);
				break;
			}
		}
		
		// No sound plays and nothing is logged when no bundle has the clip.
		if(foundClip != null)
		{
			SingletonMonoBehaviour<AudioController>.Instance.PlayOneShotOnGlobalAudio(foundClip, false);
		}
	}
}
