/*
 * Builds the options panel: localized header labels, selector bars, toggles and buttons, each
 * seeded from PlayerPrefs, the current screen state or the current language, then placed row by
 * row from tweak values. Most handlers write the choice to PlayerPrefs, ask GameController,
 * MusicController, AudioController or CloudController to apply it, and save the prefs. The
 * language, resolution and windowed choices are instead applied straight to Localize or the
 * Screen. Create records the GameObject to return to: OnBack reactivates that owner, sends it
 * Resume and destroys this panel, while Resume here reactivates the panel after the key-bindings
 * panel it opens.
 */
using UnityEngine;
using System.Collections.Generic;

public class Panel_OptionsMenu : MonoBehaviour
{
    private UILabel m_TextLanguage;
    private UILabel m_TextResolution;
    private UILabel m_TextFrameCap;
    private UILabel m_TextShadowStyle;
    private UILabel m_TextShadowQuality;
    private UILabel m_TextCloudsEnabled;
    private UILabel m_TextAntiAliasing;
    private UILabel m_TextWindowed;
    private UILabel m_TextVSync;
    private UILabel m_TextMuteOnLostFocus;
    private UILabel m_TextMusicVolume;
    private UILabel m_TextSoundVolume;
    private UILabel m_TextAutoSaveTime;

    private UILabel m_TextGoogleTranslate;

    private UISelectorBar m_SelectLanguage;
    private UISelectorBar m_SelectResolution;
    private UISelectorBar m_SelectFrameCap;
    private UISelectorBar m_SelectShadowStyle;
    private UISelectorBar m_SelectShadowQuality;
    private UISelectorBar m_SelectAntiAliasing;
    private UISelectorBar m_SelectMusicVolume;
    private UISelectorBar m_SelectSoundVolume;
    private UISelectorBar m_SelectAutoSaveTime;

    private UIToggle m_ToggleCloudsEnabled;
    private UIToggle m_ToggleWindowed;
    private UIToggle m_ToggleMuteOnLostFocus;
    private UIToggle m_ToggleVSync;

    private UIButton m_ConfirmResolution;
    private UIButton m_ButtonKeyBindings;
    private UIButton m_ButtonBack;

    private GameObject m_Owner; // menu to display on back

    // create
    static public Panel_OptionsMenu Create(Transform parent, GameObject owner)
    {
        UIPanel panel = Utils.LoadUIPanel("Options", parent);

        GameObject go = panel.gameObject;
        Panel_OptionsMenu info = go.AddComponent<Panel_OptionsMenu>();
        info.m_Owner = owner;

        // CreateElements fills every field that Layout reads, so it has to run first.
        info.CreateElements();
        info.Layout();

        return info;
    }

