/*
 * Adds a seasonal carpet of fallen leaves under a tree. Update creates the ground-cover object
 * when it is missing, then each frame fades it with the fall blend for the tree's season offset
 * and hides it when the blend is zero. FinishHarvest plays a season-specific effect and removes
 * the leaves.
 */
using UnityEngine;

public class DeciduousTree : WorldObject
{
    public Material m_FallenLeavesMat;
    public float m_FallenLeavesRadius = 0.0333f;
    private GameObject m_FallenLeaves;
    private Renderer m_FallenLeavesRenderer;

    public override void Update()
    {
        base.Update();

        // Also recreates the leaves on a later frame if FinishHarvest destroyed them, since a
        // destroyed object tests false here.
        if (!m_FallenLeaves)
        {
            m_FallenLeaves = m_Planet.GenerateGroundCover(m_FallenLeavesMat, transform.localPosition, transform.forward, m_FallenLeavesRadius);
            m_FallenLeaves.name = "Leaves";
            m_FallenLeavesRenderer = m_FallenLeaves.GetComponent<Renderer>();
        }
        
        if (m_FallenLeavesRenderer)
        {
            float alpha = 0;
            // Above 0.75 the fade-out samples the plain offset; otherwise the offset is shifted by
            // 0.025, so fade-in and fade-out follow different timing.
            if (GameController.GetSeasonValue() > 0.75f)
            {
                // Fading leaves out
                alpha = GameController.GetSeasonBlend(Season.FALL, m_SeasonOffset);
            }
            else
            {
                // Fading leaves in with extra intervals offset for visual variety
                alpha = GameController.GetSeasonBlend(Season.FALL, m_SeasonOffset - 0.025f);
            }

            if (alpha > 0)
            {
                m_FallenLeaves.gameObject.SetActive(true);
                m_FallenLeavesRenderer.material.SetFloat("_Alpha", alpha);
            }
            else 
            {
                m_FallenLeaves.gameObject.SetActive(false);
            }
        }
    }


    public override void FinishHarvest()
    {
        base.FinishHarvest();

        // Winter gets no effect; only spring, summer and fall each play one.
        if (GameController.IsSeason(Season.SPRING) || GameController.IsSeason(Season.SUMMER))
        {
            EffectsController.PlayEffectInLocalSpace("Tree Harvest Summer", transform, Science.UnitY * 0.15f);
        }
        else if (GameController.IsSeason(Season.FALL))
        {
            EffectsController.PlayEffectInLocalSpace("Tree Harvest Fall", transform, Science.UnitY * 0.15f);
        }

        if(m_FallenLeaves)
        {
            Destroy(m_FallenLeaves);
        }
    }
}
