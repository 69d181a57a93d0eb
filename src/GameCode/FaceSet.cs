using UnityEngine;
using System.Collections.Generic;

public class FaceSet : List<Face>
{
	
	public FaceSet()
	{
		
	}
	
	/// <summary>
	/// Only boundary edges are built, from a face in the set to a neighbor outside it. Interior
	/// edges and null neighbors give nothing, and each boundary edge comes once, from its inside
	/// face.
	/// </summary>
	public EdgeSet CreateEdgeSet()
	{
		EdgeSet edge_set = new EdgeSet();
		
		for ( int j = 0; j < Count; j++ )
		{
			Face f = this[j];
			
			for ( int i = 0; i < f.m_Neighbors.Count; i++ )
			{
				Face n = f.GetNeighbor( i );
				
				if ( n == null || Contains( n ) )
				{
					continue;
				}
				
				Edge edge = new Edge( f, n );
				edge_set.Add( edge );
			}
		}
		
		return edge_set;
	}
	
	public List<int> GetUniqueVertList()
	{
		List<int> list = new List<int>();
		
		foreach ( Face face in this )
		{
			face.AddVertsToUniqueList( list );
		}
		
		return list;
	}
	
	/// <summary>
	/// These are faces next to the set but not in it, without duplicates. With a pool, only
	/// neighbors inside the pool are kept.
	/// </summary>
	public List<Face> GetUniqueNeighborList( FaceSet pool = null )
	{
		List<Face> list = new List<Face>();
		
		for ( int j = 0; j < Count; j++ )
		{
			Face f = this[j];
			
			for ( int i = 0; i < f.m_Neighbors.Count; i++ )
			{
				Face n = f.GetNeighbor( i );
				
				if ( list.Contains( n ) || Contains( n ) )
				{
					continue;
				}
				
				if ( pool != null && !pool.Contains( n ) )
				{
					continue;
				}
				
				list.Add( n );
			}
		}
		
		return list;
	}
	
	
	/// <summary>
	/// Grows a fan of faces sharing start_vertex over at most three passes. set.Count is re-read,
	/// so faces added during a pass are scanned in that same pass.
	/// </summary>
	public static FaceSet CreateByWalkingAroundVertex( Face start_face, int start_vertex )
	{
		FaceSet set = new FaceSet();
		
		set.Add( start_face );
		
		for ( int count = 0; count < 3; count++ )
		{
			bool is_first_time = true;
			
			for ( int i = 0; i < set.Count; i++ )
			{
				Face f = set[i];
				
				for ( int j = 0; j < f.m_Neighbors.Count; j++ )
				{
					Face neighbor = f.GetNeighbor( j );
					
					if ( neighbor.m_Vertices.Contains( start_vertex ) )
					{
						if ( !set.Contains( neighbor ) )
						{
							set.Add( neighbor );
							is_first_time = false;
						}
					}
				}
			}
			
			if ( is_first_time )
			{
				break;
			}
		}
		
		return set;
	}
	
	public FaceSet GetFacesAlignedWithVector( Vector3 v, float threshold )
	{
		FaceSet fs = new FaceSet();
		
		foreach ( Face f in this )
		{
			// The normalized centroid is the face's direction from the origin. With a unit v the
			// dot is a cosine, so a threshold of 0.5 keeps faces within 60 degrees.
			Vector3 centroid = f.GetCentroid().normalized;
			
			float dot = Vector3.Dot( v, centroid );
			
			if ( dot >= threshold )
			{
				fs.Add( f );
			}
		}
		
		return fs;
	}
	
	public void CalcCentroids()
	{
		for ( int i = 0; i < Count; i++ )
		{
			Face f = this[i];
			
			f.CalcCentroid();
		}
	}
	
	public void AssignElevation( float elevation )
	{
		for ( int i = 0; i < Count; i++ )
		{
			Face f = this[i];
			
			f.m_ElevationTier = elevation;
		}
	}
	
	public void ApplyPalette( float y )
	{
		Vector2 palette_uv = new Vector2( 0.0f, y );
		
		foreach ( Face f in this )
		{
			f.m_ElevationTier = y;
		  
			// All three corners get the same UV (0, y), so the whole face samples one point of the
			// palette.
			f.m_UVs[2] = f.m_UVs[1] = f.m_UVs[0] = palette_uv;
		}
	}
	