    public void CreateElements()
    {
        m_TextGoogleTranslate   = Utils.LoadUITextCommonLocalized(transform, "Google Translate Warning");
        m_TextLanguage          = Utils.LoadUITextHeaderLocalized(transform, "Language:");

        m_TextResolution        = Utils.LoadUITextHeaderLocalized(transform, "Resolution:");
        m_TextFrameCap          = Utils.LoadUITextHeaderLocalized(transform, "Frame rate:");

        m_TextShadowStyle       = Utils.LoadUITextHeaderLocalized(transform, "Shadow Style:");
        m_TextShadowQuality     = Utils.LoadUITextHeaderLocalized(transform, "Shadow Quality:");
        m_TextCloudsEnabled     = Utils.LoadUITextHeaderLocalized(transform, "Clouds Enabled:");
        m_TextAntiAliasing      = Utils.LoadUITextHeaderLocalized(transform, "Anti-aliasing:");
        m_TextMusicVolume       = Utils.LoadUITextHeaderLocalized(transform, "Music Volume:");
        m_TextSoundVolume       = Utils.LoadUITextHeaderLocalized(transform, "Sound Volume:");
        m_TextAutoSaveTime      = Utils.LoadUITextHeaderLocalized(transform, "Auto-Save:");
        m_TextWindowed          = Utils.LoadUITextHeaderLocalized(transform, "Windowed:");
        m_TextMuteOnLostFocus   = Utils.LoadUITextHeaderLocalized(transform, "Mute on losing focus:");
        m_TextVSync             = Utils.LoadUITextHeaderLocalized(transform, "V-Sync:");

        // Every language entry shares this text and is told apart by its Localize.Language data;
        // the selector is built with an icon that shows the chosen language.
        const string c_Unlocalized                              = "ThisLanguage";
        List<UISelectorInfo> languages                          = new List<UISelectorInfo>();
        List<UISelectorInfo> frameCaps                          = new List<UISelectorInfo>();
        List<UISelectorInfo> shadowStyles                       = new List<UISelectorInfo>();
        List<UISelectorInfo> shadowQualities                    = new List<UISelectorInfo>();
        List<UISelectorInfo> antiAliasing                       = new List<UISelectorInfo>();
        List<UISelectorInfo> volumes                            = new List<UISelectorInfo>();
        List<UISelectorInfo> saveTimes                          = new List<UISelectorInfo>();
        List<UISelectorInfo> resolutionOptions                  = new List<UISelectorInfo>();

        languages.Add(new UISelectorInfo(c_Unlocalized, Localize.Language.English, true));
        languages.Add(new UISelectorInfo(c_Unlocalized, Localize.Language.French, true));
        languages.Add(new UISelectorInfo(c_Unlocalized, Localize.Language.Italian, true));
        languages.Add(new UISelectorInfo(c_Unlocalized, Localize.Language.German, true));
        languages.Add(new UISelectorInfo(c_Unlocalized, Localize.Language.Spanish, true));
        languages.Add(new UISelectorInfo(c_Unlocalized, Localize.Language.Portuguese, true));
        languages.Add(new UISelectorInfo(c_Unlocalized, Localize.Language.Russian, true));
        languages.Add(new UISelectorInfo(c_Unlocalized, Localize.Language.Swedish, true));
        languages.Add(new UISelectorInfo(c_Unlocalized, Localize.Language.Dutch, true));

        // The data values here are what OnFrameCap stores; -1 is the entry for no cap.
        frameCaps.Add(new UISelectorInfo("Unlimited", -1, true));
        frameCaps.Add(new UISelectorInfo("30", 30, false));
        frameCaps.Add(new UISelectorInfo("50", 50, false));
        frameCaps.Add(new UISelectorInfo("60", 60, false));
        frameCaps.Add(new UISelectorInfo("120", 120, false));

        shadowStyles.Add(new UISelectorInfo("Off", 0, true));
        shadowStyles.Add(new UISelectorInfo("Hard", 1, true));
        shadowStyles.Add(new UISelectorInfo("Soft", 2, true));

        shadowQualities.Add(new UISelectorInfo("Low", 0, true));
        shadowQualities.Add(new UISelectorInfo("Medium", 1, true));
        shadowQualities.Add(new UISelectorInfo("High", 2, true));
        shadowQualities.Add(new UISelectorInfo("Very High", 3, true));

        antiAliasing.Add(new UISelectorInfo("None", 0, true));
        antiAliasing.Add(new UISelectorInfo("Simple", 1, true));
        antiAliasing.Add(new UISelectorInfo("High Quality", 2, true));

        // Twelve steps, 0 to 11, each carrying index / 11 as data, so step 6 means about 0.545 and
        // step 11 means full volume.
        for (int i = 0; i < 12; i++)
        {
            volumes.Add(new UISelectorInfo(i.ToString(), ((float)i / 11.0f), true));
        }

        // -1 is the Off entry; the other entries carry their interval in minutes as data.
        saveTimes.Add(new UISelectorInfo("Off", -1, true));
        saveTimes.Add(new UISelectorInfo("5 Minutes", 5, false));
        saveTimes.Add(new UISelectorInfo("15 Minutes", 15, false));
        saveTimes.Add(new UISelectorInfo("30 Minutes", 30, false));

        // Picks the last listed resolution whose width and height both fit within the current one:
        // with 1280x720, 1920x1080 and 2560x1440 listed and 1920x1080 current, index 1 is chosen.
        // If none fits, or the list is empty, it stays 0.
        int current_resolution_index = 0;
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            Resolution current_resolution = Screen.resolutions[i];
            if (Screen.currentResolution.width >= current_resolution.width &&
                Screen.currentResolution.height >= current_resolution.height)
            {
                current_resolution_index = i;
            }

            // Data is the index into Screen.resolutions, which OnConfirmResolution uses to look
            // the entry up again.
            resolutionOptions.Add(new UISelectorInfo(current_resolution.width.ToString() + " x " + current_resolution.height.ToString(), i, false));
        }

