/*
 * Draws a cloud layer around the active planet as one mesh, with a flat triangular prism for each
 * face of a subdivided icosahedron. Start builds a fixed index buffer and per-face corner and
 * centre data once. Each Update then moves the cloud centres, derives a coverage target for every
 * face, eases each face's scale toward it, and rewrites only vertex positions and normals. Resume
 * must follow Start, because the per-face arrays it fills are allocated there. Reset and Resume
 * use a shared instance, so only the first instance created stays active.
 */
using UnityEngine;

public class CloudController : MonoBehaviour
{
   static CloudController s_Shared = null;

   /// <summary>
   /// Size of the vertex buffer that is rewritten each frame. With 6 vertices per face, at most 800
   /// faces can show at once.
   /// </summary>
   private const int c_WorkingVertSize = 4800;

   private GameObject       m_CloudObject = null;
   public  int              m_Subdivisions = 3;
   public  Material         m_CloudMaterial = null;
   public  float            m_CloudHeight = 1.0f;

   private Vector3[]        m_WorkingVertices;
   private Vector3[]        m_WorkingNormals;

   /// <summary>
   /// Six entries per face: the face's three corner vertices, stored twice. The first copy is used
   /// for the top of the prism and the second for the bottom.
   /// </summary>
   private Vector3[]        m_Normals;
   private Vector3[]        m_Centers;
   private float[]          m_TrueScales;
   /// <summary>
   /// m_TrueScales eases toward m_Targets in scaled game time. m_Scales follows m_TrueScales, or 0
   /// for faces facing away, in unscaled time, and is the value actually drawn.
   /// </summary>
   private float[]          m_Scales;

   private float[]          m_Targets;

   /// <summary>
   /// A random value in [0,1] per face, used to pick the prism's thickness between Cloud Depth Min
   /// and Max.
   /// </summary>
   private float[]          m_Heights;

   private bool             m_Paused = true;

   private Mesh             m_Mesh;

   private Vector3[] m_CloudData;
   private Vector4[] m_CloudPoses;

   void Awake()
   {
      // A second instance removes only this component, not its GameObject.
      if (s_Shared != null)
      {
         Object.Destroy(this);
         return;
      }
      s_Shared = this;
   }

