/*
 * Plays particle effects by string id and destroys them once they stop. Designers list VisualEntry
 * items, and Start caches each id's hash. FindEffect matches a requested id by that hash.
 * PlayEffect creates a random prefab of the entry and records its ParticleSystem, and Update later
 * destroys finished effects and forgets missing ones.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectsController : MonoBehaviour
{
   static EffectsController s_Shared = null;

   public List<VisualEntry> m_Entries;

   private List<ParticleSystem> m_ExistingEffects;

   void Awake()
   {
      if (s_Shared != null)
      {
         Object.Destroy(this);
         return;
      }
      s_Shared = this;
   }

   // Use this for initialization
   void Start()
   {
      m_ExistingEffects = new List<ParticleSystem>();

      for (int i = 0; i < m_Entries.Count; ++i)
      {
         VisualEntry ve = m_Entries[i];
         ve.m_IDHash = ve.m_ID.GetHashCode();
      }
   }
	
   // Update is called once per frame
   void Update()
   {
      for (int i = 0; i < m_ExistingEffects.Count; ++i)
      {
         ParticleSystem es = m_ExistingEffects[i];
         if (es == null || es.gameObject == null)
         {
            // Decrementing i after RemoveAt makes the loop revisit the element that shifted into
            // this slot.
            m_ExistingEffects.RemoveAt(i--);
         }
         else if (es.isStopped == true)
         {
            Object.Destroy(es.gameObject);
            m_ExistingEffects.RemoveAt(i--);
         }
      }
   }

   public static VisualEntry FindEffect(string id)
   {
      int hash = id.GetHashCode();
      for (int i = 0; i < s_Shared.m_Entries.Count; ++i)
      {
         // Only hashes are compared, and the first entry with an equal hash is returned. If no
         // entry matches, null is returned.
         if (s_Shared.m_Entries[i].m_IDHash == hash)
         {
            return s_Shared.m_Entries[i];
         }
      }
      return null;
   }

   public static void PlayEffectInLocalSpace(string id, Transform transform, Vector3 position)
   {
      // The point is given in the transform's own space. It is mapped to world space and then into
      // the parent's space, because the effect becomes a sibling of the transform. With no parent
      // it is used unchanged.
      if (transform.parent)
      {
         position = transform.localToWorldMatrix.MultiplyPoint(position);
         position = transform.parent.worldToLocalMatrix.MultiplyPoint(position);
      }

      EffectsController.PlayEffect(id, transform.parent, position, transform.localRotation);
   }

   public static void PlayEffect(string id, Transform parent, Vector3 position, Quaternion rotation)
	{
      VisualEntry entry = FindEffect(id);
      if (entry == null || entry.m_Prefabs.Count <= 0)
      {
         return;
      }

      // The integer overload of Random.Range excludes its upper bound, so every index of the
      // prefab list can be picked.
      string path = entry.m_Prefabs[Random.Range(0, entry.m_Prefabs.Count)];
      Object asset = Resources.Load(path);
      GameObject go = Object.Instantiate(asset) as GameObject;
      go.transform.parent = parent;
      go.transform.localPosition = position;
		go.transform.localRotation = rotation;
      // GetComponent may return null if the prefab has no ParticleSystem. Update drops such
      // entries on its next pass.
      s_Shared.m_ExistingEffects.Add(go.GetComponent<ParticleSystem>());
	}
}
