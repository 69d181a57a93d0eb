using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Singleton that enables the panel list for the current view, keeps panel depth order and opens
/// info panels from input. The static members need an awakened instance, because s_Shared is null
/// before that.
/// </summary>
public class MenuController : MonoBehaviour {
	private static MenuController s_Shared;									/** Singleton instance of this class **/

	public enum View { NONE = -1, WORLD, SPACE, FRONT_END, GLOBAL };		/** Tells us what view we're currently viewing. **/
	public View m_View = View.NONE;											/** The current view. **/

	public enum PanelType {
		UNKNOWN, INFO, STORAGE, PROFESSIONS, POPULATION, EVENTS, CALENDAR, RESEARCH
	}																/** Tells us what type of panel this is **/

	public List<UIPanel> m_PermanentWorldPanels;									/** Pieces of UI that belong to the world view only and are added to the world panels on wake. **/

	public List<UIPanel> m_PermanentSpacePanels;									/** Same as above, but for space view **/

	public List<UIPanel> m_PermanentFrontPanels;									/** Same as above, but for front ends / no views **/
	
	private List<UIPanel> m_WorldPanels;											/** Tracks popup windows that belong to the world. If the user changes the view modes, these need to change too. **/
	private List<UIPanel> m_SpacePanels;												/** Same as above, but for the space panels. **/
	private List<UIPanel> m_FrontPanels;												/** Same as above, but for the front end. **/
	private List<UIPanel> m_GlobalPanels;											/** Panels that exist across all views. **/

	public PropertyMarker m_PropertyMarker;											/** The marker that marks properties (feudal grants). Showing and moving this marker along properties is controlled by this class. **/

	public bool m_PauseActive;														/** Forces game to stop / masks time even while in space mode. **/
	public UIPanel m_PauseMenu;														/** An object for storing the pause menu. **/
	public UIPanel m_PauseNote;														/** An object for storing the global pause note that shows up when game time is paused. **/
	
	public MenuController() {
		//Instantiate
		m_WorldPanels = new List<UIPanel>();
		m_SpacePanels = new List<UIPanel>();
		m_FrontPanels = new List<UIPanel>();
		m_GlobalPanels = new List<UIPanel>();
	}
	
	public void Awake() {
		//Setup singleton
		if(s_Shared != null){
			// Only the component is destroyed, and it returns before adding its permanent panels,
			// so the first instance keeps its own lists.
			Destroy(this);
			return;
		}
		s_Shared = this;
		
		if(m_PermanentWorldPanels != null)
			this.m_WorldPanels.AddRange(m_PermanentWorldPanels);
		if(m_PermanentSpacePanels != null)
			this.m_SpacePanels.AddRange(m_PermanentSpacePanels);
		if(m_PermanentFrontPanels != null)
			this.m_FrontPanels.AddRange(m_PermanentFrontPanels);
	}

	/** Call this to show a new UI window, all functions **/
	public static void Show(View view){
		s_Shared.ShowLocal (view);
	}

	/** Show local method, uses instance refs instead of singleton **/
	public void ShowLocal(View view){
		//Early out
		if(view == m_View){
			return;
		}
		
		m_View = view;

		//Prepopulate if needed
		if(view == View.FRONT_END){
			// Front-end panels are created once and reused on later visits.
			if(m_FrontPanels.Count == 0){
				Panel_FrontEnd fe = Panel_FrontEnd.Create(UICamera.mainCamera.transform);
				m_FrontPanels.Add(fe.GetComponent<UIPanel>());
				
				var vn = Panel_VersionNumber.Create(UICamera.mainCamera.transform);
				m_FrontPanels.Add(vn.GetComponent<UIPanel>());
			}
		}

		//Do activation inside of panels
		switch(view){
		case View.FRONT_END:
			SetListEnabled(m_WorldPanels, false);
			SetListEnabled(m_SpacePanels, false);
			SetListEnabled(m_FrontPanels, true);
			ResetForNewGame();
			break;
		case View.SPACE:
			SetListEnabled(m_WorldPanels, false);
			SetListEnabled(m_SpacePanels, true);
			SetListEnabled(m_FrontPanels, false);
			break;
		case View.WORLD:
			SetListEnabled(m_WorldPanels, true);
			SetListEnabled(m_SpacePanels, false);
			SetListEnabled(m_FrontPanels, false);
			break;
		case View.NONE:
			SetListEnabled(m_WorldPanels, false);
			SetListEnabled(m_SpacePanels, false);
			SetListEnabled(m_FrontPanels, false);
			break;
		}
	}

	private void SetListEnabled(List<UIPanel> l, bool v){
		for(var i = 0; i < l.Count; ++i){
			l[i].gameObject.SetActive(v);
		}
	}

	/** Resets all of the sub-panels in the UI to "new game state," such as the faction creation panel. **/
	public static void ResetForNewGame(){
		// This calls every public method named ResetForNewGame on the behaviours under the UI
		// camera, including inactive ones. Such a method must take no parameters, since none are
		// passed.
		MonoBehaviour[] behaviors = UICamera.mainCamera.GetComponentsInChildren<MonoBehaviour>(true);
		for(int i = 0; i < behaviors.Length; ++i){
			System.Type t = behaviors[i].GetType();
			MethodInfo info = t.GetMethod("ResetForNewGame");
			if(info != null){
				info.Invoke(behaviors[i], null);
			}
		}
	}