        m_SelectLanguage        = UISelectorBar.CreateWithIcon(transform, languages, OnSelectLanguage);
        m_SelectResolution      = UISelectorBar.Create(transform, resolutionOptions, OnSelectResolution);
        m_SelectFrameCap        = UISelectorBar.Create(transform, frameCaps, OnFrameCap);
        m_SelectShadowStyle     = UISelectorBar.Create(transform, shadowStyles, OnShadowStyle);
        m_SelectShadowQuality   = UISelectorBar.Create(transform, shadowQualities, OnShadowQuality);
        m_SelectAntiAliasing    = UISelectorBar.Create(transform, antiAliasing, OnAAQuality);
        m_SelectMusicVolume     = UISelectorBar.Create(transform, volumes, OnMusicVolume);
        // Music and sound share the same option list.
        m_SelectSoundVolume     = UISelectorBar.Create(transform, volumes, OnSoundVolume);
        m_SelectAutoSaveTime    = UISelectorBar.Create(transform, saveTimes, OnAutoSave);

        // The icon name is built from the current language's string and is refreshed the same way
        // whenever the language changes.
        m_SelectLanguage.SetFromData((int)Localize.CurrentLanguage());
        m_SelectLanguage.SetIcon("lang-" + Localize.CurrentLanguageAsString());
        m_SelectResolution.SetIndex(current_resolution_index);
        m_SelectFrameCap.SetFromData(Application.targetFrameRate);
        // Defaults when nothing is stored: shadow style 1 (Hard), shadow quality 2 (High),
        // anti-aliasing 0 (None) and auto-save every 5 minutes.
        m_SelectShadowStyle.SetFromData(PlayerPrefs.GetInt(GameController.c_PrefShadowStyle, 1));
        m_SelectShadowQuality.SetFromData(PlayerPrefs.GetInt(GameController.c_PrefShadowResolution, 2));
        m_SelectAntiAliasing.SetFromData(PlayerPrefs.GetInt(GameController.c_PrefAAQuality));
        // Stored volumes run from 0 to 1 and are scaled back to a step; the default 0.5 gives 5.5,
        // which Mathf.RoundToInt rounds to the even 6.
        m_SelectMusicVolume.SetIndex(Mathf.RoundToInt(PlayerPrefs.GetFloat(GameController.c_PrefMusicVolume, 0.5f) * 11));
        m_SelectSoundVolume.SetIndex(Mathf.RoundToInt(PlayerPrefs.GetFloat(GameController.c_PrefSoundVolume, 0.5f) * 11));
        m_SelectAutoSaveTime.SetFromData(PlayerPrefs.GetInt(GameController.c_PrefAutoSaveTime, 5));

        // The toggles get no caption of their own; their header labels carry the text.
        m_ToggleCloudsEnabled   = Utils.LoadUIToggle(transform, string.Empty);
        m_ToggleWindowed        = Utils.LoadUIToggle(transform, string.Empty);
        m_ToggleMuteOnLostFocus = Utils.LoadUIToggle(transform, string.Empty);
        m_ToggleVSync           = Utils.LoadUIToggle(transform, string.Empty);

