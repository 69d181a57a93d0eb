/*
 * Builds NGUI button menus from lists of CoreButtonData and sends their clicks to game commands,
 * building placement, info windows, time scale changes or nested submenus. A set placed in a scene
 * builds itself in Start from the list named by m_DataSet. Submenus come from Create, which builds
 * them at once and starts them at zero intro so that Update can grow them open. Clicks pass the
 * button's game object to OnClick, which maps it back to its data entry by index. Two static lists
 * are shared by all sets: the sets on screen and the pending notifications, and any change to the
 * notifications redraws the badge icons of every live set.
 */
using UnityEngine;
using System.Collections.Generic;

// Creates a set of buttons from a data set
public class CoreButtonSet : MonoBehaviour
{
	//-- Public
	[System.NonSerialized]
	public List<CoreButtonData> m_Data;
	public bool		m_HasChildNotifications;
	/// <summary>
	/// Set by Create. When true, SpawnElements adds a connector and a trailing back button, Layout
	/// places them, and Update runs the intro animation. When false, Start takes the background
	/// from this object's own UISprite.
	/// </summary>
	public bool		m_IsSubMenu;
	/// <summary>
	/// Key passed to FetchButtonData, such as "Main" or "Space", used when m_Data has not been
	/// given.
	/// </summary>
	public string	m_DataSet;					// Simple grouping of data

	//-- Private
	private UISprite					m_Background;
	private UISprite					m_Connector;	// Used for submenus
	private GameObject					m_Children;	// Parent for the buttons
	/// <summary>
	/// One button per m_Data entry in the same order, followed by the back button on submenus, so
	/// index i here and in m_Data name the same entry.
	/// </summary>
	private List<UIButton>				m_Buttons;
	/// <summary>
	/// Only non-mission entries get a CoreButton, so indices here fall behind m_Data after each
	/// mission entry; UpdateNotifications keeps its own counter for that.
	/// </summary>
	private List<CoreButton>			m_CoreButtons;
	/// <summary>
	/// Destroyed sets can stay in this list, so loops over it test each entry with Unity's null
	/// check.
	/// </summary>
	private static List<CoreButtonSet>  m_ActiveSets = new List<CoreButtonSet>();	// Active sets visible on screen
	/// <summary>
	/// Entries are compared only by type and target; AddNotification keeps them free of duplicates.
	/// </summary>
	private static List<CoreButtonData> m_Notifications = new List<CoreButtonData>();	// Notifications drawn on all buttons

	/// <summary>
	/// Keeps Start from building the set a second time when Create already did.
	/// </summary>
	private bool				m_Inited;
	/// <summary>
	/// Runs from 0 to 1; Update advances it and passes it to SetIntro.
	/// </summary>
	private float				m_IntroParam;		// For growing this from nothing, used for submenus
	/// <summary>
	/// Background width after Layout's padding, which is the width the intro grows to.
	/// </summary>
	private float				m_ProperWidth;		// Proper width of the background
	/// <summary>
	/// At most one submenu is kept per set; OnClick destroys the previous one before making
	/// another.
	/// </summary>
	private CoreButtonSet		m_SubList;			// Active submenu list out from this set

	public static CoreButtonSet Create( List<CoreButtonData> data, Transform transform )
	{
		UISprite background = Utils.LoadPrefab< UISprite >( "UI/CoreButtonSet/Background", transform );
		background.depth = -1;	// No real point to sorting this unless we want the background to hide behind the icon
		background.alpha = 0;	// Default to invisible

		CoreButtonSet item = background.gameObject.AddComponent<CoreButtonSet>();
		item.m_Background = background;
		item.m_Data = data;
		// Must be set before SpawnElements so that the connector and back button are created.
		item.m_IsSubMenu = true;

		// Order matters: Layout reads the buttons SpawnElements made and records m_ProperWidth,
		// which SetIntro then shrinks from; m_Inited keeps Start from rebuilding everything later.
		item.SpawnElements();
		item.Layout();
		item.AssignColors();
		item.m_Inited = true;
		item.m_IntroParam = 0;
		item.UpdateNotifications();
		item.SetIntro( 0 );	// make it invisible right away

		// Registered here because Start skips registration once m_Inited is set.
		m_ActiveSets.Add( item );
		return item;
	}

