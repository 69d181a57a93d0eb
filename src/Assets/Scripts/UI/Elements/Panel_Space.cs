/*
 * Space map panel that keeps, under one Content object, an icon for each planet and a route line
 * for each ship on a colonization or trade mission, and syncs both with GameController every
 * frame. Dragging pans Content, the mouse wheel zooms it, and CenterOnPosition starts a glide that
 * slows down as it arrives; each of these also nudges the star background. A route drag runs
 * through StartRoute, SetHoverDestination and FinishRoute, and while it lasts Update keeps the
 * working route and a launch marker under the cursor. The static methods act on the last
 * constructed instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Panel_Space : MonoBehaviour
{
	public static Panel_Space		s_Shared;
	public GameObject				m_Content;
	public UIStarRoute				m_WorkingStarRoute;
	
	List< UIPlanet >				m_PlanetIcons;
	List< UIStarRoute >				m_RouteIcons;
	Vector3							m_CenteringVec;
	bool							m_WorldViewRequested;
	
	public Panel_Space()
	{
		// Each construction overwrites the shared instance that the static methods use.
		s_Shared = this;
		m_PlanetIcons = new List< UIPlanet >();
		m_RouteIcons = new List< UIStarRoute >();
	}

	public static Panel_Space Shared()
	{
		return s_Shared;
	}

	public void Awake()
	{
		CreateAll();
	}
	
	// Highest level creation
	private UIPlanet CreatePlanetIcon( PlanetManager source )
	{
		UIPlanet element = Utils.LoadUIElement< UIPlanet >( "PlanetSprite", m_Content.transform );
		element.m_Planet = source;
		element.SetDepth( 100 );
		return element;
	}
	
	private bool NeedsRouteIcon( Ship ship )
	{
		if (ship == null)
		{
			return false;
		}
		return ship.OnColonizationMission() || ship.OnTradeMission();
	}
	
	private UIStarRoute CreateRouteIcon( Ship ship )
	{
		// Ships with no mission get null, which CreateAll still adds to m_RouteIcons;
		// HandleNewcomers skips these null entries and the end of Update clears them.
		UIStarRoute element = null;
		
		if (NeedsRouteIcon( ship ))
		{
			element = Utils.LoadUIElement< UIStarRoute >( "StarRoute", s_Shared.m_Content.transform );
			element.m_Ship = ship;
			// Both ends are looked up among the existing planet icons, so planet icons must be
			// created first; a planet without an icon leaves that end null.
			element.m_PlanetA = GetIconForPlanet( ship.m_HomePlanet );
			element.m_PlanetB = GetIconForPlanet( ship.m_TargetPlanet );
		}
		
		return element;
	}
	
	public UIPlanet GetIconForPlanet( PlanetManager planet )
	{
		for ( int i = 0; i < m_PlanetIcons.Count; ++i )
		{
			if (m_PlanetIcons[ i ].m_Planet == planet)
			{
				return m_PlanetIcons[ i ];
			}
		}
		return null;
	}

	public void CreateAll()
	{
		if (m_Content)
		{
			// Destroying the old Content also destroys every icon under it, so the lists are
			// replaced rather than cleared.
			Destroy( m_Content );
		}
		
		m_PlanetIcons = new List< UIPlanet >();
		m_RouteIcons = new List< UIStarRoute >();
		m_Content = Utils.LoadUIWidget( transform, "Content" ).gameObject;
		
		// First create all the planets.
		List< PlanetManager > planets = GameController.GetPlanets();
		for ( int i = 0; i < planets.Count; ++i )
		{
			PlanetManager p = planets[ i ];
			UIPlanet pi = CreatePlanetIcon( p );
			m_PlanetIcons.Add( pi );
		}
		
		// Next, create all the ships.
		List< Ship > ships = GameController.GetShips();
		for ( int i = 0; i < ships.Count; ++i )
		{
			Ship s = ships[ i ];
			UIStarRoute route = CreateRouteIcon( s );
			m_RouteIcons.Add( route );
		}
		PositionPlanetIcons();
	}

	private void Update()
	{
		HandleNewcomers();
		PositionPlanetIcons();

		if (m_WorkingStarRoute)
		{
			// Position the new route properly, show some hints
			Vector3 mouse = Input.mousePosition;
			// Converts the mouse into Content's local space: center on the screen, remove the pan,
			// divide by the zoom. E.g. a mouse 200 px right of center, with Content at (100, 0)
			// and scale 2, gives (50, 0).
			Vector3 to_pos = new Vector3( mouse.x - (Screen.width * 0.5f), mouse.y - (Screen.height * 0.5f), 0.0f );
			to_pos -= m_Content.transform.localPosition;
			to_pos /= m_Content.transform.localScale.x;
			m_WorkingStarRoute.SetPosition( m_WorkingStarRoute.m_PlanetA.transform.localPosition, to_pos );

			// Show a marker to indicate launch
			PropertyMarker pm = MenuController.GetPropertyMarker();
			pm.SetIcon( AtlasCommonNames.Ship );
			pm.ClearErrorIndicators();
			pm.SetText( "Launch ship", Color.white );

			if (!pm.gameObject.activeSelf)
			{
				// Running Update right after activation snaps the marker to the cursor on this
				// frame rather than the next.
				pm.gameObject.SetActive( true );
				pm.Update();
			}
			
			if (m_WorkingStarRoute.m_PlanetB && m_WorkingStarRoute.m_PlanetB != m_WorkingStarRoute.m_PlanetA)
			{
				pm.SetText( Localize.Text( "Mission to:" ) + m_WorkingStarRoute.m_PlanetB.m_Planet.m_PlanetName, Color.white );
			}

			// Check for indicators if you can launch or not. If not, show that.
			if (m_WorkingStarRoute.m_PlanetA && !m_WorkingStarRoute.m_PlanetA.m_Planet.CanLaunchShips())
			{
				// This is set after the destination text, so a missing launchpad replaces that
				// text in red.
				pm.SetText( Localize.Text( "Launchpad required" ), Color.red );
			}
		}
		
		HandleZoom();
		HandleCentering();
		
		// A world view request waits until any centering glide has fully finished.
		if (m_WorldViewRequested && m_CenteringVec.sqrMagnitude <= 0.0f)
		{
			CameraController.GoToWorldView();
		}
		
		// Clear garbage out of the list.
		m_RouteIcons.RemoveAll( x => !x || x.gameObject == null );
	}
	
	private void HandleZoom()
	{
		TweakGroup tweaks = Tweak.GetGroup( "UI Space" );
	
		float scroll = Input.GetAxis( "Mouse ScrollWheel" );
		scroll *= (float)tweaks[ "Mouse Wheel Speed" ];
		// Unscaled time keeps zooming responsive even when the game's time scale is zero.
		scroll *= Time.unscaledDeltaTime;
		
		float old_zoom = m_Content.transform.localScale.x;
		float new_zoom = Mathf.Clamp( old_zoom + scroll, (float)tweaks[ "Min Zoom" ], (float)tweaks[ "Max Zoom" ] );
		
		if (new_zoom != old_zoom)
		{
			m_Content.transform.localScale = Science.OneVec * new_zoom;
			// Scaling the offset by the zoom ratio keeps the content point at screen center fixed:
			// at offset (50, 0), zooming from 1 to 2 moves Content to (100, 0).
			m_Content.transform.localPosition = m_Content.transform.localPosition * (new_zoom / old_zoom);

			// Panning the planets across the stars based upon zoom. This ends up proportional to size of planet icon.
			// Downscaled heavily.
			Vector3 motion = (Vector3)tweaks[ "Star Motion On Zoom" ];
			motion *= (new_zoom - old_zoom);
			BackgroundController.ApplyMovement( motion );
		}
	}
	
	static public void RequestWorldView()
	{
		s_Shared.m_WorldViewRequested = true;
	}
	
	static public void CenterOnPosition( Vector3 pos )
	{
		// Stores the remaining travel for Content to reach localPosition -pos; HandleCentering
		// uses it up over later frames.
		s_Shared.m_CenteringVec = -pos - s_Shared.m_Content.transform.localPosition;
	}
	
	private void HandleCentering()
	{
		if (m_CenteringVec.sqrMagnitude <= 0.0f)
		{
			return;
		}

		TweakGroup tweaks = Tweak.GetGroup( "UI Space" );
		// A speed of sqrt(2 * distance * accel) is the speed from which a constant deceleration
		// stops exactly at the target, so the glide slows as it nears the target; e.g. distance
		// 100 and accel 50 give 100 units per second.
		float vel = Mathf.Sqrt( 2.0f * m_CenteringVec.magnitude * (float)tweaks[ "Centering Accel" ] ) * Time.unscaledDeltaTime;

		// Clamping to the remaining vector prevents overshoot, and once a step covers the whole
		// vector it becomes exactly zero, which ends the glide.
		Vector3 translate = Vector3.ClampMagnitude( m_CenteringVec, vel );
		m_Content.transform.localPosition += translate;
		m_CenteringVec -= translate;		
	}
	
	private void HandleNewcomers()
	{
		// First create any new planets.
		List< PlanetManager > planets = GameController.GetPlanets();
		// Starts at the current icon count, so only planets added since the last pass get icons;
		// this depends on the planet list growing only at its end.
		for ( int i = m_PlanetIcons.Count; i < planets.Count; ++i )
		{
			PlanetManager p = planets[ i ];
			UIPlanet pi = CreatePlanetIcon( p );
			m_PlanetIcons.Add( pi );
		}
		
		// Next, create any new ships.
		List< Ship > ships = GameController.GetShips();
		for ( int i = 0; i < ships.Count; ++i )
		{
			Ship s = ships[ i ];
			if (!NeedsRouteIcon( ships[ i ] ))
			{
				continue;
			}
			bool is_new = true;
			// Linear search for an icon that already tracks this ship; ships that have one are
			// skipped.
			for ( int j = 0; j < m_RouteIcons.Count; ++j )
			{
				if (m_RouteIcons[ j ] == null)
				{
					continue;
				}
				if (m_RouteIcons[ j ].m_Ship == s)
				{
					is_new = false;
					break;
				}
			}
			if (is_new)
			{
				UIStarRoute route = CreateRouteIcon( s );
				m_RouteIcons.Add( route );
			}
		}
		
		// Next, delete invalid route ships
		for ( int i = 0; i < m_RouteIcons.Count; ++i )
		{
			if (m_RouteIcons[ i ] == null)
			{
				continue;
			}
			if (!NeedsRouteIcon( m_RouteIcons[ i ].m_Ship ))
			{
				// Remove it!
				Destroy( m_RouteIcons[ i ].gameObject );
				// Decrementing i revisits the index that the next entry shifted into.
				m_RouteIcons.RemoveAt( i );
				--i;
			}
		}
	}
	
	private void PositionPlanetIcons()
	{
		TweakGroup tweaks = Tweak.GetGroup( "UI Space" );
		float size_scale = (float)tweaks[ "Planet Size Scale" ];
		float space_scale = (float)tweaks[ "Planet Space Scale" ];

		for ( int i = 0; i < m_PlanetIcons.Count; ++i )
		{
			UIPlanet planet = m_PlanetIcons[ i ];
			planet.MatchPosition( size_scale, space_scale );
		}
	}
	
	public void OnDrag( Vector2 delta )
	{
		TweakGroup tweaks = Tweak.GetGroup( "UI Space" );
		Vector3 motion = new Vector3( delta.x, delta.y, 0.0f );
		m_Content.transform.localPosition += motion;

		// Panning the planets across the stars based on drag.
		float mpx = (float)tweaks[ "Star Motion On Drag" ] / (float)Screen.width;
		Vector3 total = motion * mpx;
		BackgroundController.ApplyMovement( total );
	}

	public void OnEnable()
	{
		m_WorldViewRequested = false;
	}
	
	public void OnDisable()
	{
		for ( int i = 0; i < m_PlanetIcons.Count; ++i )
		{
			m_PlanetIcons[ i ].Reset();
		}
	}
	
	public static void SetHoverDestination( UIPlanet dest )
	{
		if (s_Shared.m_WorkingStarRoute)
		{
			s_Shared.m_WorkingStarRoute.m_PlanetB = dest;
		}
	}
	
	public static UIStarRoute StartRoute( UIPlanet source )
	{
		UIStarRoute route = Utils.LoadUIElement< UIStarRoute >( "StarRoute", s_Shared.m_Content.transform );
		route.m_PlanetA = source;
		// The new route becomes the one that Update stretches from the source to the cursor until
		// FinishRoute.
		s_Shared.m_WorkingStarRoute = route;
		return route;
	}
	
	public static void FinishRoute( UIPlanet target )
	{
		PropertyMarker pm = MenuController.GetPropertyMarker();
		pm.gameObject.SetActive( false );
		if (!s_Shared.m_WorkingStarRoute)
		{
			return;
		}

		// Access planet from the route because target could be null.
		PlanetManager planet = s_Shared.m_WorkingStarRoute.m_PlanetA.m_Planet;
		// Cancels when released over no planet or over the source itself, or when the source
		// cannot launch ships.
		if (!target || target == s_Shared.m_WorkingStarRoute.m_PlanetA || !planet.CanLaunchShips())
		{
			// Just destroy the sprite because it doesn't save anything.
			Destroy( s_Shared.m_WorkingStarRoute.gameObject );
			s_Shared.m_WorkingStarRoute = null;
			return;
		}

		// If this is a valid route, notify the world about it.
		// Save off all the data you will need, because this current object will be destroyed.
		UIStarRoute final_route = s_Shared.m_WorkingStarRoute;
		s_Shared.m_WorkingStarRoute = null;
		
		final_route.m_PlanetB = target;
		PlanetManager dest_planet = target.m_Planet;
		
		// A destination that is already colonized gets a trade mission; any other gets a
		// colonization mission.
		Ship.Type type = dest_planet.IsColonized() ? Ship.Type.TRADE : Ship.Type.COLONIZATION;
		Ship s = GameController.FindShipRoute( final_route.m_PlanetA.m_Planet, final_route.m_PlanetB.m_Planet, type );
		// Destroy takes effect at the end of the frame, so the fields of final_route can still be
		// read below.
		Destroy( final_route.gameObject );

		if (s)
		{
			return;
		}
		
		// Make a ship Point, Go! ("Clown Loop")
		switch (type)
		{
		case Ship.Type.COLONIZATION:
			InfoColonization.Create( null, final_route.m_PlanetA.m_Planet, final_route.m_PlanetB.m_Planet );
			break;
		case Ship.Type.TRADE:
			InfoTradeMission.Create( null, final_route.m_PlanetA.m_Planet, final_route.m_PlanetB.m_Planet );
			break;
		}
	}
}
