/*
 * Builds and runs the pause menu: a background holding five text buttons stacked from tweak
 * values, plus a static instance that Show and IsPaused go through. Being paused simply means this
 * panel's GameObject is active. Save, Load and both quit buttons open another panel as a sibling,
 * pass this GameObject as its owner and hide only the background, so the menu stays active and the
 * game stays paused underneath. Resume brings the background back, while OnSaved, OnLoaded and
 * OnResume deactivate the whole panel. Awake must build the elements before the colour and layout
 * steps touch them.
 */
using UnityEngine;
using System.Collections.Generic;

public class Panel_MenuPause : MonoBehaviour
{
    /// <summary>
    /// Assigned in the constructor; the static Show and IsPaused reach the panel only through this
    /// field.
    /// </summary>
    public static Panel_MenuPause   s_Shared;

    public UISprite                 m_Background;
    private UIWidget                m_ButtonContainer;

    private UIButton                m_ButtonSave;
    private UIButton                m_ButtonLoad;
    private UIButton                m_ButtonExitMain;
    private UIButton                m_ButtonExitDesktop;
    private UIButton                m_ButtonResume;

    private List<UIButton>          m_Buttons;

    //- MESSAGES --

    public Panel_MenuPause()
    {
        s_Shared = this;
    }

    public void Awake()
    {
        CreateElements();
        AssignColors();
        Layout();
    }

    public void Update()
    {
        // Pressing the pause toggle while the button wrapper is active closes the menu the same
        // way the Resume button does, and also plays the exit sound.
        if(m_ButtonContainer.gameObject.activeSelf && InputController.Shared().IsJustOn(InputController.c_ActionTogglePauseMenu))
        {
            OnResume();
            AudioController.PlayAudio(AudioController.e_MenuPauseExit);
        }
    }

    //- FUNCTIONS --

    public void CreateElements()
    {
        m_Background        = Utils.LoadUIBackground(transform);
        m_ButtonContainer   = Utils.LoadUIWidget(m_Background.transform, "Button Wrapper");

        Transform parent    = m_ButtonContainer.transform;

        m_ButtonSave        = Utils.LoadUIButtonText(parent, this, "Save Game", "OnSave");
        m_ButtonLoad        = Utils.LoadUIButtonText(parent, this, "Load Game", "OnLoad");
        m_ButtonResume      = Utils.LoadUIButtonText(parent, this, "Resume", "OnResume");
        m_ButtonExitMain    = Utils.LoadUIButtonText(parent, this, "Quit to Main Menu", "OnQuitMain");
        m_ButtonExitDesktop = Utils.LoadUIButtonText(parent, this, "Quit to Desktop", "OnQuitDesktop");

        // List order, not creation order, sets the stacking: Resume is created third but placed
        // last in the stack.
        m_Buttons           = new List<UIButton>();
        m_Buttons.Add(m_ButtonSave);
        m_Buttons.Add(m_ButtonLoad);
        m_Buttons.Add(m_ButtonExitMain);
        m_Buttons.Add(m_ButtonExitDesktop);
        m_Buttons.Add(m_ButtonResume);
    }

    public void Layout()
    {
        TweakGroup tg   = Tweak.GetGroup("Panel_Pause");
        tg.Listen(gameObject, "Layout");

        float spacing   = (float)tg["Button Spacing"];
        float button_x  = (float)tg["ButtonX"];
        int button_w    = (int)tg["Button Width"];
        
        for(int b = 0; b < m_Buttons.Count; b++)
        {
            m_Buttons[b].width = button_w;
            // Buttons step by spacing from 1.5 spacings above the origin: with spacing 40, indexes
            // 0 to 4 sit at y = 60, 20, -20, -60 and -100.
            m_Buttons[b].transform.localPosition = Science.UnitX * button_x + Science.UnitY * (spacing * (1.5f - b));
        }

        // Runs after every button is placed, so the background is fitted around their final
        // positions with the tweaked borders.
        m_Background.CenterChildren(m_ButtonContainer.transform, (float)tg["Border Width"], (float)tg["Border Height"], false);
    }

    public void AssignColors()
    {
        TweakGroup tg = Tweak.GetGroup("UIColorPalette");
        tg.Listen(gameObject, "AssignColors");

        m_Background.color = (Color)tg["Background Default"];
    }

    //- CALLBACKS --
    
    public void OnSave()
    {
        Panel_Save.Create(transform.parent, gameObject);
        // Only the background is hidden; the panel itself stays active, so IsPaused still reports
        // true while the save panel is open.
        m_Background.gameObject.SetActive(false);
    }

    public void OnLoad()
    {
        Panel_Load.Create(transform.parent, gameObject);
        m_Background.gameObject.SetActive(false);
    }

    public void OnQuitMain()
    {
        Panel_ConfirmQuit.Create(transform.parent, gameObject, false);
        m_Background.gameObject.SetActive(false);
    }

    public void OnQuitDesktop()
    {
        Panel_ConfirmQuit.Create(transform.parent, gameObject, true);
        m_Background.gameObject.SetActive(false);
    }

    public void ResolveQuitMain()
    {
        // The panel is deactivated before leaving for the front end, so the game is no longer
        // reported as paused.
        gameObject.SetActive(false);
        GameController.EnterFrontEnd();
    }

    public void ResolveQuitDesktop()
    {
        Application.Quit();
    }

    public static void Show()
    {
        // A sub-panel may have left the background hidden, so it is switched back on before the
        // panel is shown.
        if(s_Shared.m_Background)
            s_Shared.m_Background.gameObject.SetActive(true);

        s_Shared.gameObject.SetActive(true);
        AudioController.PlayAudio(AudioController.e_MenuPauseEnter);
    }

    public void OnSaved()
    {
        gameObject.SetActive(false);
    }

    public void OnLoaded()
    {
        gameObject.SetActive(false);
    }

    public void OnResume()
    {
        gameObject.SetActive(false);
    }

    public void Resume()
    {
        // Undoes the background hiding done when a child panel opened; a child reaches it by name,
        // for example through SendMessage as Panel_OptionsMenu.OnBack does.
        m_Background.gameObject.SetActive(true);
    }

    public static bool IsPaused()
    {
        // Reads only the panel's own active flag, not whether its parents are active.
        return s_Shared.gameObject.activeSelf;
    }
}