	public void SpawnElements()
	{
		// A set placed in a scene arrives here with m_Data null, since the field is not
		// serialized, so the list named by m_DataSet is fetched.
		if( m_Data == null )
			m_Data = FetchButtonData( m_DataSet );

		// Destroying the old wrapper removes every previous button, along with any submenu
		// parented under it, so calling this again rebuilds from scratch.
		if( m_Children )
			Destroy( m_Children );

		m_Children = Utils.AddChild( "Wrapper", transform, 0 );
		m_Buttons = new List< UIButton>();
		m_CoreButtons = new List<CoreButton>();

		for( int i = 0; i < m_Data.Count; ++i )
		{
			CoreButtonData.ButtonType type = m_Data[ i ].m_Type;
			// Mission entries get a plain button with no click handler and no CoreButton, so
			// clicks and notification badges pass them by.
			if( type == CoreButtonData.ButtonType.MISSION )
			{
				UIButton button = Utils.LoadPrefab< UIButton >( "UI/CoreButtonSet/MissionButton", m_Children.transform );
				m_Buttons.Add( button );
			}
			else
			{
				CoreButton item = Utils.LoadPrefab< CoreButton >( "UI/CoreButtonSet/Button", m_Children.transform );

				UIButton button = item.m_Button;
				item.m_LocTag = m_Data[ i ].m_Tooltip;
				item.m_LocBuilding = m_Data[ i ].m_Building;
				item.m_ShortCutAction = m_Data[ i ].m_ShortcutAction;
				item.m_ResearchUnlock = m_Data[ i ].m_ResearchReq;

				UISprite icon = item.m_Icon;
				icon.spriteName = m_Data[ i ].m_Icon;

				// The button's own game object is bound as the argument, so OnClick can find which
				// entry was pressed.
				EventDelegate e = new EventDelegate( this, "OnClick" );
				e.parameters[ 0 ].obj = button.gameObject;
				button.onClick.Add( e );

				m_Buttons.Add( button );
				m_CoreButtons.Add( item );
			}
		}

		if( m_IsSubMenu )	// Sub menus have a bit extra, notably a back button
		{
			m_Connector = Utils.LoadPrefab< UISprite >( "UI/CorebuttonSet/Connector", transform );
			// Added after all data buttons, so it sits at index m_Data.Count and maps to no data
			// entry.
			UIButton back = Utils.LoadPrefab< UIButton >( "UI/CoreButtonSet/ButtonClose", m_Children.transform );
			back.onClick.Add( new EventDelegate( this, "OnClose" ) );
			m_Buttons.Add( back );
		}
	}

