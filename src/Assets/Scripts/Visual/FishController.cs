/*
 * Moves a school of fish over a sphere of radius Height centred on the active planet, using
 * settings read from the Fish tweak group every frame. Update first grows or trims the fish so
 * their count matches Num Fish. Each fish steers its velocity toward a random target velocity, is
 * kept on the sphere, and is turned to face outward with a side-to-side wiggle. Reset pauses the
 * fish and moves them to the centre, and Resume unpauses them.
 */
using UnityEngine;
using System.Collections.Generic;

public class FishController : MonoBehaviour
{
   static FishController s_Shared = null;

   private List<GameObject>      m_Fish;
   private List<Vector3>         m_CurrentVels;
   private List<Vector3>         m_TargetVels;
   /// <summary>
   /// Wiggle phase per fish, kept in [0,1). All four lists are kept the same length, index for
   /// index.
   /// </summary>
   private List<float>           m_Wobbles;
   private bool                  m_Paused = true;

   void Awake()
   {
      if (s_Shared != null)
      {
         GameObject.Destroy(this);
         return;
      }
      s_Shared = this;
   }

   // Use this for initialization
   void Start ()
   {
	
	}
	
	// Update is called once per frame
	void Update ()
   {
      if (m_Paused) {
         return;
      }

      TweakGroup t = Tweak.GetGroup("Fish");

      int numFish = (int) t["Num Fish"];
      float height = (float) t["Height"];

      float maxSpeed = (float) t["Max Speed"];
      float minSpeed = (float) t["Min Speed"];
      float randSpeed = (float) t["Rand Speed"];
      float accel = (float) t["Accel"];

      float wigFac = (float) t["Wiggle Factor"];
      float wigAmp = (float) t["Wiggle Amplitude"];

      PlanetManager planet = GameController.GetActivePlanet();
      if (planet != null)
      {
         gameObject.transform.position = planet.transform.position;
      }

      if (m_Fish == null)
      {
         m_Fish = new List<GameObject>();
         m_CurrentVels = new List<Vector3>();
         m_TargetVels = new List<Vector3>();
         m_Wobbles = new List<float>();
      }

      if (m_Fish.Count != numFish)
      {
         Object fishPrefab = Resources.Load("Models/Creatures/Fish/Fish");

         // New fish start at a random point on the sphere. A failed instantiation still adds a
         // list entry, so the four lists stay aligned, and such entries are skipped later.
         for (int i = m_Fish.Count; i < numFish; ++i)
         {
            GameObject fish = GameObject.Instantiate(fishPrefab) as GameObject;
            if (fish)
            {
               fish.transform.parent = gameObject.transform;
               fish.transform.localScale = Science.OneVec;
               fish.transform.localPosition = Random.onUnitSphere * height;
            }
            m_Fish.Add(fish);
            m_CurrentVels.Add(Vector3.zero);
            m_TargetVels.Add(Vector3.zero);
            m_Wobbles.Add(0.0f);
         }

         // Fish are removed from the end so that indices below numFish keep their data.
         for (int i = m_Fish.Count - 1; i >= numFish; --i)
         {
            if (m_Fish[i])
            {
               GameObject.Destroy(m_Fish[i]);
            }
            m_Fish.RemoveAt(i);
            m_CurrentVels.RemoveAt(i);
            m_TargetVels.RemoveAt(i);
            m_Wobbles.RemoveAt(i);
         }
      }

      for (int i = 0; i < m_Fish.Count; ++i)
      {
         GameObject fish = m_Fish[i];

         if (!fish)
         {
            continue;
         }


         Vector3 trans = fish.transform.localPosition;
         trans += (m_CurrentVels[i] * Time.deltaTime);
         m_Wobbles[i] += m_CurrentVels[i].magnitude * wigFac * Time.deltaTime;
         m_Wobbles[i] -= Mathf.Floor(m_Wobbles[i]);

         // After moving in a straight line, the fish is projected back onto the sphere by
         // renormalising its position to Height.
         fish.transform.localPosition = trans.normalized * height;

         Vector3 delt = m_TargetVels[i] - m_CurrentVels[i];
         // Velocity changes by at most Accel * dt per frame. Any nonzero speed below Min Speed is
         // then raised to it.
         delt = Vector3.ClampMagnitude(delt, accel * Time.deltaTime);
         m_CurrentVels[i] += delt;

         float currMag = m_CurrentVels[i].magnitude;
         if (currMag < minSpeed && currMag > 0.0f)
         {
            m_CurrentVels[i] = m_CurrentVels[i].normalized * minSpeed;
         }

         // A zero step means the fish already matched its target, which includes the very first
         // frame when both are zero. A new target is then made by adding a random vector of length
         // Rand Speed and fitting its length into [Min Speed, Max Speed], or using UnitX at Min
         // Speed if the result is zero.
         if (delt.sqrMagnitude == 0.0f)
         {
            m_TargetVels[i] += Random.onUnitSphere * randSpeed;
            float targMag = m_TargetVels[i].magnitude;
            if (targMag > maxSpeed)
            {
               m_TargetVels[i] = m_TargetVels[i].normalized * maxSpeed;
            }
            else if (targMag <= 0.0f)
            {
               m_TargetVels[i] = Science.UnitX * minSpeed;
            }
            else if (targMag < minSpeed)
            {
               m_TargetVels[i] = m_TargetVels[i].normalized * minSpeed;
            }
         }

         // Quaternion.AngleAxis takes degrees, so the fish swings up to Wiggle Amplitude degrees
         // about its forward axis. A full cycle takes place each time the phase wraps.
         Quaternion wiggle = Quaternion.AngleAxis(wigAmp * Mathf.Cos(m_Wobbles[i] * 2.0f * Mathf.PI), Vector3.forward);

         Vector3 axis1 = fish.transform.localPosition.normalized;
         Vector3 axis2 = Science.RemoveComponentOnAxis(m_CurrentVels[i], axis1).normalized;

         // Forward points away from the planet centre, and up is the velocity's part tangent to
         // the sphere.
         fish.transform.localRotation = Quaternion.LookRotation(axis1, axis2) * wiggle;
      }
	}

   public static void Reset()
   {
      FishController.s_Shared.ResetLocal();
   }

   private void ResetLocal()
   {
      m_Paused = true;

      if (m_Fish == null)
      {
         return;
      }

      // The fish are kept, not destroyed. They stay at the origin until Resume lets Update move
      // them, and the next Update puts them back onto the sphere.
      for (int i = 0; i < m_Fish.Count; ++i)
      {
         m_Fish[i].transform.localPosition = Vector3.zero;
      }
   }

   public static void Resume()
   {
      FishController.s_Shared.m_Paused = false;
   }
}
