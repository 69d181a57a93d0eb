using UnityEngine;

//
// Typical uses: info popups and popups for missions.
//
public class UINotificationItem : MonoBehaviour
{
    ////////////////
    // Inner vars //
    ////////////////

    // Public

    /// <summary>
    /// The circle sprite that houses the icon
    /// </summary>
    public UISprite m_Background;
    /// <summary>
    /// The icon entry itself
    /// </summary>
    public UISprite m_Icon;
    /// <summary>
    /// The ping highlighter; a hollow circle that expands and fades out
    /// </summary>
    public UISprite m_Ping;
    /// <summary>
    /// A background box for the text
    /// </summary>
    public UISprite m_TextBox;
    /// <summary>
    /// Border around the message box of m_TextBox
    /// </summary>
    public UISprite m_TextBorder;
    public UILabel m_Message;
    public UILabel m_ClickToClose;
    /// <summary>
    /// Equal to the m_Background's Height
    /// </summary>
    public float m_TargetHeight;
    public UIButtonColor m_Button;
    /// <summary>
    /// Locale pointers
    /// </summary>
    public string m_LocTooltip;
    public string m_LocMessage;

    // Private

    /// <summary>
    /// The timer that governs pulsations
    /// </summary>
    float m_PingTimer;
    /// <summary>
    /// The radius of the Ping that expands outward
    /// </summary>
    float m_PingRadius;


    ///////////////
    // Functions //
    ///////////////


    public static UINotificationItem Create(int note_hash)
    {
        // Both lookup overloads return null when notifications are suppressed or no notification
        // data matches, so callers must handle a null item.
        if (DebugController.SupressNotifications)
        {
            return null;
        }

        //Get the notification data
        NotificationData d = Data.GetNotification(note_hash);

        if (d == null)
        {
            return null;
        }

        // The stored message is a localization key; the three-argument overload localizes it in
        // Layout and again for the event log.
        return Create(d.m_Icon, d.m_Title, d.m_Message);
    }

    public static UINotificationItem Create(string note_id)
    {
        if (DebugController.SupressNotifications)
        {
            return null;
        }

        //Get the notification data
        NotificationData d = Data.GetNotification(note_id);

        if (d == null)
        {
            return null;
        }

        return Create(d.m_Icon, d.m_Title, d.m_Message);
    }

    /// <summary>
    /// Create with specific icon and texts (for dynamic 'popups')
    /// </summary>
    public static UINotificationItem Create(string icon_name, string tooltip, string message)
    {
        Transform t = Panel_Notifications.GetTransform();

        //Create the basic framework
        UISprite s = Utils.LoadUIBackground(t);
        UINotificationItem ni = s.gameObject.AddComponent<UINotificationItem>();
        ni.m_Background = s;
        ni.m_Icon = Utils.LoadUISprite(s.transform);
        ni.m_Ping = Utils.LoadUISprite(s.transform);
        // The first ping starts two unscaled seconds after spawn. Later pauses between pings come
        // from the "Ping Time" tweak.
        ni.m_PingRadius = 0;
        ni.m_PingTimer = 2;

        //We spawn it offscreen so we can animate it on its way up
        ni.m_Background.transform.localPosition = Panel_Notifications.GetSpawnLocation();

        //Add the input handlers
        ni.m_Background.gameObject.AddComponent<BoxCollider>();
        // The collider follows the background size that Layout sets, so resizing through tweaks
        // keeps the click and hover area correct.
        ni.m_Background.autoResizeBoxCollider = true;
        ni.m_Background.spriteName = AtlasCommonNames.WhiteCircle;

        // The existing note holds only while the background is at depth -1. If that depth changes,
        // this value must follow so the ping stays behind it.
        ni.m_Ping.depth = -2; // = m_Background.depth - 1
        ni.m_Ping.spriteName = AtlasCommonNames.HollowCircle_64;

        ni.m_LocTooltip = tooltip;
        ni.m_LocMessage = message;

        ni.m_Button = ni.m_Background.gameObject.AddComponent<UIButtonColor>();
        ni.m_Button.tweenTarget = s.gameObject;
        // Zero duration makes hover and press colors switch instantly.
        ni.m_Button.duration = 0;

        ni.m_TextBox = Utils.LoadUISprite(s.transform);
        ni.m_TextBorder = Utils.LoadUISprite(ni.m_TextBox.transform);

        ni.m_Message = Utils.LoadUITextCommon(ni.m_TextBox.transform);
        ni.m_ClickToClose = Utils.LoadUITextCommonLocalized(ni.m_TextBox.transform, "Click To Close");

        ni.m_TextBox.spriteName = AtlasCommonNames.WhiteSquare;
        ni.m_TextBorder.spriteName = AtlasCommonNames.WhiteSquare32;

        // The text box stays hidden until OnHover shows it.
        ni.m_TextBox.gameObject.SetActive(false);

        AudioController.PlayAudio(AudioController.e_NotificationAppear);

        Panel_Notifications.AddItem(ni);

        ni.m_Icon.spriteName = icon_name;
        ni.Layout();

        InfoEventLog.LogEvent(Localize.Text(message));

        return ni;
    }