	// Layout the inside of the box
	private void Layout()
	{
		// Registers this object with the tweak group under this method's name before reading the
		// layout values.
		TweakGroup group = Tweak.GetGroup( "CoreButtonSet" );
		group.Listen( gameObject, "Layout" );

		Vector3 pointer = ( Vector3 )group[ "buttonStartPos" ];
		// Each button is placed one buttonOffset past the last, and a mission entry adds
		// missionOffset first. With start (0,0), buttonOffset (50,0), missionOffset (20,0) and
		// entries LIST, LIST, MISSION, the buttons land at x 0, 50 and 120.
		for( int i = 0; i < m_Buttons.Count; ++i )
		{
			// The count check keeps the back button, whose index equals m_Data.Count, from reading
			// past the data.
			if( ( m_Data.Count > i ) && ( m_Data[ i ].m_Type == CoreButtonData.ButtonType.MISSION ) )
			{
				pointer += ( Vector3 )group[ "missionOffset" ];
			}

			m_Buttons[ i ].transform.localPosition = pointer;

			pointer += ( Vector3 )group[ "buttonOffset" ];
		}

		// Layout the 'close' button that is only in sub menus
		if( m_IsSubMenu )
		{
			// The back button is the last entry; it is placed again here from the data count,
			// which replaces where the loop put it.
			UIButton back = m_Buttons[ m_Buttons.Count - 1 ];
			back.transform.localPosition = ( Vector3)group[ "buttonStartPos" ] + ( Vector3 )group[ "buttonOffset" ] * m_Data.Count + ( Vector3 )group[ "buttonCloseOffset" ];

			m_Connector.transform.localPosition = ( Vector3 )group[ "connectorPos" ];

			SetIntro( 0 );	// Make it invisible right off the bat
		}

		// Center children and fit width
		UIWidgetExtensions.CenterChildren( m_Background, m_Children.transform, 0, 0, false );
		// Padding is added after CenterChildren has sized the background around the buttons.
		m_Background.width += ( int )group[ "backgroundWidth" ];
		m_Background.height += ( int )group[ "backgroundHeight" ];
        m_Background.bottomAnchor.absolute = ( int )group[ "Anchor Bottom" ];
        m_Background.topAnchor.absolute = ( int )group[ "Anchor Top" ];

		// Recorded after padding so that the intro grows back to this exact width.
		m_ProperWidth = m_Background.width;

		if( m_IsSubMenu )
		{
			SetIntro( 0 );	// This is done to make it invisible
		}
	}

	public void AssignColors()
	{
		TweakGroup group = Tweak.GetGroup( "UIColorPalette" );
		group.Listen( gameObject, "AssignColors" );

		m_Background.color = ( Color )group[ "Background Default" ];
		if( m_Connector != null )
		{
			m_Connector.color = ( Color )group[ "Background Default" ];
		}
	}

	// Searches all the buttons in the active sets then returns the world position of it
	public static bool FindButtonWorldPos( string target, Vector3 offset, out Vector3 pos )
	{
		// Scans sets in list order and returns the first entry whose target matches, so a target
		// found in several sets resolves to the set registered earliest.
		for( int i = 0; i < m_ActiveSets.Count; ++i )
		{
			CoreButtonSet set = m_ActiveSets[ i ];
			if( !set )
			{
				continue;
			}
			// Index b is shared by m_Data and m_Buttons, because SpawnElements adds them in the
			// same order.
			for( int b = 0; b < set.m_Data.Count; ++b )
			{
				if( set.m_Data[ b ].m_Target == target )
				{
					Transform t = set.m_Buttons[ b ].transform;
					// The offset is in the button's local space; an offset of zero gives the
					// button's own world position.
					pos = t.localToWorldMatrix.MultiplyPoint( offset );
					return true;
				}
			}
		}

		pos = Vector3.zero;
		return false;
	}

	// Goes away
	public void OnClose()
	{
		// Removed first so that notification updates and FindButtonWorldPos stop seeing this set.
		m_ActiveSets.Remove( this );
		Destroy( gameObject );
	}