	public void GenerateGridVertices( float inset, ref List<Vector3> border_vertices, ref List<int> border_indices )
	{
		// An empty set leaves both lists as passed in. Otherwise they are replaced, not appended
		// to.
		if ( Count <= 0 )
		{
			return;
		}
		
		// create a new set of vertices, just for the borders we're adding
		border_vertices = new List<Vector3>( Count * 6 );
		border_indices = new List<int>( Count * 18 );
		
		// Every face is read against the first face's surface vertices.
		Surface surface = this[0].m_Surface;
		
		for ( int j = 0; j < Count; j++ )
		{
			Face f = this[j];
			
			// widen the vertices used by the face a little
			Vector3 v0 = surface.m_Vertices[f.m_Vertices[0]] * 1.0025f;
			Vector3 v1 = surface.m_Vertices[f.m_Vertices[1]] * 1.0025f;
			Vector3 v2 = surface.m_Vertices[f.m_Vertices[2]] * 1.0025f;
			
			// insetted3 = inset three borders per face
			Vector3 insetted0 = v0.Delt( f.m_Centroid, inset );
			Vector3 insetted1 = v1.Delt( f.m_Centroid, inset );
			Vector3 insetted2 = v2.Delt( f.m_Centroid, inset );
			
			// Each face adds 6 vertices (outer 0-2, inset 3-5) and 18 indices, which matches the
			// capacities above.
			int vert_count = border_vertices.Count;
			
			border_vertices.Add( v0 );
			border_vertices.Add( v1 );
			border_vertices.Add( v2 );
			border_vertices.Add( insetted0 );
			border_vertices.Add( insetted1 );
			border_vertices.Add( insetted2 );
			
			for ( int m = 0; m < 3; m++ )
			{
				// Two triangles per side join the outer and inset edges. For vert_count 0 and m 0
				// they are (0,1,3) and (1,4,3). For m 2 the indices wrap to (2,0,5) and (0,3,5).
				border_indices.Add( vert_count + ( m + 0 ) % 3 );
				border_indices.Add( vert_count + ( m + 1 ) % 3 );
				border_indices.Add( vert_count + ( m + 0 ) % 3 + 3 );
				
				border_indices.Add( vert_count + ( m + 1 ) % 3 );
				border_indices.Add( vert_count + ( m + 1 ) % 3 + 3 );
				border_indices.Add( vert_count + ( m + 0 ) % 3 + 3 );
			}
		}
	}
	