    //Layout the sizes of our objects before we display them
    public void Layout()
    {
        TweakGroup group = Tweak.GetGroup("UI Notification Item");
        TweakGroup gPalette = Tweak.GetGroup("UIColorPalette");
        // Listen re-runs Layout when tweak values change, so Layout must stay safe to call
        // repeatedly.
        group.Listen(this.gameObject, "Layout");

        m_Background.width = (int)group["Background Size"];
        m_Background.height = m_Background.width;
        m_Background.color = (Color)group["Background Color"];

        m_Button.defaultColor = (Color)group["Button Default Color"];
        m_Button.hover = (Color)group["Button Hover Color"];
        m_Button.pressed = (Color)group["Button Pressed Color"];

        m_Icon.width = (int)group["Icon Size"];
        m_Icon.height = m_Icon.width;

        int innerBuffer = (int)group["Message Border Size"];

        m_Message.width  = (int)group["Message Width"];
        m_Message.overflowMethod = UILabel.Overflow.ResizeHeight;
        m_Message.text = Localize.Text(m_LocMessage);
        m_Message.ProcessText(); // We must process the new text so NGUI knows how much space it needs, so we know how to position the containing widgets
        // The message is a child of the text box and both use right pivots, so the message's right
        // edge sits innerBuffer inside the box's right edge.
        m_Message.pivot = UIWidget.Pivot.Right;
        m_Message.alignment = NGUIText.Alignment.Left;
        m_Message.transform.localPosition = Science.UnitX * -innerBuffer;

        m_ClickToClose.alignment = NGUIText.Alignment.Right;
        m_ClickToClose.pivot = UIWidget.Pivot.Right;
        m_ClickToClose.color = (Color)gPalette["Subtle Text Color"];
        float closeOffset = (float)group["Click To Close Offset"];

        // The message pivot is vertically centered, so half its height plus the offset puts this
        // label just below it. For example, height 40 and offset 6 give y = -26.
        m_ClickToClose.transform.localPosition = new Vector3(
            -innerBuffer,
            -(m_Message.height * 0.5f + closeOffset),
            0.0f);

        m_TextBox.pivot = UIWidget.Pivot.Right;
        m_TextBox.type = UIBasicSprite.Type.Sliced;
        m_TextBox.width = (int)group["Message Width"] + innerBuffer*2;
        // The box covers both labels, a buffer above and below, and the gap between them. For
        // example, 40 + 20 + 2*8 + 6 = 82.
        m_TextBox.height = m_Message.height + m_ClickToClose.height + innerBuffer * 2 + (int)group["Click To Close Offset"];
        m_TextBox.color = (Color)gPalette["Background Default"];
        m_TextBox.transform.localPosition = Science.UnitX * (float)group["Message Box Offset"];

        m_TextBorder.pivot = UIWidget.Pivot.Right;
        m_TextBorder.width = m_TextBox.width;
        m_TextBorder.height = m_TextBox.height;
        m_TextBorder.type = UIBasicSprite.Type.Sliced;
        m_TextBorder.color = (Color)gPalette["Border Default"];
        m_TextBorder.transform.localPosition = Vector3.zero;

        //Start the ping at zero size
        m_Ping.width = m_Ping.height = 0;
    }

    void Update()
    {
        TweakGroup group = Tweak.GetGroup("UI Notification Item");

        //Animate it onto the screen
        float cy = this.transform.localPosition.y;
        // The speed is sqrt(2*a*d), which shrinks as the item nears its target so it eases in. For
        // example, accel 800 and distance 100 give 400 units per second. Unscaled time keeps it
        // moving while the game is paused.
        float accel = Mathf.Sqrt(2.0f * (float)group["Accel"] * Mathf.Abs(cy - m_TargetHeight));
        Vector3 v = this.transform.localPosition;
        v.y = Science.Delt(v.y, m_TargetHeight, (accel) * Time.unscaledDeltaTime);
        this.transform.localPosition = v;

        //Update the Ping
        m_PingTimer -= Time.unscaledDeltaTime;

        if (m_PingTimer < 0)
        {
            m_PingRadius += (float)group["Ping Speed"] * Time.unscaledDeltaTime;
            // Alpha is 1 at or below "Ping Size Min" and fades to 0 at "Ping Size Max". With min
            // 10 and max 60, radius 35 gives 0.5.
            m_Ping.alpha = Mathf.Clamp01(Mathf.InverseLerp((float)group["Ping Size Max"], (float)group["Ping Size Min"], m_PingRadius));

            //When the alpha is 0, reset the timer and radius
            if (m_Ping.alpha <= 0)
            {
                m_PingRadius = 0;
                m_PingTimer = (float)group["Ping Time"];
            }
        }

        // The size is applied every frame, so between pulses the ping stays at zero size. The
        // radius is truncated to whole pixels.
        int dim = (int)m_PingRadius;
        m_Ping.width = m_Ping.height = dim;
    }

    
    /////////////
    // Inputs //
    ///////////


    public void OnHover(bool isOver)
    {
        if (isOver)
        {
            // A timer of MaxValue never runs out, so once hovered, the item stops pinging for the
            // rest of its life.
            m_PingTimer = float.MaxValue;
            m_PingRadius = 0;
            m_TextBox.gameObject.SetActive(true);
        }
        else
        {
            m_TextBox.gameObject.SetActive(false);
        }
    }

    public void OnClick()
    {
        // The item unregisters from the panel before its object is destroyed.
        Panel_Notifications.RemoveItem(this);

        AudioController.PlayAudio(AudioController.e_NotificationClick);

        Destroy(gameObject);
    }

    /// <summary>
    /// This is the same teardown as a click, but without the sound.
    /// </summary>
    public void ResetForNewGame()
    {
        Panel_Notifications.RemoveItem(this);
        Destroy(gameObject);
    }
}