   void Start()
   {
      Surface.EnsureLoaded();
      Surface surface = Surface.CreateFromIcosohedron(m_Subdivisions);

      // The cloud object is a separate root object, not a child of this one, which is why Enable
      // toggles both.
      m_CloudObject = new GameObject("Clouds");
      m_CloudObject.transform.localPosition = Vector3.zero;
      m_CloudObject.transform.localScale    = Science.OneVec;
      MeshRenderer mr = m_CloudObject.AddComponent<MeshRenderer>();
      mr.material = m_CloudMaterial;

      m_Mesh = new Mesh();

      int faceCount = surface.m_Faces.Count;

      // Each group of 6 vertices uses 24 indices (8 triangles), so 4800 vertices need 4800 * 4
      // indices.
      int[] tris = new int[c_WorkingVertSize * 4];
      m_WorkingVertices = new Vector3[c_WorkingVertSize];
      m_WorkingNormals = new Vector3[c_WorkingVertSize];

      Vector2[] uvs = new Vector2[c_WorkingVertSize];

      m_TrueScales = new float[faceCount];
      m_Scales = new float[faceCount];
      m_Targets = new float[faceCount];
      m_Heights = new float[faceCount];

      m_Centers = new Vector3[faceCount];
      m_Normals = new Vector3[faceCount * 6];

      Vector2 uv0 = new Vector2(0, 0);
      Vector2 uv1 = new Vector2(1, 0);

      // Unused slots sit at the origin, so their triangles collapse to a point and draw nothing.
      for (int vI = 0; vI < c_WorkingVertSize; ++vI)
      {
         m_WorkingVertices[vI] = Vector3.zero;
         m_WorkingNormals[vI]  = Science.UnitX;
      }

      for (int tI = 0; tI < c_WorkingVertSize / 6; ++tI)
      {
         // Vertices 0 to 2 form the top triangle. Vertices 3 to 5 form the bottom one, wound in
         // reverse by listing 4 before 3. The next three pairs of triangles join matching top and
         // bottom edges into the prism's sides.
         int ind = tI * 24;
         int vInd = tI * 6;

         tris[ind + 0] = vInd + 0;
         tris[ind + 1] = vInd + 1;
         tris[ind + 2] = vInd + 2;
         tris[ind + 3] = vInd + 4;
         tris[ind + 4] = vInd + 3;
         tris[ind + 5] = vInd + 5;
         
         tris[ind + 6] = vInd + 0;
         tris[ind + 7] = vInd + 1 + 3;
         tris[ind + 8] = vInd + 1;
         tris[ind + 9] = vInd + 0;
         tris[ind +10] = vInd + 3;
         tris[ind +11] = vInd + 1 + 3;
         
         tris[ind +12] = vInd + 1;
         tris[ind +13] = vInd + 2 + 3;
         tris[ind +14] = vInd + 2;
         tris[ind +15] = vInd + 1;
         tris[ind +16] = vInd + 1 + 3;
         tris[ind +17] = vInd + 2 + 3;
         
         tris[ind +18] = vInd + 2;
         tris[ind +19] = vInd + 3;
         tris[ind +20] = vInd + 0;
         tris[ind +21] = vInd + 2;
         tris[ind +22] = vInd + 2 + 3;
         tris[ind +23] = vInd + 3;

         // Top vertices get u = 0 and bottom vertices u = 1, so the material can tell the two
         // surfaces apart.
         uvs[tI * 6 + 0] = uv0;
         uvs[tI * 6 + 1] = uv0;
         uvs[tI * 6 + 2] = uv0;
         uvs[tI * 6 + 3] = uv1;
         uvs[tI * 6 + 4] = uv1;
         uvs[tI * 6 + 5] = uv1;
      }

      for (int i = 0; i < faceCount; ++i)
      {
         m_Heights[i] = Random.Range(0.0f, 1.0f);

         Face f = surface.m_Faces[i];

         m_Normals[i * 6 + 0] = surface.m_Vertices[f.m_Vertices[0]];
         m_Normals[i * 6 + 1] = surface.m_Vertices[f.m_Vertices[1]];
         m_Normals[i * 6 + 2] = surface.m_Vertices[f.m_Vertices[2]];
         
         m_Normals[i * 6 + 3] = surface.m_Vertices[f.m_Vertices[0]];
         m_Normals[i * 6 + 4] = surface.m_Vertices[f.m_Vertices[1]];
         m_Normals[i * 6 + 5] = surface.m_Vertices[f.m_Vertices[2]];

         m_Centers[i] = f.m_Centroid;
      }
      // The index buffer and UVs are set only here. Update later rewrites just the vertices and
      // normals in the same slots.
      m_Mesh.vertices = m_WorkingVertices;
      m_Mesh.normals  = m_WorkingNormals;
      m_Mesh.uv       = uvs;
      m_Mesh.SetTriangles(tris, 0);

      MeshFilter mf = m_CloudObject.AddComponent<MeshFilter>();
      mf.mesh = m_Mesh;

      if (PlayerPrefs.GetInt(GameController.c_PrefCloudsEnabled, 1) == 0)
      {
         CloudController.Enable(false);
      }
   }

