// Stand-in for the ClockStone Audio Toolkit (AudioController, AudioObject, AudioItem, AudioCategory,
// SingletonMonoBehaviour): nothing is heard. It logs what it is asked to play, keeps the categories, their items and
// volumes (so they can be read back) on the controller (AudioController.Instance, as ClockStone's static calls do),
// and a played sound is an AudioObject that is gone once its (zero) length is over.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    static T s_instance;

    // the one in the scene; the scene of the built game holds one, so one is made here if none was placed
    public static T Instance
    {
        get
        {
            if (s_instance == null) s_instance = FindObjectOfType<T>();
            if (s_instance == null)
            {
                GameObject go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<T>();
            }
            return s_instance;
        }
    }
}

[System.Serializable]
public class AudioItem
{
    public string Name;

    // the controller's category that holds this item
    public AudioCategory category { get { return AudioController.CategoryOf(this); } }
}

public class AudioCategory
{
    public string Name;
    public float Volume = 1f;
    public List<AudioItem> AudioItems = new List<AudioItem>();
}

public class AudioObject : MonoBehaviour
{
    // the stand-in's clips have no length
    public float timeUntilEnd { get { return 0f; } }

    private void Update()
    {
        if (timeUntilEnd <= 0f) Destroy(gameObject);
    }
}

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    readonly Dictionary<string, AudioCategory> _categories = new Dictionary<string, AudioCategory>();

    public static AudioObject Play(string audioID)
    {
        return PlayInternal(audioID, 1f, "Play");
    }

    public static AudioObject PlayMusic(string audioID, float volume = 1f, float delay = 0f, float startTime = 0f)
    {
        return PlayInternal(audioID, volume, "PlayMusic");
    }

    static AudioObject PlayInternal(string audioID, float volume, string what)
    {
        AudioItem item = GetAudioItem(audioID);
        AudioCategory category = item != null ? item.category : null;
        Debug.Log("[AudioController] " + what + ": " + audioID + " at volume " + volume * (category != null ? category.Volume : 1f));
        GameObject go = new GameObject("AudioObject:" + audioID);
        return go.AddComponent<AudioObject>();
    }

    // a category named is made if the controller had none of that name
    public static AudioCategory GetCategory(string name)
    {
        Dictionary<string, AudioCategory> categories = Instance._categories;
        AudioCategory category;
        if (!categories.TryGetValue(name, out category))
        {
            category = new AudioCategory { Name = name };
            categories[name] = category;
        }
        return category;
    }

    public static void SetCategoryVolume(string name, float volume)
    {
        Debug.Log("[AudioController] SetCategoryVolume: " + name + " = " + volume);
        GetCategory(name).Volume = volume;
    }

    public static float GetCategoryVolume(string name)
    {
        return GetCategory(name).Volume;
    }

    public static AudioItem GetAudioItem(string audioID)
    {
        return Instance._categories.Values.SelectMany(c => c.AudioItems).FirstOrDefault(i => i.Name == audioID);
    }

    public static void AddToCategory(AudioCategory category, AudioItem audioItem)
    {
        AudioCategory previous = audioItem.category;
        if (previous != null) previous.AudioItems.Remove(audioItem);
        category.AudioItems.Add(audioItem);
    }

    internal static AudioCategory CategoryOf(AudioItem audioItem)
    {
        return Instance._categories.Values.FirstOrDefault(c => c.AudioItems.Contains(audioItem));
    }
}
