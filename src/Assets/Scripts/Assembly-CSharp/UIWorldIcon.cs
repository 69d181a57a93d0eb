/*
 * Status icon shown over world objects, built from a prefab with background, fill and image
 * sprites. SetStyle picks the image sprite, tint and size for a status and sets how much of the
 * image is filled. OnTooltip shows a localized message for the current status. SetDepth stacks the
 * sprites so the image draws over the fill and the fill over the background.
 */
using UnityEngine;

public class UIWorldIcon : MonoBehaviour
{
    public enum Style
    {
        NONE,
        HUNGRY,
        HOMELESS,
        EXPOSED_HOMELESS,
        EXPOSED_HOME_HAS_NO_HEAT,
        HEALTH,
        PROGRESS,
        ENEMY,
        MISSING_WORKERS,
        MISSING_POWER,
        MISSING_INGREDIENTS,
    };

    public Style m_Style;
    public UISprite m_Image;
    public UISprite m_Background;
    public UISprite m_Fill;

    static public UIWorldIcon Create(Transform parent)
    {
        return Utils.LoadPrefab<UIWorldIcon>("UI/Elements/WorldIcon", parent);
    }

    //i determines the desired depth from zero of the icon. mostly for background icons while character is busy.
    public void SetDepth(int i)
    {
        // The icon uses three consecutive depths: i = 5 gives 5, 6 and 7.
        m_Background.depth = i;
        m_Fill.depth = i + 1;
        m_Image.depth = i + 2;
    }

    public void SetStyle(Style style, float value = 1.0f)
    {
        m_Style = style;
        // Colour and size are reset on every call so a PROGRESS or ENEMY tint or size does not
        // carry over to the next style.
        m_Image.color = Color.white;
        m_Image.height = m_Image.width = 16;
        switch (style)
        {
            case Style.HUNGRY: m_Image.spriteName = AtlasCommonNames.Food_16; break;
            case Style.HOMELESS: m_Image.spriteName = AtlasCommonNames.House; break;
            case Style.EXPOSED_HOMELESS:
            case Style.EXPOSED_HOME_HAS_NO_HEAT:
                m_Image.spriteName = AtlasCommonNames.snowflake_16;
                break;
            case Style.MISSING_WORKERS: m_Image.spriteName = AtlasCommonNames.Worker; break;
            case Style.MISSING_POWER: m_Image.spriteName = AtlasCommonNames.small_energy; break;
            case Style.MISSING_INGREDIENTS: m_Image.spriteName = AtlasCommonNames.Brick; break;
            case Style.PROGRESS:
                m_Image.spriteName = AtlasCommonNames.WhiteCircle;
                m_Image.color = Color.green;
                // The progress circle fills the background minus 2 pixels: a background width of
                // 20 gives an 18x18 image.
                m_Image.height = m_Image.width = m_Background.width - 2;
                break;
            case Style.ENEMY:
                m_Image.spriteName = AtlasCommonNames.skull_24;
                m_Image.color = Color.red;
                break;
            // NONE and HEALTH have no case and fall back to this sprite.
            default: m_Image.spriteName = AtlasCommonNames.Fish; break;
        }
        // value sets the fill fraction for every style; the default of 1 draws the whole image.
        m_Image.fillAmount = value;

    }

    public void OnTooltip(bool show)
    {
        if(show)
        {
            // NONE, HEALTH and PROGRESS have no case, so showing a tooltip for them does nothing.
            switch (m_Style)
            {
                case Style.HOMELESS:
                    UITooltip.Show(Localize.Text("Needs Home"));
                    break;
                case Style.HUNGRY:
                    UITooltip.Show(Localize.Text("Needs Food Badly"));
                    break;
                case Style.EXPOSED_HOMELESS:
                    UITooltip.Show(Localize.Text("Homeless and Freezing!"));
                    break;
                case Style.EXPOSED_HOME_HAS_NO_HEAT:
                    UITooltip.Show(Localize.Text("Freezing - Home has no Energy for heat."));
                    break;
                case Style.MISSING_WORKERS:
                    UITooltip.Show(Localize.Text("No Workers"));
                    break;
                case Style.MISSING_POWER:
                    UITooltip.Show(Localize.Text("No Power"));
                    break;
                case Style.MISSING_INGREDIENTS:
                    UITooltip.Show(Localize.Text("No Materials"));
                    break;
                case Style.ENEMY:
                    UITooltip.Show(Localize.Text("Invading Troll"));
                    break;
            }
        }
        else
        {
            UITooltip.Hide();
        }
    }
}