        // Initial values are set before the change handlers are attached below, so seeding them
        // cannot trigger writes to PlayerPrefs or to the screen.
        m_ToggleVSync.value         = PlayerPrefs.GetInt(GameController.c_PrefVSyncCount, 0) != 0;
        // Windowed is the inverse of full screen and is read from the live screen state, not from
        // PlayerPrefs.
        m_ToggleWindowed.value      = !Screen.fullScreen;
        m_ToggleCloudsEnabled.value = PlayerPrefs.GetInt(GameController.c_PrefCloudsEnabled, 1) != 0;

        EventDelegate.Add(m_ToggleVSync.onChange, OnVSyncToggled);
        EventDelegate.Add(m_ToggleWindowed.onChange, OnWindowedToggled);
        EventDelegate.Add(m_ToggleCloudsEnabled.onChange, OnCloudsToggled);

        // Handlers are passed as method-name strings, so renaming a handler needs the matching
        // string here changed too.
        m_ConfirmResolution     = Utils.LoadUIButtonText(transform, this, "Confirm", "OnConfirmResolution");
        m_ButtonBack            = Utils.LoadUIButtonText(transform, this, "Done", "OnBack");
        m_ButtonKeyBindings     = Utils.LoadUIButtonText(transform, this, "Key Bindings", "OnKeyBindings");
    }

    public void Layout()
    {
        TweakGroup tg = Tweak.GetGroup("Panel_Options");
        tg.Listen(gameObject, "Layout");

        float text_x    = (float)tg["Text X"];
        float select_x  = (float)tg["Selector X"];
        float lang_x    = (float)tg["Language X"];
        float toggle_x  = (float)tg["Toggle X"];
        float button_x  = (float)tg["Button X"];
        float confirm_x = (float)tg["Confirm X"];
        float cur_y     = (float)tg["Start Y"];
        float step_y    = (float)tg["Spacing Y"];
        int width       = (int)tg["Item Width"];
        float but_y     = (float)tg["Button Spacing Y"];

        // The translation warning is left-aligned and grows in height to fit its text within the
        // tweaked width.
        m_TextGoogleTranslate.alignment     = NGUIText.Alignment.Left;
        m_TextGoogleTranslate.overflowMethod = UILabel.Overflow.ResizeHeight;
        m_TextGoogleTranslate.width         = (int)tg["Google Warning Width"];
        m_TextGoogleTranslate.transform.localPosition   = (Vector3)tg["Google Warning Pos"];

        // The language selector has its own width; all the other selectors share Item Width.
        m_SelectLanguage.Width      = (int)tg["Language Option Width"];
        m_SelectResolution.Width    = width;
        m_SelectFrameCap.Width      = width;
        m_SelectShadowStyle.Width   = width;
        m_SelectShadowQuality.Width = width;
        m_SelectAntiAliasing.Width  = width;
        m_SelectMusicVolume.Width   = width;
        m_SelectSoundVolume.Width   = width;
        m_SelectAutoSaveTime.Width  = width;

        // Rows are placed in this order, each one step_y from the last through cur_y, so this
        // order, not the creation order, is the order on screen. Only the resolution row gets the
        // Confirm button.
        PlaceEntry(m_TextLanguage, m_SelectLanguage, null, text_x, lang_x, confirm_x, step_y, ref cur_y);
        PlaceEntry(m_TextResolution, m_SelectResolution, m_ConfirmResolution, text_x, select_x, confirm_x, step_y, ref cur_y);
        PlaceEntry(m_TextFrameCap, m_SelectFrameCap, null, text_x, select_x, confirm_x, step_y, ref cur_y);
        PlaceEntry(m_TextShadowStyle, m_SelectShadowStyle, null, text_x, select_x, confirm_x, step_y, ref cur_y);
        PlaceEntry(m_TextShadowQuality, m_SelectShadowQuality, null, text_x, select_x, confirm_x, step_y, ref cur_y);
        PlaceEntry(m_TextCloudsEnabled, m_ToggleCloudsEnabled, null, text_x, toggle_x, confirm_x, step_y, ref cur_y);
        PlaceEntry(m_TextAntiAliasing, m_SelectAntiAliasing, null, text_x, select_x, confirm_x, step_y, ref cur_y);
        PlaceEntry(m_TextMusicVolume, m_SelectMusicVolume, null, text_x, select_x, confirm_x, step_y, ref cur_y);
        PlaceEntry(m_TextSoundVolume, m_SelectSoundVolume, null, text_x, select_x, confirm_x, step_y, ref cur_y);
        PlaceEntry(m_TextAutoSaveTime, m_SelectAutoSaveTime, null, text_x, select_x, confirm_x, step_y, ref cur_y);
        PlaceEntry(m_TextWindowed, m_ToggleWindowed, null, text_x, toggle_x, confirm_x, step_y, ref cur_y);
        PlaceEntry(m_TextVSync, m_ToggleVSync, null, text_x, toggle_x, confirm_x, step_y, ref cur_y);
        PlaceEntry(m_TextMuteOnLostFocus, m_ToggleMuteOnLostFocus, null, text_x, toggle_x, confirm_x, step_y, ref cur_y);

        // The two bottom buttons have no label and are spaced by the button spacing instead of the
        // row spacing.
        PlaceEntry(null, m_ButtonKeyBindings, null, 0.0f, button_x, confirm_x, but_y, ref cur_y);
        PlaceEntry(null, m_ButtonBack, null, 0.0f, button_x, confirm_x, but_y, ref cur_y);
    }

    /// <summary>
    /// Places one row at height y and then advances y by step for the next row: the label goes
    /// right-aligned at text_x, the widget at widget_x and the optional confirm button at
    /// confirm_x, all at the same y. A null label, widget or confirm is skipped, but y still
    /// advances.
    /// </summary>
    private void PlaceEntry(UILabel label, MonoBehaviour widget, UIButton confirm, float text_x, float widget_x, float confirm_x, float step, ref float y)
    {
        Vector3 pos = new Vector3(text_x, y, 0.0f);

        if(label)
        {
            label.alignment = NGUIText.Alignment.Right;
            label.transform.localPosition = pos;
            pos.x += label.width;
        }

        if(widget)
        {
            pos.x = widget_x;
            widget.transform.localPosition = pos;
        }

        if(confirm)
        {
            pos.x = confirm_x;
            confirm.transform.localPosition = pos;
        }

        y += step;
    }

    //- EVENTS --

    public void OnSelectLanguage(int index)
    {
        // The index argument is not used; the language comes from the selected entry's data. Menus
        // are relocalized before the icon is refreshed from the new current language.
        Localize.Language language = (Localize.Language)m_SelectLanguage.GetData();
        Localize.SetLanguage(language);
        MenuController.Relocalize();
        m_SelectLanguage.SetIcon("lang-" + Localize.CurrentLanguageAsString());
    }

    public void OnSelectResolution(int index)
    {
    }

    public void OnConfirmResolution()
    {
        Resolution[] resolutions = Screen.resolutions;
        // Rejects an empty list or an index outside it; the chosen size is applied here, keeping
        // the current full-screen mode.
        if(resolutions.Length > 0 && m_SelectResolution.m_Index >= 0 && resolutions.Length > m_SelectResolution.m_Index)
        {
            Resolution resolution = Screen.resolutions[m_SelectResolution.m_Index];
            Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        }
    }

    public void OnFrameCap(int index)
    {
        // Each of these quality handlers stores the selected entry's data, lets GameController
        // update the quality settings, and then writes the prefs to disk.
        int frame_cap = (int)m_SelectFrameCap.GetData();

        PlayerPrefs.SetInt(GameController.c_PrefTargetFrameRate, frame_cap);
        GameController.UpdateQualitySettings();
        PlayerPrefs.Save();
    }

    public void OnShadowStyle(int index)
    {
        int quality = (int)m_SelectShadowStyle.GetData();

        PlayerPrefs.SetInt(GameController.c_PrefShadowStyle, quality);
        GameController.UpdateQualitySettings();
        PlayerPrefs.Save();
    }

    public void OnShadowQuality(int index)
    {
        int resolution = (int)m_SelectShadowQuality.GetData();

        PlayerPrefs.SetInt(GameController.c_PrefShadowResolution, resolution);
        GameController.UpdateQualitySettings();
        PlayerPrefs.Save();
    }

    public void OnAAQuality(int index)
    {
        int quality = (int)m_SelectAntiAliasing.GetData();

        PlayerPrefs.SetInt(GameController.c_PrefAAQuality, quality);
        GameController.UpdateQualitySettings();
        PlayerPrefs.Save();
    }

    public void OnMusicVolume(int index)
    {
        // The step maps back to 0..1 the same way the option list was built, so step 3 gives about
        // 0.273.
        float volume = (float)index / 11.0f;
        PlayerPrefs.SetFloat(GameController.c_PrefMusicVolume, volume);
        MusicController.SetVolume(volume);
        PlayerPrefs.Save();
    }

    public void OnSoundVolume(int index)
    {
        float volume = (float)index / 11.0f;
        PlayerPrefs.SetFloat(GameController.c_PrefSoundVolume, volume);
        AudioController.SetVolume(volume);
        PlayerPrefs.Save();
    }

    public void OnAutoSave(int index)
    {
        // Off stores -1; GameController then updates the auto-save settings before the prefs are
        // saved.
        int save_frequency = (int)m_SelectAutoSaveTime.GetData();

        PlayerPrefs.SetInt(GameController.c_PrefAutoSaveTime, save_frequency);
        GameController.UpdateAutoSaveSettings();
        PlayerPrefs.Save();
    }

    public void OnVSyncToggled()
    {
        // Stored as 1 or 0, matching how CreateElements reads it back with != 0.
        PlayerPrefs.SetInt(GameController.c_PrefVSyncCount, m_ToggleVSync.value ? 1 : 0);
        GameController.UpdateQualitySettings();
        PlayerPrefs.Save();
    }

    public void OnWindowedToggled()
    {
        // Applied straight to the screen and not stored in PlayerPrefs; the next time the panel is
        // built it reads Screen.fullScreen again.
        Screen.fullScreen = !m_ToggleWindowed.value;
    }

    public void OnCloudsToggled()
    {
        // Stored as 1 or 0 and passed to CloudController at once.
        PlayerPrefs.SetInt(GameController.c_PrefCloudsEnabled, m_ToggleCloudsEnabled.value ? 1 : 0);
        CloudController.Enable(m_ToggleCloudsEnabled.value);
        PlayerPrefs.Save();
    }

    public void OnKeyBindings()
    {
        // This panel is passed as the owner and hidden rather than destroyed; Resume below is what
        // reactivates it.
        Panel_KeyBindings.Create(transform.parent, gameObject);
        gameObject.SetActive(false);
    }

    public void OnBack()
    {
        // m_Owner is already a GameObject. Resume is sent with DontRequireReceiver, so an owner
        // without that method is simply reactivated. This panel is then destroyed, and the next
        // Create builds a new one.
        m_Owner.gameObject.SetActive(true);
        m_Owner.SendMessage("Resume", SendMessageOptions.DontRequireReceiver);
        Destroy(gameObject);
    }

    public void Resume()
    {
        gameObject.SetActive(true);
    }
}