	public void OnClick( GameObject go )
	{
		if( m_Data == null )
			m_Data = FetchButtonData( m_DataSet );

		TweakGroup g = Tweak.GetGroup( "CoreButtonSet" );

		// The game object was passed up, find what we clicked on
		for( int i = 0; i < m_Buttons.Count; ++i )
		{
			if( m_Buttons[ i ].gameObject == go )
			{
				CoreButtonData d = m_Data[ i ];
				switch( d.m_Type )
				{
					case CoreButtonData.ButtonType.ACTION:
						{
							PropertyMarker marker = MenuController.GetPropertyMarker();
							marker.SetIcon( d.m_Icon );
							marker.Update();
							HandleAction( d.m_Target );
							break;
						}

					case CoreButtonData.ButtonType.BUILDING:
						{
							// If the button has a research requirement and the research is not done, can't build it
							if( !DebugController.UnlockAllBuildings )
							{
								if( ( null != d.m_ResearchReq ) && !GameController.IsResearchComplete( d.m_ResearchReq ) )
								{
									// Breaking out of the switch here leaves the menu open and
									// spawns nothing.
									break;
								}
								else if( d.m_Building.m_MinPopulation > 0 && d.m_Building.m_MinPopulation > GameController.GetUniversalPopulation() )
								{
									break;
								}
							}

							PropertyMarker marker = MenuController.GetPropertyMarker();
							marker.SetIcon( d.m_Icon );
							marker.Update();
							HandleBuilding( d.m_Target );
							break;
						}

					case CoreButtonData.ButtonType.MENU:
						{
							HandleMenu( d.m_Target );
							break;
						}

					case CoreButtonData.ButtonType.TIME:
						{
							float f;
							// Targets are the strings "0", "1", "2" and "5" from the Speed list; a
							// target that does not parse changes nothing.
							if( float.TryParse( d.m_Target, out f ) )
							{
								GameController.SetTimeScale( f );
							}

							break;
						}

					case CoreButtonData.ButtonType.LIST:
						{
							List< CoreButtonData > subdata = FetchButtonData( d.m_Target );

							if( null != subdata )
							{
								// Only one submenu is kept open per set, so the old one is
								// unregistered and destroyed first.
								if( m_SubList != null )
								{
									m_ActiveSets.Remove( m_SubList );
									Destroy( m_SubList.gameObject );
								}

								// Parented under the wrapper, so rebuilding this set with
								// SpawnElements also destroys the submenu. It is placed at the
								// clicked button plus subGroupOffset.
								m_SubList = CoreButtonSet.Create( subdata, m_Children.transform );
								m_SubList.transform.localPosition = m_Buttons[ i ].transform.localPosition + ( Vector3 )g[ "subGroupOffset" ];
							}
							break;
						}
				}

				break;
			}
		}
	}

	// Performs the command action named by the target
	public void HandleAction( string target )
	{
		switch( target )
		{
			case "Food":
				Building.SpawnFromDataType( Data.GetBuilding( "CommandHarvestFood" ), 0 );
				break;

			case "Rally":
				Building.SpawnFromDataType( Data.GetBuilding( "CommandRally" ), 0 );
				break;

			case "Prioritize":
				Building.SpawnFromDataType( Data.GetBuilding( "CommandPrioritize" ), 0 );
				break;

			case "Stone":
				Building.SpawnFromDataType( Data.GetBuilding( "CommandHarvestStone" ), 0 );
				break;

			case "Wood":
				Building.SpawnFromDataType( Data.GetBuilding( "CommandHarvestWood" ), 0 );
				break;

			case "Demolish":
				GameController.SetDemolitionMode( true );
				break;
		}

		// Runs for every target, matched or not, so the set that owns the button is removed and
		// destroyed after any command.
		OnClose();
	}

	// Takes a menu and performs a menu action
	public void HandleMenu( string target )
	{
		switch( target )
		{
			case "Center Camera":
				PlanetManager planet = GameController.GetActivePlanet();
				// Without an active planet the recenter is skipped, but the set still closes.
				if( planet != null )
				{
					MissionController.LogCameraRecenter();
					planet.Recenter();
				}
				break;

			case "Professions":
				InfoProfessions.Create();
				break;

			case "Resources":
				InfoPlanetStorage.Create();
				break;

			case "Population":
				InfoPopulation.Create();
				break;

			case "Calendar":
				InfoCalendar.Create();
				break;

			case "EventLog":
				InfoEventLog.Create();
				break;

			case "Research":
				InfoResearch.Create();
				break;

			// Both names toggle the same map view: Map comes from the Menus list and PlanetView
			// from the Space list.
			case "Map":
			case "PlanetView":
				CameraController.ToggleMapView();
				break;
		}

		// Close the submenu if it worked to make it less chaotic
		OnClose();
	}

