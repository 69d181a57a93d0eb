/*
 * Picks a music clip each frame from game state and crossfades to it. m_Sources is a stack of
 * looping AudioSources: index 0 is the track fading in and every other entry fades out.
 * AddClipToStack pushes the wanted clip to the top, reusing an entry that already holds it or has
 * gone silent before creating a new source. Update then moves each entry's fade level toward its
 * target and scales it by the master volume.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicController: MonoBehaviour
{
    /// <summary>
    /// Wraps an AudioSource with its own fade level, kept apart from the volume actually applied so
    /// that the master volume can scale it.
    /// </summary>
    public class FancyAudioSource
    {
        public AudioSource  m_TrueSource;
        public float        m_BaseVolume;

        public FancyAudioSource(AudioSource true_source)
        {
            m_TrueSource = true_source;
            m_BaseVolume = 0f;
        }

        public void Play()
        {
            m_TrueSource.Play();
        }

        public AudioClip Clip
        {
            get { return m_TrueSource.clip; }
            set { m_TrueSource.clip = value; }
        }

        public bool Loop
        {
            get { return m_TrueSource.loop; }
            set { m_TrueSource.loop = value; }
        }

        public int TimeSamples
        {
            get { return m_TrueSource.timeSamples; }
            set { m_TrueSource.timeSamples = value; }
        }
    }

    private static MusicController s_Shared;
    public  AudioClip m_MusicMenu;
    public  AudioClip m_MusicCombat;
    public  AudioClip m_MusicSpring;
    public  AudioClip m_MusicSummer;
    public  AudioClip m_MusicFall;
    public  AudioClip m_MusicWinter;
    public  float     m_CrossFadeTime = 2f;
    private float     m_MasterVolume;

    List<FancyAudioSource>  m_Sources;


    /// <summary>
    /// Keeps a single live instance; a later duplicate destroys its own component and leaves
    /// s_Shared alone.
    /// </summary>
    void Awake()
    {
        if (s_Shared != null)
        {
            Destroy(this);
            return;
        }

        s_Shared = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Restored from the saved preference, defaulting to 0.5 when none exists.
        m_MasterVolume = PlayerPrefs.GetFloat(GameController.c_PrefMusicVolume, 0.5f);
        m_Sources = new List<FancyAudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        AddClipToStack(GetIdealClip());

        for (int i = 0; i < m_Sources.Count; ++i)
        {
            // Only the top of the stack fades up. Older entries fade to silence but keep playing
            // and stay in the list for reuse. The rate is unscaled time over m_CrossFadeTime, so
            // fades continue while the game is paused.
            float target = (i == 0) ? 1f : 0f;
            m_Sources[i].m_BaseVolume = Science.Delt(m_Sources[i].m_BaseVolume, target, Time.unscaledDeltaTime / m_CrossFadeTime);
            m_Sources[i].m_TrueSource.volume = m_Sources[i].m_BaseVolume * m_MasterVolume;
        }
    }

    public static void SetVolume(float value)
    {
        s_Shared.m_MasterVolume = value;
    }

    public AudioClip GetIdealClip()
    {
        // Priority order: no active game, then an invasion of the active planet, then the space
        // view, then the season.
        if (!GameController.GameIsActive())
            return m_MusicSpring;

        if (GameController.IsPlanetBeingInvaded(GameController.GetActivePlanet()))
            return m_MusicCombat;

        if (MenuController.InViewMode(MenuController.View.SPACE))
            return m_MusicMenu;

        switch (GameController.GetCurrentSeason())
        {
            case Season.SPRING:     return m_MusicSpring;
            case Season.SUMMER:     return m_MusicSummer;
            case Season.FALL:       return m_MusicFall;
            case Season.WINTER:     return m_MusicWinter;
        }

        return m_MusicSpring;
    }

    public void AddClipToStack(AudioClip new_clip)
    {
        if (m_Sources.Count >= 1 && m_Sources[0].m_TrueSource.clip == new_clip)
            return; // We are already setup

        // Try reusing an existing slot
        FancyAudioSource new_source = null;
        // Starts at 1 because index 0 is the current track.
        for (int i = 1; i < m_Sources.Count; ++i)
        {
            if (m_Sources[i].m_TrueSource.clip == new_clip || m_Sources[i].m_BaseVolume <= 0f)
            {
                new_source = m_Sources[i];
                m_Sources.Remove(new_source);
                break;
            }
        }

        // No free slot, so grow
        if (new_source == null)
        {
            // Reached only when every other entry is still audible with a different clip. Sources
            // are parented to this object and never destroyed.
            AudioSource audio_source = Utils.LoadPrefab<AudioSource>("Prefabs/AudioSource", transform);
            audio_source.transform.localPosition = Vector3.zero;
            new_source = new FancyAudioSource(audio_source);
        }
        else if (new_source.Clip == new_clip && new_source.m_BaseVolume > 0f)
        {
            // Still fading out, so fade it back in from where it is
            m_Sources.Insert(0, new_source);
            return;
        }

        // A reused silent slot is reset here, so its old clip and fade level are discarded.
        new_source.Clip = new_clip;
        new_source.Loop = true;
        new_source.m_BaseVolume = 0f;
        // Start the new track at the spot of the primary track
        if (m_Sources.Count > 0)
            new_source.TimeSamples = m_Sources[0].TimeSamples;
        new_source.Play();

        m_Sources.Insert(0, new_source);
    }
}