   void Update()
   {
      if (m_Paused)
      {
         return;
      }

      PlanetManager planet = GameController.GetActivePlanet();
      if (planet == null)
      {
         return;
      }

      TweakGroup tweak = Tweak.GetGroup("Clouds");
      float dt = Time.deltaTime;
      // Keeps the step from growing faster than Max Time Scale times real time. For example, with
      // unscaled 0.02 s and Max Time Scale 2, dt is at most 0.04.
      dt = Mathf.Min(dt, Time.unscaledDeltaTime * (float)tweak["Max Time Scale"]);

      UpdateCloudData(tweak, dt);
      SetTargets(tweak);
      
      float maxScale   = (float)tweak["Max Scale"];
      float changeChance = (float)tweak["Change Chance"];
      float scaleUpSpeed = (float)tweak["Scale Up Speed"];
      float scaleDownSpeed = (float)tweak["Scale Down Speed"];
      float artSpeed = (float)tweak["Scale Artificial Speed"];
      float depthMax   = (float)tweak["Cloud Depth Max"];
      float depthMin   = (float)tweak["Cloud Depth Min"];
      float minDot     = (float)tweak["Cam Dot Min"];

      Vector3 camDir = Camera.main.transform.forward;
      Vector3 localDir = planet.transform.worldToLocalMatrix.MultiplyVector(camDir);

      int occupiedVertices = 0;
      // Faces reached after the buffer is full are skipped for the whole frame, including their
      // scale updates.
      for (int i = 0; i < m_TrueScales.Length && occupiedVertices < c_WorkingVertSize; ++i)
      {
         // Growing and shrinking use separate speeds, chosen by which side of the target the true
         // scale is on.
         float scaleSpeed = m_TrueScales[i] > m_Targets[i] ? scaleDownSpeed : scaleUpSpeed;
         m_TrueScales[i] = Science.Delt(m_TrueScales[i], m_Targets[i], dt * scaleSpeed);

         // Automatically scale down if off-planet
         float dot = Vector3.Dot(m_Centers[i], localDir);
         // localDir is the camera's forward direction in planet space. A face whose centre
         // direction has a dot product with it below Cam Dot Min is faded out, whatever its
         // target.
         bool offPlanet = dot < minDot;

         float targetVal = m_TrueScales[i];
         if (offPlanet)
         {
            targetVal = 0.0f;
         }
         float oldScale = m_Scales[i];
         m_Scales[i] = Science.Delt(m_Scales[i], targetVal, Time.unscaledDeltaTime * artSpeed);

         // A face with zero drawn scale uses no slots, so visible prisms are packed at the front
         // of the buffer.
         if (m_Scales[i] > 0.0f)
         {
            float heightMag = Mathf.Lerp(depthMin, depthMax, m_Heights[i]);
            // For example, a heightMag of 0.2 pushes the top corners out to 1.1 times the corner
            // vector and pulls the bottom ones in to 0.9.
            float upMag     = 1.0f + heightMag * 0.5f;
            float downMag   = 1.0f - heightMag * 0.5f;

            Vector3 center = m_Centers[i];

            m_WorkingNormals[occupiedVertices + 0] = m_Normals[i * 6 + 0];
            m_WorkingNormals[occupiedVertices + 1] = m_Normals[i * 6 + 1];
            m_WorkingNormals[occupiedVertices + 2] = m_Normals[i * 6 + 2];
            m_WorkingNormals[occupiedVertices + 3] = m_Normals[i * 6 + 0];
            m_WorkingNormals[occupiedVertices + 4] = m_Normals[i * 6 + 1];
            m_WorkingNormals[occupiedVertices + 5] = m_Normals[i * 6 + 2];

            // Each corner is interpolated from the face centroid toward the scaled corner, capped
            // at Max Scale. A scale of 0 collapses the prism onto the centroid, and the result is
            // multiplied by m_CloudHeight.
            m_WorkingVertices[occupiedVertices + 0] = Vector3.Lerp(center, m_Normals[i * 6 + 0] * upMag, Mathf.Min(maxScale, m_Scales[i])) * m_CloudHeight;
            m_WorkingVertices[occupiedVertices + 1] = Vector3.Lerp(center, m_Normals[i * 6 + 1] * upMag, Mathf.Min(maxScale, m_Scales[i])) * m_CloudHeight;
            m_WorkingVertices[occupiedVertices + 2] = Vector3.Lerp(center, m_Normals[i * 6 + 2] * upMag, Mathf.Min(maxScale, m_Scales[i])) * m_CloudHeight;
            
            m_WorkingVertices[occupiedVertices + 3] = Vector3.Lerp(center, m_Normals[i * 6 + 0] * downMag, Mathf.Min(maxScale, m_Scales[i])) * m_CloudHeight;
            m_WorkingVertices[occupiedVertices + 4] = Vector3.Lerp(center, m_Normals[i * 6 + 1] * downMag, Mathf.Min(maxScale, m_Scales[i])) * m_CloudHeight;
            m_WorkingVertices[occupiedVertices + 5] = Vector3.Lerp(center, m_Normals[i * 6 + 2] * downMag, Mathf.Min(maxScale, m_Scales[i])) * m_CloudHeight;

            occupiedVertices += 6;
         }
      }

      // Clears slots left over from the previous frame, which may have had more visible faces.
      for(; occupiedVertices < c_WorkingVertSize; ++occupiedVertices)
      {
         m_WorkingVertices[occupiedVertices] = Vector3.zero;
         m_WorkingNormals[occupiedVertices]  = Science.UnitX;
      }

      m_Mesh.vertices = m_WorkingVertices;
      m_Mesh.normals   = m_WorkingNormals;
   }

   public void UpdateCloudData(TweakGroup t, float dt)
   {
      // Changing Num Clouds discards every cloud and re-rolls them. Each cloud holds three random
      // values: azimuth fraction (x), speed pick (y) and radius pick (z).
      int numClouds = (int)t["Num Clouds"];
      if (m_CloudData == null || numClouds != m_CloudData.Length)
      {
         m_CloudData = new Vector3[numClouds];
         m_CloudPoses = new Vector4[numClouds];

         for (int i = 0; i < numClouds; ++i)
         {
            Vector3 data = Vector3.zero;
            data[0] = Random.Range(0.0f, 1.0f);
            data[1] = Random.Range(0.0f, 1.0f);
            data[2] = Random.Range(0.0f, 1.0f);

            m_CloudData[i] = data;
         }
      }

      float maxSpeed = (float)t["Max Speed"];
      float minSpeed = (float)t["Min Speed"];

      for (int i = 0; i < m_CloudData.Length; ++i)
      {
         Vector3 d = m_CloudData[i];
         // Azimuth advances by a speed between Min and Max Speed and wraps into [0,1). For
         // example, 0.95 + 0.1 gives 1.05, which becomes 0.05.
         d.x += dt * Mathf.Lerp(minSpeed, maxSpeed, d.y);
         d.x -= Mathf.Floor(d.x);
         m_CloudData[i] = d;
      }
   }

