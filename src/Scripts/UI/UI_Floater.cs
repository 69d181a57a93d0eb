/*
 * A floating UI label. Create starts it with a 50-unit upward burst that it travels with
 * decelerating steps. Without SuckToTarget it fades out and is destroyed; after SuckToTarget it
 * waits out the delay, accelerates toward the target, shrinks near it and is destroyed on arrival.
 * m_OnEnd runs just before either destruction.
 */
using UnityEngine;

public class UI_Floater : MonoBehaviour
{
    public UIWidget m_Widget;

    /// <summary>
    /// Remaining burst offset; each frame's move is subtracted until it reaches zero.
    /// </summary>
    public Vector3 m_ExplodeVec;
    public bool m_DoSuck;
    public float m_SuckTimer;
    public float m_SuckSpeed;
    public Vector3 m_SuckVec;

    public UILabel m_Label;

    public delegate void OnEnd();
    public OnEnd m_OnEnd;

    public static UI_Floater Create(Transform tr, string text)
    {
        // create it
        UIWidget widget = Utils.LoadUIWidget(tr, "Floater " + text);
        GameObject obj = widget.gameObject;

        // set it up
        UI_Floater floater = obj.AddComponent<UI_Floater>();
        floater.m_Widget = widget;
        floater.m_ExplodeVec = Science.UnitY * 50.0f;
        floater.m_Label = Utils.LoadUITextCommon(floater.transform, text);

        // output it
        return floater;
    }

    public Color color
    {
        get { return m_Label.color; }
        set { m_Label.color = value; }
    }

    public void SuckToTarget(Vector3 targetPos, float delayTime)
    {
        // The target is compared with localPosition, so it is in the parent's space.
        m_SuckTimer = delayTime;
        m_SuckVec = targetPos;
        m_DoSuck = true;
    }

    public void Update()
    {
        TweakGroup tweaks = Tweak.GetGroup("UI_Floater");

        // necessary speed to be decelerated from initial omnidirectional explosion
        float maxSpeed = Mathf.Sqrt( 2.0f * (float)tweaks["AccelExplode"] * m_ExplodeVec.magnitude );
        Vector3 expCommand = Vector3.ClampMagnitude(m_ExplodeVec, maxSpeed*Time.deltaTime);

        // always move based on explode command
        transform.localPosition += expCommand;
        m_ExplodeVec -= expCommand;

        // sucking?
        if (m_DoSuck)
        {
            m_SuckTimer -= Time.deltaTime;
            if (m_SuckTimer <= 0.0f)
            {
                // accelerate
                m_SuckSpeed += (float)tweaks["AccelSuck"];

                // move toward suck dest
                Vector3 suckVec = m_SuckVec - transform.localPosition;
                float dist = suckVec.magnitude;
                float maxDist = m_SuckSpeed * Time.deltaTime;
                // ClampMagnitude stops the step at the target rather than overshooting.
                transform.localPosition += Vector3.ClampMagnitude( suckVec, maxDist );

                // fake shrinkage
                if (dist <= (float)tweaks["ShrinkThreshold"] && dist > 0.0f)
                {
                    // Scale shrinks by the fraction of the remaining distance covered this frame;
                    // Lerp clamps it to 0 once that fraction reaches 1. Example: dist 10, step 4
                    // and scale 1 give 0.6.
                    float fracTraveled = maxDist / dist;
                    float newAmt = Mathf.Lerp(transform.localScale.x, 0.0f, fracTraveled);
                    transform.localScale = Science.OneVec * newAmt;
                }

                // destroy
                if (dist <= 0.0f)
                {
                    if (m_OnEnd != null)
                        m_OnEnd();

                    GameObject.Destroy(gameObject);
                    return;
                }
            }
        }
        // otherwise we might be fading
        else
        {
            // fade
            if ((float)tweaks["FadeTime"] > 0.0f)
                m_Widget.alpha = Science.Delt(m_Widget.alpha, 0.0f, Time.deltaTime / (float)tweaks["FadeTime"]);
        
            // destroy
            if (m_Widget.alpha <= 0.0f)
            {
                if (m_OnEnd != null)
                    m_OnEnd();

                GameObject.Destroy(gameObject);
                return;
            }
        }
    }
}