	/// <summary>
	/// Grows a random connected region from one random face, drawing only from this set. Returns at
	/// most limit faces when limit is at least 1, and always the start face when the set is
	/// non-empty.
	/// </summary>
	public FaceSet GrowFacesRandomly( int limit, float oneFaceAcceptChance = 0.5f, float twoFaceAcceptChance = 1.0f )
	{
		FaceSet ret = new FaceSet();
		
		if ( Count < 1 )
		{
			return ret;
		}
		
		var dict = this[0].m_Surface.GetVertexNeighboringFaceDictionary();
			
		ret.Add( this[Rando.Rng.Range( 0, Count )] );
		
		List<Face> neighbors = ret.GetUniqueNeighborList( this );
		
		foreach ( Face n in neighbors )
		{
			if ( !Contains(n))
			{
				Debug.Log( "Neighbor list contains a neighbor that shouldn't be allowed" );
			}
		}
		
		// don't let us get into an infinite loop with all the wacky acceptance things going on
		int breakout_count = limit * 2;
		
		// j starts at 1 because the start face already counts. Only rejected picks spend
		// breakout_count, so there are at most limit*2 rejections.
		for ( int j = 1; j < limit && breakout_count > 0; )
		{
			if ( neighbors.Count < 1 )
			{
				break;
			}
			
			Face candidate = neighbors[ Rando.Rng.Range( 0, neighbors.Count )];
			
			// See how many faces we're touched by
			Face original_candidate = null;
			int num = 0;
			
			// This assumes three neighbors per face. num counts how many already belong to the
			// region, and original_candidate is the last one found.
			for ( int i = 0; i < 3; i++ )
			{
				Face nnn = candidate.GetNeighbor( i );
				
				if ( ret.Contains( nnn ) )
				{
					original_candidate = nnn;
					num++;
				}
			}
			
			bool keep_looping = false;
			
			// A count other than 1 or 2 skips the acceptance roll.
			if ( num == 1 )
			{
				if ( !Rando.Rng.Chance( oneFaceAcceptChance ) )
				{
					keep_looping = true;
				}
			}
			else if ( num == 2 )
			{
				if ( !Rando.Rng.Chance( twoFaceAcceptChance ) )
				{
					keep_looping = true;
				}
			}
			
			if ( keep_looping )
			{
				breakout_count--;
				continue;
			}
			
			// ensure that the vertices not shared with the original candidate doesn't touch 2 other faces
			if ( num == 1 )
			{
				// With a single contact, the vertex opposite the shared edge must not be used by
				// any region face. Otherwise the candidate would also touch the region at that
				// corner.
				int vert = candidate.VertexNotSharedWithNeighbor( original_candidate );
				
				bool will_clobber = false;
				
				// now access the dictionary
				List<Face> faces_touching_vertex = dict[vert];
				
				// and make sure that 0 are currently included
				for ( int i = 0; i < faces_touching_vertex.Count; i++ )
				{
					if ( ret.Contains( faces_touching_vertex[i] ) )
					{
						will_clobber = true;
						break;
					}
				}
				
				if ( will_clobber )
				{
					breakout_count--;
					continue;
				}
			}
			
			if ( !Contains(candidate))
			{
				Debug.Log( "We've picked a face that shouldn't be picked.");
			}
			
			neighbors.Remove( candidate );
			
			for ( int i = 0; i < 3; i++ )
			{
				Face nn = candidate.GetNeighbor( i );
				
				if ( neighbors.Contains( nn ) )
				{
					continue;
				}
				
				if ( ret.Contains( nn ) )
				{
					continue;
				}
				
				if ( !Contains( nn ) ) 
				{
					continue;
				}
				
				neighbors.Add( nn );
			}
			
			foreach ( Face n in neighbors )
			{
				if ( !Contains(n))
				{
					Debug.Log( "Neighbor list contains a neighbor that shouldn't be allowed" );
				}
			}
			
			ret.Add( candidate );
			
			j++;
		}
		
		return ret;
	}
	
	/// <summary>
	/// List.Remove drops only the first occurrence, and faces not in the set are ignored.
	/// </summary>
	public void RemoveFaces( FaceSet faces )
	{
		foreach ( Face face in faces )
		{
			Remove( face );
		}
	}
	
	
	// Expands the face set by one "layer"
	public FaceSet IncludeNeighbors()
	{
		FaceSet faces = new FaceSet();
		
		if ( Count <= 0 )
		{
			return faces;
		}
		
		var dict = this[0].m_Surface.GetVertexNeighboringFaceDictionary();
		
		faces.AddRange( this );
		
		// A layer means every face sharing any vertex, not just an edge. The original faces stay
		// first, in order.
		foreach ( Face face in this )
		{
			for ( int i = 0; i < face.m_Vertices.Count; i++ )
			{
				int index = face.m_Vertices[i];
				
				List<Face> faces_using_vertex = dict[index];
				
				for ( int j = 0; j < faces_using_vertex.Count; j++ )
				{
					Face f = faces_using_vertex[j];
					
					if ( faces.Contains( f ) )
					{
						continue;
					}
					
					faces.Add( f );
				}
			}
		}
		
		return faces;
	}
	
	// searches for a face which has the same neighbors as the inquired face and adds it
	public void GrowWithOriginalNeighbors( Surface.GetFaceRequestParams options )
	{
		if ( Count < 1 )
		{
			return;
		}

		Surface surface = this[0].m_Surface;

		int subdivision = surface.GetSubdivisionLevel();
		int original_face_cnt = surface.GetNumOriginalFaces();
		
		// cnt is fixed here, so faces added during this call are not expanded. Only indices below
		// the original face count have an original face.
		for ( int i = 0, cnt = Count; i < cnt; i++ )
		{
			int index = surface.m_Faces.IndexOf( this[i] );
			
			if ( index >= original_face_cnt )
			{
				continue;
			}
			
			Face original_face = Surface.GetOriginalFace( subdivision, index );
			
			for ( int j = 0; j < 3; j++ )
			{
				int vertex = original_face.m_Vertices[j];
				
				// get the list of neighbors for this vertex
				short[] original_vertex_neighbors = Surface.GetOriginalVertexNeighbors( subdivision, vertex );
				
				for ( int k = 0; k < original_vertex_neighbors.Length; k++ )
				{
					// Negative entries name no face.
					if ( original_vertex_neighbors[k] < 0 )
					{
						continue;
					}
					
					Face f = surface.m_Faces[ original_vertex_neighbors[k] ];
					
					// always double check that we're only including faces that match the params
					if ( !Contains( f ) && f.MatchesParams( options ) )
					{
						Add( f );
					}
				}
			} // next vertex in the face
		} // next face in this set
	}
	
