/*
 * Builds the main menu panel: a thin border sprite and four buttons for new game, load, options
 * and exit. Each of the first three creates a child panel under the same parent, passes this
 * object as the owner and then deactivates the menu. The child later reactivates the menu and
 * sends it "Resume" or, after a successful load, "OnLoaded".
 */
using System.Collections.Generic;
using UnityEngine;

public class Panel_FrontEnd : MonoBehaviour
{
    private UIButton m_ButtonNew;
    private UIButton m_ButtonLoad;
    private UIButton m_ButtonOptions;
    private UIButton m_ButtonExit;
    /// <summary>
    /// Holds the buttons in top-to-bottom order. Layout uses a button's position in this list to
    /// set its height.
    /// </summary>
    private List<UIButton> m_Buttons;
    private UISprite m_SpriteBorder;

    #region Creation

    public static Panel_FrontEnd Create(Transform parent)
    {
        UIPanel panel = Utils.LoadUIPanel("Front End", parent);
        GameObject go = panel.gameObject;
        Panel_FrontEnd box = go.AddComponent<Panel_FrontEnd>();

        box.CreateElements();
        box.Layout();

        return box;
    }

    public void CreateElements()
    {
        m_SpriteBorder = Utils.LoadUIBox(transform);
        m_ButtonNew = Utils.LoadUIButtonText(transform, this, "New Game", "OnNewGame");
        m_ButtonLoad = Utils.LoadUIButtonText(transform, this, "Load Game", "OnLoadGame");
        m_ButtonOptions = Utils.LoadUIButtonText(transform, this, "Options", "OnOptions");
        m_ButtonExit = Utils.LoadUIButtonText(transform, this, "Exit", "OnExit");

        m_Buttons = new List<UIButton>
        {
            m_ButtonNew,
            m_ButtonLoad,
            m_ButtonOptions,
            m_ButtonExit
        };
    }

    public void Layout()
    {
        TweakGroup group = Tweak.GetGroup("Panel_FrontEnd");
        group.Listen(gameObject, "Layout");

        m_SpriteBorder.transform.localPosition = Science.UnitX * (float)group["Border X"];
        m_SpriteBorder.height = (int)group["Border Height"];
        // A width of 1 turns the border sprite into a thin vertical line of the tweaked height.
        m_SpriteBorder.width = 1;

        float step = (float)group["Button Spacing"];
        float x = (float)group["ButtonX"];
        for (int index = 0; index < m_Buttons.Count; ++index)
        {
            // The factor 1.5 - index centers the four buttons around y = 0. For example, with
            // spacing 50, indices 0 to 3 land at 75, 25, -25 and -75.
            m_Buttons[index].transform.localPosition = Science.UnitX * x + Science.UnitY * (step * (1.5f - index));
        }
    }

    #endregion

    #region Event Handlers

    public void OnNewGame()
    {
        // Turn back on the frontend when the new_game panel is destroyed
        Panel_NewGameMenu.Create(transform.parent, gameObject);

        // Turn off the front end
        gameObject.SetActive(false);
    }

    public void OnLoadGame()
    { 
        TweakGroup group = Tweak.GetGroup("Panel_FrontEnd");
        Panel_Load box = Panel_Load.Create(transform.parent, gameObject);
        box.transform.localPosition = (Vector3)group["Load Panel Pos"];

        // Turn off the front end
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Panel_Load reactivates this menu before sending OnLoaded. Hiding it again here keeps the
    /// menu off screen once a game has loaded.
    /// </summary>
    public void OnLoaded()
    {
        gameObject.SetActive(false);
    }

    public void OnOptions()
    {
        Panel_OptionsMenu.Create(transform.parent, gameObject);

        // Turn off the front end
        gameObject.SetActive(false);
    }

    public void OnExit()
    {
        Application.Quit();
    }

    public void Resume()
    {
        gameObject.SetActive(true);
    }

    #endregion
}