   public void SetTargets(TweakGroup t)
   {
      float maxEleHalf = Mathf.Deg2Rad * (float)t["Max Elevation"];
      float maxRad = (float)t["Max Radius"];
      float minRad = (float)t["Min Radius"];

      for (int i = 0; i < m_CloudData.Length; ++i)
      {
         Vector3 data = m_CloudData[i];
         float elevation = 0;
         if (m_CloudData.Length > 1)
         {
            // Clouds are spread evenly by index from -Max Elevation to +Max Elevation (given in
            // degrees). For example, 3 clouds get -max, 0 and +max. With a single cloud the
            // fraction stays 0, which gives -max.
            elevation = i / (m_CloudData.Length - 1.0f);
         }
         elevation = (elevation * 2.0f - 1.0f) * maxEleHalf;

         float azimuth   = data.x * 2.0f * Mathf.PI;
         float radZ      = Mathf.Sin(elevation);
         float radius    = Mathf.Sqrt(1.0f - radZ * radZ);

         float radX      = Mathf.Sin(azimuth);
         float radY      = Mathf.Cos(azimuth);

         // xyz is a point on the unit sphere at that azimuth and elevation. w holds the cloud's
         // radius.
         m_CloudPoses[i].x = radX * radius;
         m_CloudPoses[i].y = radY * radius;
         m_CloudPoses[i].z = radZ;
         m_CloudPoses[i].w = Mathf.Lerp(minRad, maxRad, data.z);
      }

      for (int i = 0; i < m_Targets.Length; ++i)
      {
         m_Targets[i] = 0.0f;
         for (int j = 0; j < m_CloudPoses.Length; ++j)
         {
            // The Vector4 converts to a Vector3 here, so w is dropped from the distance.
            float dist = Vector3.Distance(m_Centers[i], m_CloudPoses[j]);
            if (dist < m_CloudPoses[j].w)
            {
               // Coverage is 0 at the cloud's edge and reaches 1 at 70% of its radius. For
               // example, with w = 0.5 and dist = 0.425 it is (0.5 - 0.425) / (0.5 - 0.35) = 0.5.
               // Overlapping clouds keep the largest value.
               m_Targets[i] = Mathf.Max(m_Targets[i], Mathf.InverseLerp(m_CloudPoses[j].w, m_CloudPoses[j].w * 0.7f, dist));
            }
         }
      }
   }

   public void SnapToTargets()
   {
      for (int i = 0; i < m_TrueScales.Length; ++i)
      {
         m_TrueScales[i] = m_Targets[i];
      }
   }

   public void StartAtZero()
   {
      for (int i = 0; i < m_Scales.Length; ++i)
      {
         m_Scales[i] = 0.0f;
      }
   }

   public static void Reset()
   {
      CloudController.s_Shared.ResetLocal();
   }

   private void ResetLocal()
   {
      m_Paused = true;

      // Before Start has run there are no arrays to clear, so only the pause takes effect.
      if (m_Mesh == null)
      {
         return;
      }

      for (int i = 0; i < m_TrueScales.Length; ++i)
      {
         m_TrueScales[i] = 0;
      }

      for (int i = 0; i < m_WorkingVertices.Length; ++i)
      {
         m_WorkingVertices[i] = Vector3.zero;
      }

      // Only positions are pushed. Zeroed vertices collapse every prism until Update runs again
      // after Resume.
      m_Mesh.vertices    = m_WorkingVertices;
   }

   public static void Resume()
   {
      CloudController.s_Shared.m_Paused = false;
      TweakGroup t = Tweak.GetGroup("Clouds");
      CloudController.s_Shared.UpdateCloudData(t, Time.deltaTime);
      CloudController.s_Shared.SetTargets(t);
      // True scales jump straight to coverage, while drawn scales start at 0. Clouds therefore
      // grow in at Scale Artificial Speed instead of easing up from nothing.
      CloudController.s_Shared.SnapToTargets();
      CloudController.s_Shared.StartAtZero();
   }

   public static void Enable(bool v)
   {
      CloudController.s_Shared.gameObject.SetActive(v);
      CloudController.s_Shared.m_CloudObject.SetActive(v);
   }
}