	public static void Relocalize(){
		MonoBehaviour[] behaviors = UICamera.mainCamera.GetComponentsInChildren<MonoBehaviour>(true);
		for(int i = 0; i < behaviors.Length; ++i){
			System.Type t = behaviors[i].GetType();
			MethodInfo info = t.GetMethod("Relocalize");
			if(info != null){
				info.Invoke(behaviors[i], null);
			}
		}
	}

	/** Returns true if we're in the currently specified view mode. **/
	public static bool InViewMode(View view){
		return s_Shared.m_View == view;
	}

	/** Per frame update **/
	public void Update(){
		//Clean up regularly
		CleanPanels ();

		//Update timescale note
		bool time_stopped = GameController.GameIsActive() && Time.timeScale == 0.0f;
		this.m_PauseNote.gameObject.SetActive(time_stopped);

		//Show / Hide Pause Menu
		if(m_View == View.SPACE || m_View == View.WORLD){
			InputController inputs = InputController.Shared ();
			var paused = Panel_MenuPause.IsPaused ();
			// While the pause menu is open, neither the toggle key nor the info keys open anything
			// here.
			if(!paused){
				if(InputController.Shared().IsJustOn(InputController.c_ActionTogglePauseMenu)){
					Panel_MenuPause.Show();
				}
				// These use IsOn rather than IsJustOn, so Create runs on every frame the key is
				// held.
				if(inputs.IsOn(InputController.c_ActionShowClock)){
					InfoCalendar.Create();
				}
				if(inputs.IsOn(InputController.c_ActionShowEvents)){
					InfoEventLog.Create();
				}
				if(inputs.IsOn(InputController.c_ActionShowPopulation)){
					InfoPopulation.Create();
				}
				if(inputs.IsOn(InputController.c_ActionShowInventory)){
					InfoPlanetStorage.Create();
				}
				if(inputs.IsOn(InputController.c_ActionShowProfessions)){
					InfoProfessions.Create();
				}
			}
		}
	}

	/** Manage list clean-up to remove elements that have been destroyed **/
	private void CleanPanels(){
		// Only the world and space lists are pruned. The Unity null check also catches panels that
		// were already destroyed.
		this.m_WorldPanels.RemoveAll (x => {
			return !x || !x.gameObject;
		});
		this.m_SpacePanels.RemoveAll (x => {
			return !x || !x.gameObject;
		});
	}

	/** Add a new panel to the controller, given current view condition and panel type **/
	public static void AddPanel(View view, UIPanel panel){
		s_Shared.CleanPanels ();

		List<UIPanel> l = s_Shared.GetPanelListForViewType (view);
		l.Add (panel);

		/** Finally sort **/
		SortToFront (l, panel);
	}

	/** Uses internal knowledge of the panel type to position panel at the front **/
	public static void RequestSortToFront(View v, UIPanel panel){
		List<UIPanel> l = s_Shared.GetPanelListForViewType (v);

		/** Finally sort **/
		SortToFront (l, panel);
	}

	/** Find and return a floating frame that warrants immediate attention with the given criteria (or null if there is no such panel) **/
	public static FloatingFrame FindFloatingFrame(View v, PanelType type, GameObject target){
		List<UIPanel> l = s_Shared.GetPanelListForViewType (v);
		for(int i = 0; i < l.Count; ++i){
			if(!l[i] || !l[i].gameObject)
				continue;
			FloatingFrame f = l[i].gameObject.GetComponent<FloatingFrame>();
			if(!f)
				continue;
			// A frame matches by type unless the type is UNKNOWN, or by target when one is given.
			// The first hit is returned, and after sorting that is the frontmost.
			if((type != PanelType.UNKNOWN && f.m_PanelType == type) || (target && f.m_Target == target)){
				return f;
			}
		}
		return null;
	}

	private List<UIPanel> GetPanelListForViewType(View v){
		switch(v){
		case View.WORLD:
			return m_WorldPanels;
		case View.SPACE:
			return m_SpacePanels;
		// FRONT_END and NONE fall back to the world list.
		default:
			return m_WorldPanels;
		case View.GLOBAL:
			return m_GlobalPanels;
		}
	}

	private static void SortToFront(List<UIPanel> panelList, UIPanel panel){
		// 9001 is above any depth this method assigns, so the panel sorts first before depths are
		// renumbered. Example: panels at -1, -2 and -3 plus the new one end up as new -1, then -2,
		// -3 and -4.
		panel.depth = 9001;
		panelList.Sort (delegate(UIPanel x, UIPanel y) {
			return y.depth.CompareTo (x.depth);
		});

		/** Now, fix depth problems in the list **/
		for(int i = 0; i < panelList.Count; ++i){
			panelList[i].depth = -1 - i;
		}
	}

	/** Returns a property marker object **/
	public static PropertyMarker GetPropertyMarker(){
		return s_Shared.m_PropertyMarker;
	}
}
