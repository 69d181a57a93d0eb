/*
 * Floating text label that is created from a prefab. SetStyle sets its color and font size from
 * the "World Icons" tweak group based on the style. SetDepth controls how it stacks against other
 * widgets.
 */
using UnityEngine;

public class UIPopUpText : MonoBehaviour
{
    //////////////
    // Sub-Vars //
    //////////////

    public enum Style { DAMAGE, DAMAGE_CRIT }
    //
    // Inner vars
    //
    public Style m_Style;
    public UILabel m_Text;
    public Transform m_WorldTransform;
    public Vector3 m_LocalPosition;
    public float m_EffectInterp;


    //
    //Create (only "addressable" way to make one of these)
    //
    public static UIPopUpText Create(Transform parent)
    {
        return Utils.LoadPrefab<UIPopUpText>("UI/Elements/PopUpText", parent);
    }

    //
    //Set depth
    //
    public void SetDepth(int i)
    {
        m_Text.depth = i;
    }
    
    //
    //Make sure we get the correct text for it
    //
    public void SetStyle(Style style, float value = 1)
    {
        TweakGroup g = Tweak.GetGroup("World Icons");
        m_Style = style;

        // Resetting color and size first means a label reused after a crit goes back to standard
        // size.
        m_Text.color = Color.white;
        m_Text.fontSize = (int)g["Text Size Standard"];
        switch(style)
        {
            // Catches enum values outside the two named styles.
            default:
                m_Text.color = Color.white;
                break;
            case Style.DAMAGE:
                m_Text.color = (Color)g["Pop Up Color - Damage"];
                break;
            case Style.DAMAGE_CRIT:
                m_Text.color = (Color)g["Pop Up Color - Crit Damage"];
                m_Text.fontSize = (int)g["Pop Up - Crit Size"];
                break;
        }
    }
}
