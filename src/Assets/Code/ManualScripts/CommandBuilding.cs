/*
 * Base class for command markers. Each frame it keeps a planet-built ring mesh matched to the
 * marker's position and working radius, then animates two rings in that ring's material. Ring 1
 * marks the working radius and briefly brightens each time a second, white flash ring grows out
 * past it, fades and restarts from the centre. Start loads the material before the first Update
 * can build a ring.
 */
using UnityEngine;

public class CommandBuilding : Building {

    public Vector3 m_RingPosition;
    public GameObject m_Ring;
    public Renderer m_Renderer;
    public Material m_Material;

    public float m_FlashRadius;
    public float m_FlashAlpha = 1f;

    public Color m_RingColor = Color.red;
    public float m_RingAlpha = 0.5f;

    public virtual void Start() {
        m_Material = Resources.Load("Materials/SelectionCircle") as Material;
    }

    public override void Update() {
        base.Update();

        // Off-planet the ring is torn down and m_RingPosition is reset to zero, so returning to a
        // planet forces a rebuild.
        if (!m_Planet) {
            if (m_Ring) {
                Destroy(m_Ring);
                m_Ring = null;
                m_RingPosition = Vector3.zero;
                m_Renderer = null;
            }
        } else if (m_RingPosition != transform.localPosition) {
            if (m_Ring) {
                Destroy(m_Ring);
            }

            m_Ring = m_Planet.GenerateBorder(
                m_Material,
                transform.localPosition,
                transform.worldToLocalMatrix.MultiplyVector(transform.forward),
                m_Data.m_WorkingRadius);

            m_Renderer = m_Ring.GetComponent<Renderer>();

            m_RingPosition = transform.localPosition;

            m_Renderer.material.SetVector("_LocalCenter", new Vector4(
                m_RingPosition.x,
                m_RingPosition.y,
                m_RingPosition.z,
                1));
        }

        UpdateRendering();
    }

    public void UpdateRendering() {
        if (!m_Renderer) {
            return;
        }

        TweakGroup tweak = Tweak.GetGroup("Selection Circle");

        float flashGrowSpeed = (float)tweak["Flash Grow Speed"];

        float lastFlashRadius = m_FlashRadius;

        m_FlashRadius += flashGrowSpeed * Time.deltaTime;

        // The snap to full alpha fires only on the frame the flash first crosses the working
        // radius; on other frames ring alpha eases back toward the Ring Alpha tweak.
        if (m_FlashRadius >= m_Data.m_WorkingRadius && lastFlashRadius < m_Data.m_WorkingRadius) {
            m_RingAlpha = 1;
        } else {
            m_RingAlpha = Science.Delt(m_RingAlpha, (float)tweak["Ring Alpha"], Time.deltaTime * (float)tweak["Ring Fade Speed"]);
        }

        if (m_FlashRadius <= m_Data.m_WorkingRadius) {
            m_FlashAlpha = (float)tweak["Flash Alpha"];
        } else {
            // Beyond the radius the flash fades linearly over Flash Extra Radius. With radius 2
            // and extra 1, a flash at 2.5 gives fade 0.5, and at 3 the fade hits 0 and the pulse
            // restarts from radius 0.
            float fade = 1 - (m_FlashRadius - m_Data.m_WorkingRadius) / (float)tweak["Flash Extra Radius"];

            m_FlashAlpha = (float)tweak["Flash Alpha"] * fade;

            if (fade <= 0) {
                m_FlashRadius = 0f;
                m_FlashAlpha = 1f;
            }
        }

        m_Renderer.material.SetFloat("_Ring1Radius", m_Data.m_WorkingRadius);
        m_Renderer.material.SetFloat("_Ring2Radius", m_FlashRadius);
        m_Renderer.material.SetColor("_Ring2Color", new Color(1f, 1f, 1f, m_FlashAlpha));

        m_RingColor.a = m_RingAlpha;
        m_Renderer.material.SetColor("_Ring1Color", m_RingColor);
    }

    public override void FinalizePlacement(bool skipBuilding = false) {
        base.FinalizePlacement(skipBuilding);

        GameController.ClearHighlights();
    }

    public override float GetClickRadius() {
        return m_Data.m_WorkingRadius;
    }

    public override void Destruct() {
        base.Destruct();

        Destroy(m_Ring);

        Destroy(gameObject);
    }
}
