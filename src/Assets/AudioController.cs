/*
 * Plays named sound effects through one shared instance. Each request picks a random clip, volume
 * and pitch from an entry's ranges and plays it on a pooled AudioSource. The static PlayAudio
 * overloads resolve a string id to an entry by comparing hash codes that Start computes, so id
 * lookups only work after Start has run. Each play arms the entry's refire timer. A request made
 * while that timer runs is queued instead of played. Update counts the timer down in unscaled time
 * and plays the queued request once when it expires. Suppression or a zero master volume drops
 * requests outright.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioController : MonoBehaviour
{
    /* Public */
    public float m_MasterVolume;
    public List<AudioEntry> m_Entries; // Manually set


    /* Private */
    // Singleton
    private static AudioController s_Shared;

    // Audio
    private List<AudioSource> m_Sources;

    // Un-pausable
    private bool m_Suppressed;
    


    /// <summary>
    /// Keeps the first instance as the shared one. A later duplicate destroys only this component,
    /// not its GameObject.
    /// </summary>
    public void Awake()
    {
        if(s_Shared != null)
        {
            Destroy(this);
            return;
        }
        s_Shared = this;
    }

    public void Start()
    {
        // Falls back to 0.5 when no volume has been saved under that key.
        m_MasterVolume = PlayerPrefs.GetFloat(GameController.c_PrefSoundVolume, 0.5f);
        m_Sources = new List<AudioSource>();

        for (int i = 0; i < m_Entries.Count; i++)
        {
            AudioEntry ae = m_Entries[i];
            // Each entry's hash is cached so FindEntry compares ints. If two ids share a hash, the
            // earlier entry in the list wins.
            ae.m_IDHash = ae.m_ID.GetHashCode();
        }
    }

    public void Update()
    {
        foreach (AudioEntry ae in m_Entries)
        {
            // Bound refire properly
            if(ae.m_RefireTimer > 0.0f)
            {
                ae.m_RefireTimer -= Time.unscaledDeltaTime;
                // A queued play fires only on the frame the timer crosses zero while timeScale is
                // above zero. It plays at the main camera position, not at the position of the
                // original request.
                if (ae.m_RefireTimer <= 0.0f && ae.m_RefireQueued && Time.timeScale > 0.0f)
                {
                    ae.m_RefireQueued = false;
                    PlayAudio(ae, Camera.main.transform.position);
                }
            }
        }
    }

    /// <summary>
    /// Returns null for a null id or an unmatched hash, and logs the miss in the second case.
    /// PlayAudio treats a null entry as nothing to play.
    /// </summary>
    public AudioEntry FindEntry(string id)
    {
        if (id == null)
        {
            return null;
        }

        int hash = id.GetHashCode();
        for (int i = 0; i < m_Entries.Count; i++)
        {
            if(m_Entries[i].m_IDHash == hash)
            {
                return m_Entries[i];
            }
        }

        Debug.Log("Missing Audio for: " + id);
        return null;
    }

    /// <summary>
    /// Reuses the first pooled source that is not playing and skips destroyed ones. Otherwise it
    /// instantiates the prefab under this object at the local origin and pools it. The pool grows
    /// to the peak number of overlapping sounds and nothing here removes from it.
    /// </summary>
    private AudioSource GetFreshSource()
    {
        // See if there is an existing unused source we can use
        for (int i = 0; i < m_Sources.Count; i++)
        {
            AudioSource source = m_Sources[i];
            if(source != null && !source.isPlaying)
            {
                return source;
            }
        }

        // Create a new one if no empty ones are available
        AudioSource newSource = Utils.LoadPrefab<AudioSource>(
            "Prefabs/AudioSource", transform);
        newSource.transform.localPosition = Vector3.zero;

        // Cache the source for reuse
        m_Sources.Add(newSource);

        return newSource;
    }

    /// <summary>
    /// Volume is multiplied into each source at play time, so the change only affects sounds
    /// started afterwards. It is not written back to PlayerPrefs here.
    /// </summary>
    public static void SetVolume(float value)
    {
        s_Shared.m_MasterVolume = value;
    }

    /// <summary>
    /// While suppressed, requests are dropped without being queued for refire.
    /// </summary>
    public static void SetSuppression(bool v)
    {
        s_Shared.m_Suppressed = v;
    }

    /// <summary>
    /// Plays at the main camera position.
    /// </summary>
    public static void PlayAudio(string id)
    {
        PlayAudio(id, Camera.main.transform.position);
    }

    public static void PlayAudio(string id, Vector3 position)
    {
        PlayAudio(s_Shared.FindEntry(id), position);
    }

    /// <summary>
    /// The checks run in order: suppression, silent master volume, empty entry, then refire window.
    /// Only a request that passes all of them consumes a random clip and restarts the timer.
    /// </summary>
    public static void PlayAudio(AudioEntry ae, Vector3 position)
    {
        if(s_Shared.m_Suppressed)
        {
            return;
        }
        if(s_Shared.m_MasterVolume <= 0.0f)
        {
            return;
        }

        if(ae == null || ae.m_AudioList.Count <= 0)
        {
            return;
        }

        // Any number of requests during the window collapse into a single queued replay.
        if(ae.m_RefireTimer > 0.0f)
        {
            ae.m_RefireQueued = true;
            return;
        }

        // Pull the right clip
        int i = UnityEngine.Random.Range(0, ae.m_AudioList.Count);
        // The int overload of Random.Range excludes its maximum, so a three-clip list yields index
        // 0, 1 or 2.
        AudioClip clip = ae.m_AudioList[i];

        // A null slot in the clip list silently skips this play and leaves the refire timer unset.
        if(clip == null)
        {
            return;
        }

        // Get a source to play from
        AudioSource source = s_Shared.GetFreshSource();


        // Assign pitch and volume
        source.volume = UnityEngine.Random.Range(ae.m_MinVolume, ae.m_MaxVolume)
            * s_Shared.m_MasterVolume;
        // The volume above is the entry's random volume scaled by the master. For example, an
        // entry range of 0.8–1.0 with a master of 0.5 plays at 0.4–0.5.
        source.pitch = UnityEngine.Random.Range(ae.m_MinPitch, ae.m_MaxPitch);
        source.clip = clip;

        // Play the audio
        source.Play();

        // Handle the refire
        ae.m_RefireTimer = UnityEngine.Random.Range(
            ae.m_RefireWindowMin, ae.m_RefireWindowMax);
    }

    /// <summary>
    /// Constants for events
    /// </summary>
    public static readonly string e_ButtonClick = "Button Click";
    /// <summary>
    /// These ids are passed to PlayAudio. Each must equal an entry's m_ID, or FindEntry logs it as
    /// missing and nothing plays.
    /// </summary>
    public static readonly string e_ButtonClickBack = "Button Click Back";
    public static readonly string e_ButtonNewGame = "Button New Game";
    public static readonly string e_DismissPanel = "Dismiss Panel";
    public static readonly string e_OpenPanel = "Open Panel";
    public static readonly string e_TransitionToSpace = "Transition To Space";
    public static readonly string e_TransitionToPlanet = "Transition To Planet";
    public static readonly string e_MenuPauseEnter = "Menu Pause Enter";
    public static readonly string e_MenuPauseExit = "Menu Pause Exit";

    public static readonly string e_NotificationAppear = "Notification Appear";
    public static readonly string e_NotificationClick = "Notification Click";

    public static readonly string e_ColonistDeath = "Colonist Death";
    public static readonly string e_Construction = "Construction";
    public static readonly string e_ConstructionComplete = "Construction Complete";
    public static readonly string e_Explosion = "Explosion";

    public static readonly string e_ArrowImpact = "Arrow Impact";
    public static readonly string e_ArrowShooting = "Arrow Shooting";

    public static readonly string e_RockHarvest = "Rock Harvested";
    public static readonly string e_RockHarvesting = "Rock Harvesting";

    public static readonly string e_ShipLanding = "Ship Landing";
    public static readonly string e_ShipTakeOff = "Ship Take Off";

    public static readonly string e_SwordImpact = "Sword Impact";
    public static readonly string e_SwordSwing = "Sword Swing";

    public static readonly string e_TreeHarvesting = "Tree Harvesting";
    public static readonly string e_TreeHarvested = "Tree Harvested";

    public static readonly string e_TrollDeath = "Troll Death";

    public static readonly string e_WaterSplash = "Water Splash";

    public static readonly string e_ShipReentry = "Ship Reentry";
    public static readonly string e_ShipCrash = "Ship Crash";

    public static readonly string e_TreeFallingStart = "Tree Falling Start";
    public static readonly string e_TreeFallingEnd = "Tree Falling End";

}