	// Takes a building type and spawns the model
	public void HandleBuilding( string target )
	{
		// An unknown building name spawns nothing, but the set still closes.
		BuildingData data = Data.GetBuilding( target );
		if( data != null )
		{
			Building.SpawnFromDataType( data, 0 );
		}

		OnClose();
	}

	// Returns true if the notification matches the given type and target
	public static bool NotificationMatches( CoreButtonData a, CoreButtonData.ButtonType type, string target )
	{
		// Matches by type and target only; icon, tooltip and the other fields are ignored.
		return ( ( a.m_Type == type ) && ( a.m_Target == target ) );
	}

	public static bool NotificationMatches( CoreButtonData a, CoreButtonData b )
	{
		return ( ( a.m_Type == b.m_Type ) && ( a.m_Target == b.m_Target ) );
	}

	/// <summary>
	/// True when any entry of the list matches a.
	/// </summary>
	public static bool NotificationMatches( CoreButtonData a, List< CoreButtonData > l )
	{
		for( int i = 0; i < l.Count; ++i )
		{
			if( NotificationMatches( a, l[ i ] ) )
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// True when any entry of a matches any entry of b; an empty a gives false.
	/// </summary>
	public static bool NotificationMatches( List< CoreButtonData > a, List< CoreButtonData > b )
	{
		for( int i = 0; i < a.Count; ++i )
		{
			if( NotificationMatches( a[ i ], b ) )
			{
				return true;
			}
		}

		return false;
	}

	// A global function, because these properties live in many containers (notice they are static)
	public static void AddNotification( CoreButtonData.ButtonType type, string target )
	{
		// A type and target already present returns early, so no duplicate is added and no redraw
		// happens.
		for( int i = 0; i < m_Notifications.Count; ++i )
		{
			CoreButtonData notification = m_Notifications[ i ];
			if( NotificationMatches( notification, type, target ) )
			{
				return;
			}
		}

		// The entry carries only target and type, which are the fields NotificationMatches
		// compares.
		m_Notifications.Add( new CoreButtonData( null, target, type, null ) );
		UpdateNotificationsGlobally();
	}

	// A global function, because these properties live in many containers (notice they are static)
	public static void RemoveNotifications( CoreButtonData.ButtonType type, string target )
	{
		bool anyChanged = false;

		for( int i = 0; i < m_Notifications.Count; ++i )
		{
			if( NotificationMatches( m_Notifications[ i ], type, target ) )
			{
				anyChanged = true;

				m_Notifications.RemoveAt( i );
				// Steps back after RemoveAt so the entry that shifted into index i is checked too;
				// every match is removed, not only the first.
				i--;
			}
		}

		// Redraws only when something was removed.
		if( anyChanged )
		{
			UpdateNotificationsGlobally();
		}
	}

	public void UpdateNotifications()
	{
		int coreIndex = 0;	// Mission buttons have no CoreButton, so they are skipped here
		for( int i = 0; i < m_Data.Count; ++i )
		{
			CoreButtonData data = m_Data[ i ];
			// Stops badge updates once every CoreButton has been used, so any entries beyond them
			// are skipped.
			if( data.m_Type == CoreButtonData.ButtonType.MISSION || coreIndex >= m_CoreButtons.Count )
				continue;

			m_CoreButtons[ coreIndex ].m_NotificationIcon.gameObject.SetActive( NotificationMatches( data, m_Notifications ) );

			// Check if we have any notifications in the submenus
			if( data.m_Type == CoreButtonData.ButtonType.LIST )
			{
				List< CoreButtonData > subdata = FetchButtonData( data.m_Target );
				m_CoreButtons[ coreIndex ].m_NotificationIcon.gameObject.SetActive( NotificationMatches( data, m_Notifications ) || NotificationMatches( subdata, m_Notifications ) );
			}

			coreIndex++;
		}
	}
	
	public static void UpdateNotificationsGlobally()
	{
		for( int i = 0; i < m_ActiveSets.Count; ++i )
		{
			CoreButtonSet set = m_ActiveSets[ i ];
			// A destroyed set tests false. It is dropped, and i steps back so the next entry is
			// not skipped.
			if( !set )
			{
				m_ActiveSets.RemoveAt( i );
				i--;
			}
			else
			{
				set.UpdateNotifications();
			}
		}
	}

	// Use this for initialization
	void Start()
	{
		// Top-level sets use the UISprite on their own object; submenus already received theirs
		// from Create.
		if( !m_IsSubMenu )
		{
			m_Background = GetComponent< UISprite >();
		}

		// Submenus made by Create are already built and registered, so this block runs only for
		// sets placed in a scene.
		if( !m_Inited )
		{
			SpawnElements();
			Layout();
			AssignColors();
			m_Inited = true;
			m_ActiveSets.Add( this );
		}
	}

	// Update is called once per frame
	void Update()
	{
		TweakGroup group = Tweak.GetGroup( "CoreButtonSet" );
		group.Listen( gameObject, "OnTweaked" );

		// Only submenus animate, and only until the intro reaches 1.
		if( m_IsSubMenu && ( m_IntroParam < 1.0f ) )
		{
			// Unscaled time keeps the intro moving even when Time.timeScale is zero.
			m_IntroParam += Time.unscaledDeltaTime * ( float )group[ "introSpeed" ];
			m_IntroParam = Mathf.Min( m_IntroParam, 1.0f );
			SetIntro( m_IntroParam );
		}
	}

	// Move from 0...1 for intro animation
	public void SetIntro( float param )
	{
		// The background grows from 64 pixels to m_ProperWidth, and its alpha follows param. With
		// m_ProperWidth 320 and param 0.5, it is 192 wide.
		float width = Mathf.Lerp( 64, m_ProperWidth, param );
		m_Background.width = ( int )width;
		m_Background.alpha = param;

		// Move the buttons inside towards the center until they are fully in
		for( int i = 0; i < m_Buttons.Count; ++i )
		{
			UIButton btn = m_Buttons[ i ];
			UISprite icon = btn.gameObject.GetComponent< UISprite >();
			float posx = btn.transform.localPosition.x + m_Children.transform.localPosition.x;
			// How far the icon's outer edge reaches past the background edge: a button at x 100
			// with a 40 wide icon inside a 192 wide background gives 100 - 96 + 20 = 24.
			float target = Mathf.Abs( posx ) - width / 2 + icon.width / 2;

			// target moves from full negative pixels low...0 high
			float icon_alpha = Mathf.InverseLerp( 32, 0, target );
			icon_alpha = Mathf.Clamp( icon_alpha, 0, 1 );

			icon.alpha = icon_alpha;
		}
	}

	public static List< CoreButtonData > FetchButtonData( string target )
	{
		// A new list is made on each call, so callers can keep or change it; unknown names give an
		// empty list, not null.
		List< CoreButtonData > data = new List< CoreButtonData >();
		switch( target )
		{
			// ACTION targets here are the names HandleAction switches on.
			case "Commands":
				data.Add( new CoreButtonData( AtlasCommonNames.Pin, "Rally", CoreButtonData.ButtonType.ACTION, "Rally your Peabs to one position.", null ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Forest, "Wood", CoreButtonData.ButtonType.ACTION, "Issue a command to gather Wood.", null ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Mine, "Stone", CoreButtonData.ButtonType.ACTION, "Issue a command to gather Stone.", null ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Grain, "Food", CoreButtonData.ButtonType.ACTION, "Issue a command to gather Food.", null ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Fast2x, "Prioritize", CoreButtonData.ButtonType.ACTION, "Prioritize jobs in one area.", null ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Demolish, "Demolish", CoreButtonData.ButtonType.ACTION, "Demolish a building.", null ) );
				break;

			case "Residential Buildings":
				// BUILDING targets are building names that HandleBuilding passes to
				// Data.GetBuilding.
				data.Add( new CoreButtonData( AtlasCommonNames.House, "House", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "House" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.School, "School", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "School" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Hospital, "Hospital", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Hospital" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.tombstone, "Cemetery", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Cemetery" ) ) );
				break;

			case "Agriculture Buildings":
				data.Add( new CoreButtonData( AtlasCommonNames.Grain, "Farm", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Farm" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Forest, "Forest", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Forest" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Fish, "Boat", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Boat" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Mine_Stone, "Quarry", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Quarry" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Mine_Coal, "Coal Mine", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Coal Mine" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Mine_Iron, "Iron Mine", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Iron Mine" ) ) );
				break;

			case "Industrial Buildings":
				data.Add( new CoreButtonData( AtlasCommonNames.Generator, "CoalGenerator", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "CoalGenerator" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Wrench, "Workshop", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Workshop" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Factory, "Foundry", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Foundry" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Armory, "Armory", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Armory" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Worker, "Dump", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Dump" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Rocket, "Launchpad", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Launchpad" ) ) );
				break;

			case "Service Buildings":
				data.Add( new CoreButtonData( AtlasCommonNames.Storage, "Storage", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Storage" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.SleepyWorker, "Office", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Office" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Office, "Observatory", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Observatory" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.School, "Lab", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Lab" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Tower, "Fort", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Fort" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Windmill, "Windmill", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "Windmill" ) ) );
				data.Add( new CoreButtonData( AtlasCommonNames.SolarPanel, "SolarCell", CoreButtonData.ButtonType.BUILDING, Data.GetBuilding( "SolarCell" ) ) );
				break;

			case "Menus":
				data.Add( new CoreButtonData( AtlasCommonNames.globe_center, "Center Camera", CoreButtonData.ButtonType.MENU, "Core Tooltip Center Camera", InputController.c_ActionCenterCamera ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Bag, "Resources", CoreButtonData.ButtonType.MENU, "Core Tooltip Resources", InputController.c_ActionShowInventory ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Population, "Population", CoreButtonData.ButtonType.MENU, "Core Tooltip Population", InputController.c_ActionShowPopulation ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Worker, "Professions", CoreButtonData.ButtonType.MENU, "Core Tooltip Professions", InputController.c_ActionShowProfessions ) );
				data.Add( new CoreButtonData( AtlasCommonNames.School, "Research", CoreButtonData.ButtonType.MENU, "Core Tooltip Research" ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Clock, "Calendar", CoreButtonData.ButtonType.MENU, "Core Tooltip Calendar", InputController.c_ActionShowClock ) );
				data.Add( new CoreButtonData( AtlasCommonNames.MenuList, "EventLog", CoreButtonData.ButtonType.MENU, "Core Tooltip Event Log", InputController.c_ActionShowEvents ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Ship, "Map", CoreButtonData.ButtonType.MENU, "Core Tooltip Map", InputController.c_ActionMapTransition ) );
				break;

			case "Speed":
				// TIME targets are time scales, parsed by OnClick.
				data.Add( new CoreButtonData( AtlasCommonNames.Pause, "0", CoreButtonData.ButtonType.TIME, "Pause", InputController.c_ActionStopTime ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Play, "1", CoreButtonData.ButtonType.TIME, "Normal Speed", InputController.c_ActionTimeScale1 ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Fast2x, "2", CoreButtonData.ButtonType.TIME, "2x Speed", InputController.c_ActionTimeScale2 ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Fast5x, "5", CoreButtonData.ButtonType.TIME, "5x Speed", InputController.c_ActionTimeScale3 ) );
				break;

			// Each LIST target is itself a key of this switch, which OnClick and
			// UpdateNotifications fetch as the submenu contents.
			case "Main":
				data.Add( new CoreButtonData( AtlasCommonNames.Pin, "Commands", CoreButtonData.ButtonType.LIST, "Core Tooltip Commands", null ) );
				data.Add( new CoreButtonData( AtlasCommonNames.House, "Residential Buildings", CoreButtonData.ButtonType.LIST, "Core Tooltip Residential Buildings", null ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Farming, "Agriculture Buildings", CoreButtonData.ButtonType.LIST, "Core Tooltip Agriculture Buildings", null ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Office, "Service Buildings", CoreButtonData.ButtonType.LIST, "Core Tooltip Service Buildings", null ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Factory, "Industrial Buildings", CoreButtonData.ButtonType.LIST, "Core Tooltip Industrial Buildings", null ) );
				data.Add( new CoreButtonData( AtlasCommonNames.MenuList, "Menus", CoreButtonData.ButtonType.LIST, "Core Tooltip Menus", null ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Clock, "Speed", CoreButtonData.ButtonType.LIST, "Core Tooltip Game Speed", null ) );
				data.Add( new CoreButtonData( AtlasCommonNames.Fish, "Objective", CoreButtonData.ButtonType.MISSION, "Core Tooltip Mission", null ) );
				break;

			case "Space":
				data.Add( new CoreButtonData( AtlasCommonNames.Ship, "PlanetView", CoreButtonData.ButtonType.MENU, "Core Tooltip PlanetView", InputController.c_ActionMapTransition ) );
				break;
		}

		return data;
	}

	public static string TooltipForBuilding( BuildingData data, ResearchData research_req )
	{
		if( null == data )
			return "Paradox Err - Building does not exist.";

        string locTag = "Tooltip for " + data.m_Name;
		string text = Localize.Text( locTag );

        // Only text with exactly one '-' is split. The part before it becomes a yellow header, and
        // the rest goes on a new line in white; any other text is kept as localized.
        string [] parts = text.Split( '-' );
        string categoryHeader = "[ffff00]";
        if( parts.Length == 2 )
        {
            text = categoryHeader + parts[ 0 ] + "\n[ffffff]" + parts[ 1 ];   // Highlight prefix
        }

        //This doesn't quite fit in with the layout for the others, but it's close enough
        if( null != research_req )
        {
            bool has_research = GameController.IsResearchComplete( research_req );
			// Missing research returns at once, so the population, requirement and size lines are
			// not added.
			if( !has_research )
			{
				text += "\n[ff0000]" + Localize.Text( "Research Required" );
				return text;
			}
        }

        if( data.m_MinPopulation > 0 )
        {
            int curPop = GameController.GetUniversalPopulation();
            // Shown only while the current population is below the minimum.
            if( curPop < data.m_MinPopulation )
                text += "\n[ff0000]" + Localize.Text( "Req Population: ") + data.m_MinPopulation;
        }

		// Building requirements
		if( data.m_Requirements.Count > 0 )
		{
			text += categoryHeader + "\nReq: ";
			// Requirements are joined with commas, with none after the last.
			for( int i = 0; i < data.m_Requirements.Count; ++i )
			{
				text += data.m_Requirements[ i ].AsString();
				if( i < data.m_Requirements.Count - 1 )
				{
					text += ", ";
				}
			}
		}

		// Size of the building	
		if( data.m_TriangleSize > 0 || data.m_WorkNeighborCnt > 0 )
		{
			text += "\n" + categoryHeader + Localize.Text( "Size: " );

			if( data.m_TriangleSize > 0 )
			{
				text += data.m_TriangleSize + " " + ( data.m_TriangleSize > 1 ? Localize.Text( "Tiles" ) : Localize.Text( "Tile" ) );
			}
			else
			{
				text += " " + Localize.Text( "Variable" );
			}
		}

		return text;
	}
}