	// Removes faces from the edge of this set
	public FaceSet RemoveEdges( float percentToRemove = 1.0f )
	{
		FaceSet faces = new FaceSet();
		faces.AddRange( this );

		if ( Count == 0 )
		{
			return faces;
		}

		var dict = this[0].m_Surface.GetVertexNeighboringFaceDictionary();

		// find the faces that are touching the outside edges of the set
		List<Face> removables = new List<Face>();

		foreach ( Face face in this )
		{
			var is_edge = false;

			// Touching an outside face at a single vertex is enough to make this an edge face.
			for ( int i = 0; i < face.m_Vertices.Count; i++ )
			{
				int index = face.m_Vertices[i];
				
				List<Face> faces_using_vertex = dict[index];
				
				for ( int j = 0; j < faces_using_vertex.Count; j++ )
				{
					Face f = faces_using_vertex[j];
					
					// now check to see if the vertex is being touched by a face outside this faceset
					if ( !this.Contains(f))
					{
						is_edge = true;
						break; // no point in continuing to check all these faces
					}
				}

				if ( is_edge )
				{
					break;
				}
			}

			if ( is_edge )
			{
				removables.Add( face );
			}
		}

		// Now pluck faces out randomly from the set of removables
		for ( int j = 0, cnt = (int)( removables.Count * percentToRemove); j < cnt && removables.Count > 0; j++ )
		{
			// The removal count is truncated, so 7 edge faces at 0.5 remove 3. Only the returned
			// copy changes.
			int r = Rando.Rng.Range( 0, removables.Count );

			Face f = removables[r];

			faces.Remove( f );
			removables.RemoveAt( r );
		}
		
		return faces;
	}
	
	public FaceSet NibbleIn( int maxCnt )
	{
		FaceSet faces = new FaceSet();
		
		faces.AddRange( this );
		
		// Each pass removes at most one face, the first with exactly one neighbor in the set, then
		// rescans. Counting stops at 2, and faces with no neighbor in the set are kept.
		for ( int j = 0; j < maxCnt; j++ )
		{
			for ( int i = 0; i < faces.Count; i++ )
			{
				Face f = faces[i];

				// access only the original neighbors. (originally we used the surface copy of the function and included any kind of neighbor)
				int cnt = 0; 

				for ( int k = 0; k < f.m_Neighbors.Count && cnt < 2; k++ )
				{
					Face neighbor = f.GetNeighbor( k );
					
					// check if the neighbor is in the set
					if ( faces.Contains( neighbor ) )
					{
						cnt++;
					}
				}

				// if only one of three is in the set, remove it
				if ( cnt == 1 )
				{
					faces.RemoveAt( i );
					break;
				}
			}
		}
		
		return faces;
	}
	
	public FaceSet NibbleOut( int maxCnt, FaceSet workingSet )
	{
		FaceSet faces = new FaceSet();
		
		faces.AddRange( this );
		
		// Each pass adds at most one face, the first workingSet face outside the result that has
		// two or more neighbors in it.
		for ( int j = 0; j < maxCnt; j++ )
		{
			for ( int i = 0; i < workingSet.Count; i++ )
			{
				Face f = workingSet[i];

				if ( faces.Contains( f ) )
				{
					continue;
				}
				
				int cnt = 0; 
				
				for ( int k = 0; k < f.m_Neighbors.Count && cnt < 2; k++ )
				{
					Face neighbor = f.GetNeighbor( k );
					
					// check if the neighbor is in the set
					if ( faces.Contains( neighbor ) )
					{
						cnt++;
					}
				}
				
				// more than one face surrounds it, then add it
				if ( cnt >= 2 )
				{
					faces.Add( f );
					break;
				}
			}
		}
		
		return faces;
	}
	
	public void AddList( List<FaceSet> others )
	{
		for ( int i = 0; i < others.Count; i++ )
		{
			AddRange( others[i] );
		}
	}
}
