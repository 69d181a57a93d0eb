using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Per-key state updated once per frame. It holds the current on/off state, whether that state
/// flipped this frame, an optional mask, and how long the recent states lasted.
/// </summary>
public class InputKey{
	public KeyCode m_KeyCode;					/** Keycode associated with this input key. **/

	public bool m_IsOn;							/** Is this key pressed down? **/
	public bool m_JustChanged;					/** Did the key change state from last frame? **/

	public float m_MaskTimer;					/** Forces key to be off, for the time specified in seconds (Use for stopping selection from one interface to another) **/

	/// <summary>
	/// Index 0 is the time spent in the current state and index 1 is the length of the state before
	/// it. Only these two entries are read here.
	/// </summary>
	public float[] m_StateTimers;				/** Buffer of timers that say how long the key has been in a given state. **/

	public InputKey(){
		m_StateTimers = new float[6];
		// Infinity makes a key that was never pressed read as off forever, so TimeSincePressed
		// starts at infinity rather than zero.
		m_StateTimers[0] = float.PositiveInfinity;
	}

	public InputKey(KeyCode k){
		m_KeyCode = k;
		m_StateTimers = new float[6];
		m_StateTimers[0] = float.PositiveInfinity;
	}

	/// <summary>
	/// Call this exactly once per frame. JustChanged lasts only until the next call, and the timers
	/// assume deltaTime is the time since the previous call.
	/// </summary>
	public void Update(bool isOn, float deltaTime){
		//Mask timer handling
		if(m_MaskTimer > 0.0f){
			m_MaskTimer = Mathf.Max(0.0f, m_MaskTimer - deltaTime);
			// Each frame the key is held while masked re-arms the mask. A key held through the
			// mask therefore reads off until it has been released for a frame.
			if(isOn){
				//If a pulse came in while we were masking register it next frame
				m_MaskTimer = 0.01f;
			}
			// Forcing the key off here means a mask set while the key is on produces IsJustOff on
			// the next update.
			isOn = false;
		}

		//Change state
		m_JustChanged = isOn != m_IsOn;
		m_IsOn = isOn;

		//Update state timers
		if(m_JustChanged){
			//If there was a change, append a new entry
			for(int i = m_StateTimers.Length - 1; i > 0; --i){
				m_StateTimers[i] = m_StateTimers[i-1];
			}
			m_StateTimers[0] = 0.0f;
		}else{
			//If not just increment
			m_StateTimers[0] += deltaTime;
		}
	}

	public bool IsOn(){
		return m_IsOn;
	}

	public bool IsOff(){
		return !m_IsOn;
	}

	public bool IsJustOn(){
		return m_IsOn && m_JustChanged;
	}

	public bool IsJustOff(){
		return !m_IsOn && m_JustChanged;
	}

	/// <summary>
	/// This is zero while the key is held; otherwise it is how long the key has been off.
	/// </summary>
	public float TimeSinceOn(){
		return m_IsOn ? 0.0f : m_StateTimers[0];
	}

	public float TimeSinceOff(){
		return m_IsOn ? m_StateTimers[0] : 0.0f;
	}

	/// <summary>
	/// Example: a key held for 0.5 s and released 0.2 s ago has timers[0] = 0.2 and timers[1] =
	/// 0.5, so this returns 0.7 s since the press began.
	/// </summary>
	public float TimeSincePressed(){
		return m_IsOn ? m_StateTimers[0] : (m_StateTimers[0] + m_StateTimers[1]);
	}

	public float TimeSinceReleased(){
		return m_IsOn ? (m_StateTimers[0] + m_StateTimers[1]) : m_StateTimers[0];
	}
}

/// <summary>
/// A source is on when any one of its inputs is held, every required modifier is held on either
/// side, and no prohibited modifier is held.
/// </summary>
public class InputActionSource{
	public enum Modifiers{
		SHIFT,
		CONTROL,
		ALT,
		COMMAND,
	}

	public string m_Name;		/** Name of the input source **/
	public List<KeyCode> m_Inputs;
	public List<Modifiers> m_RequiredModifiers;
	public List<Modifiers> m_ProhibitedModifiers;

	public InputActionSource(KeyCode k){
		m_Inputs = new List<KeyCode>(){k};
		m_RequiredModifiers = new List<Modifiers>();
		m_ProhibitedModifiers = new List<Modifiers>();
	}

	public InputActionSource(KeyCode a, KeyCode b){
		m_Inputs = new List<KeyCode>(){a, b};
		m_RequiredModifiers = new List<Modifiers>();
		m_ProhibitedModifiers = new List<Modifiers>();
	}

	public bool isOn(){
		//Check "or" inputs
		bool on = false;
		for(int i = 0; i < m_Inputs.Count; ++i){
			if(Input.GetKey(m_Inputs[i])){
				on = true;
				break;
			}
		}

		// An empty m_Inputs reads as off, so modifiers alone never turn an action on.
		if(!on)
			return false;

		//Required modifiers
		for(int i = 0; i < m_RequiredModifiers.Count; ++i){
			switch(m_RequiredModifiers[i]){
			case Modifiers.ALT:
				if(!(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))){
					return false;
				}
				break;
			case Modifiers.COMMAND:
				if(!(Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))){
					return false;
				}
				break;
			case Modifiers.CONTROL:
				if(!(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))){
					return false;
				}
				break;
			case Modifiers.SHIFT:
				if(!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))){
					return false;
				}
				break;
			}
		}

		//Prohibited modifiers
		for(int i = 0; i < m_ProhibitedModifiers.Count; ++i){
			switch(m_ProhibitedModifiers[i]){
			case Modifiers.ALT:
				if(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)){
					return false;
				}
				break;
			case Modifiers.COMMAND:
				if(Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)){
					return false;
				}
				break;
			case Modifiers.CONTROL:
				if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)){
					return false;
				}
				break;
			case Modifiers.SHIFT:
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
					return false;
				}
				break;
			}
		}

		return true;
	}
}

/// <summary>
/// An action reuses InputKey's state and timers, but each frame they are fed from m_Source instead
/// of a single key.
/// </summary>
public class InputAction : InputKey{
	public string m_Name;

	public InputActionSource m_Source;

	/// <summary>
	/// This leaves m_Source null, and InputController.Update reads m_Source for every registered
	/// action.
	/// </summary>
	public InputAction(){
	}

	public InputAction(string name, KeyCode k){
		m_Name = name;
		m_Source = new InputActionSource(k);
	}
}

public class InputDefaultMapping{
	public string m_ActionName;		/** Name of the action to remap **/
	public KeyCode m_DefaultKeyCode;		/** The default key binding **/
	/// <summary>
	/// KeyCode.None means there is no alternate; a second input is added only when this is set.
	/// </summary>
	public KeyCode m_AltDefaultKeyCode;		/** The alt default key binding. Useful for adding arrow keys to rotate an object, but not adding arrow keys to shortcuts. **/
}

public class InputController : MonoBehaviour {
	public static readonly string c_ActionMapTransition = "KeyBind_MapTransition";		/** Switch between global map and local map. **/
	public static readonly string c_ActionTogglePauseMenu = "KeyBind_TogglePauseMenu";	/** Open or close the pause menu. **/

	public static readonly string c_ActionStopTime = "KeyBind_StopTime";					/** Stop time. **/
	public static readonly string c_ActionTimeScale1 = "KeyBind_NormalTime";				/** Set time scale to one. **/
	public static readonly string c_ActionTimeScale2 = "KeyBind_FastTime";				/** Set time scale to two. **/
	public static readonly string c_ActionTimeScale3 = "KeyBind_VeryFastTime";			/** Set time scale to three. **/

	public static readonly string c_ActionCenterCamera = "KeyBind_CenterCamera";			/** Center the camera. **/
	public static readonly string c_ActionShowProfessions = "KeyBind_ShowProfessions";	/** Show professions information in the HUD. **/
	public static readonly string c_ActionShowPopulation = "KeyBind_ShowPopulation";		/** Show population information in the HUD. **/
	public static readonly string c_ActionShowInventory = "KeyBind_ShowInventory";		/** Show total inventory in the HUD. **/
	public static readonly string c_ActionShowEvents= "KeyBind_ShowEvents";				/** Show event log in the HUD. **/
	public static readonly string c_ActionShowClock = "KeyBind_ShowClock";				/** Show the date in the HUD. **/
	public static readonly string c_ActionRotateClockwise = "KeyBind_RotateClockwise";	/** Rotate clockwise **/
	public static readonly string c_ActionRotateCounterClockwise = "KeyBind_RotateCounterClockwise";	/** Rotate counterclockwise **/
	public static readonly string c_ActionRotateLeft = "KeyBind_RotateLeft";				/** Rotate left **/
	public static readonly string c_ActionRotateRight = "KeyBind_RotateRight";			/** Rotate right **/
	public static readonly string c_ActionRotateUp = "KeyBind_RotateUp";					/** Rotate up **/
	public static readonly string c_ActionRotateDown = "KeyBind_RotateDown";				/** Rotate down **/
	public static readonly string c_ActionDragCameraCenter = "KeyBind_DragCameraCenter";	/** Holding down this key will drag the camera center around. **/
	public static readonly string c_ActionZoomIn = "KeyBind_ZoomIn";						/** Zoom in camera. **/
	public static readonly string c_ActionZoomOut = "KeyBind_ZoomOut";					/** Zoom out camera. **/

	private static InputController s_Shared;						/** A static reference **/
	public bool m_RegisterAsGlobal;									/** Set true if this is the gameplay input controller **/
	public bool m_EatNGUIClicks = true;								/** Set true if you want to "eat" (prevent falling through) NGUI mouse inputs **/

	/// <summary>
	/// The index is the KeyCode's int value, so the KeyCode overloads below throw for codes at or
	/// above the array size.
	/// </summary>
	private InputKey[] m_Keys;										/** Key status variables. Index by Keycode's int value **/
	private List<InputAction> m_Actions;							/** Action status variables. **/

	private Vector3 m_LastMousePosition;							/** Last frame's mouse position **/
	private Vector3 m_MouseDelta;									/** Position difference between last frame's mouse position and this frame's mouse position. **/

	public InputController(){
		// Every code below 500 gets an entry, including values KeyCode does not name, and all of
		// them are polled each frame.
		int arraySize = 500;
		m_Keys = new InputKey[arraySize];
		for(int i = 0; i < arraySize; ++i){
			m_Keys[i] = new InputKey((KeyCode)i);
		}
		m_Actions = new List<InputAction>();
	}

	public static InputController Shared() {
		return s_Shared;
	}

	void Awake () {
		//Setup shared static instance
		if(m_RegisterAsGlobal){
			// Only the first global instance becomes Shared. A later one destroys just this
			// component, not its GameObject.
			if(s_Shared == null){
				s_Shared = this;
			}else{
				Destroy (this);
			}
		}

		//Disable NGUI inputs through the camera
		if(m_EatNGUIClicks)
			UICamera.fallThrough = this.gameObject;

		//Create / remap default input actions
		for(int i = 0; i < c_DefaultMappings.Count; ++i){
			InputDefaultMapping map = c_DefaultMappings[i];
			CreateAction(map);
		}
	}

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {

		//Chat box is selected
		if(UICamera.selectedObject && UICamera.selectedObject.GetComponent<UIInput>()){
			for(int i = 0; i < m_Keys.Length; ++i)
				m_Keys[i].m_JustChanged = false;
			for(int i = 0; i < m_Actions.Count; ++i)
				m_Actions[i].m_JustChanged = false;
			return;
		}

		//Update key states
		float deltaTime = Time.unscaledDeltaTime;
		for(int i = 0; i < m_Keys.Length; ++i){
			//Get the current key state
			InputKey key = m_Keys[i];

			//Special case handling to let ngui eat inputs
			if(m_EatNGUIClicks && key.m_KeyCode == KeyCode.Mouse0){
				bool mouse_just_down = Input.GetKeyDown(key.m_KeyCode);
				if(mouse_just_down && UICamera.isOverUI){
					// A mask set here forces this frame's press off inside key.Update below, so a
					// click that starts over NGUI never reads as on.
					key.m_MaskTimer = 0.01f;
				}
			}

			bool keyDown = Input.GetKey(key.m_KeyCode);
			key.Update (keyDown, deltaTime);
		}

		//Update actions
		for(int i = 0; i < m_Actions.Count; ++i){
			InputAction a = m_Actions[i];
			bool keyDown = a.m_Source.isOn();
			a.Update(keyDown, deltaTime);
		}

		//Mouse position
		m_MouseDelta = Input.mousePosition - m_LastMousePosition;
		m_LastMousePosition = Input.mousePosition;
	}

	/** Finds an action with the given name **/
	public InputAction FindAction(string name){
		for(int i = 0; i < m_Actions.Count; ++i){
			if(m_Actions[i].m_Name == name)
				return (m_Actions[i]);
		}
		return (null);
	}

	/** Create a new action, returns a reference to an input action **/
	public InputAction CreateAction(string name, KeyCode default_key){
		InputAction a = FindAction(name);
		if(a != null){
			return (a);
		}else{
			// The binding is saved under the action name as the KeyCode's int, and the default
			// applies only when nothing is saved. An existing action is returned as it is, without
			// rereading the saved binding.
			KeyCode k = (KeyCode)PlayerPrefs.GetInt(name, (int)default_key);
			a = new InputAction(name, k);
			m_Actions.Add(a);
		}
		return (a);
	}

	/** Create a new action from a default mapping **/
	public InputAction CreateAction(InputDefaultMapping map){
		InputAction a = CreateAction (map.m_ActionName, map.m_DefaultKeyCode);

		//If the mapping has an alternate key, add it as a second input
		if(map.m_AltDefaultKeyCode != KeyCode.None){
			// The alternate binding is stored under the action name plus "_alt".
			KeyCode ak = (KeyCode)PlayerPrefs.GetInt(map.m_ActionName + "_alt", (int)map.m_AltDefaultKeyCode);
			a.m_Source.m_Inputs.Add(ak);
		}

		return (a);
	}

	/** Attempt to change the key associated with an action **/
	public void RemapAction(string name, KeyCode new_key){
		// Only the first input is changed and saved, so an alternate key stays bound. Unknown
		// names do nothing.
		InputAction a = FindAction(name);
		if(a != null){
			PlayerPrefs.SetInt(name, (int)new_key);
			a.m_Source.m_Inputs[0] = new_key;
			PlayerPrefs.Save();
		}
	}

	/** Returns the keycode associated with a given action **/
	public KeyCode GetKeyForAction(string name){
		InputAction a = FindAction(name);
		if(a != null){
			// Only the first input is reported; alternates are not returned.
			return (a.m_Source.m_Inputs[0]);
		}
		return (KeyCode.None);
	}

	/** Restores the default key of every default mapping and saves it **/
	public void RestoreDefaultKeymapping(){
		// Only primary keys are reset; "_alt" entries and alternate inputs keep their current
		// values.
		for(int i = 0; i < c_DefaultMappings.Count; ++i){
			InputDefaultMapping map = c_DefaultMappings[i];
			RemapAction(map.m_ActionName, map.m_DefaultKeyCode);
			PlayerPrefs.SetInt(map.m_ActionName, (int)map.m_DefaultKeyCode);
		}
		PlayerPrefs.Save();
	}

	/** Get the delta motion of the mouse **/
	public Vector3 GetMouseDelta(){
		return (m_MouseDelta);
	}

	/** Overrides, reads, and writes values to the input key structure **/
	public float GetMaskTimer(KeyCode k){
		return (m_Keys[(int)k].m_MaskTimer);
	}

	public void SetMaskTimer(KeyCode k, float t){
		m_Keys[(int)k].m_MaskTimer = t;
	}

	public bool IsOn(KeyCode k){
		return (m_Keys[(int)k].IsOn());
	}

	public bool IsOff(KeyCode k){
		return (m_Keys[(int)k].IsOff());
	}

	public bool IsJustOn(KeyCode k){
		return (m_Keys[(int)k].IsJustOn());
	}

	public bool IsJustOff(KeyCode k){
		return (m_Keys[(int)k].IsJustOff());
	}

	public float TimeSinceOn(KeyCode k){
		return (m_Keys[(int)k].TimeSinceOn());
	}

	public float TimeSinceOff(KeyCode k){
		return (m_Keys[(int)k].TimeSinceOff());
	}

	public float TimeSincePressed(KeyCode k){
		return (m_Keys[(int)k].TimeSincePressed());
	}
	
	public float TimeSinceReleased(KeyCode k){
		return (m_Keys[(int)k].TimeSinceReleased());
	}

	/** Override, but with actions **/
	public float GetMaskTimer(string actionName){
		InputAction a = FindAction(actionName);
		return a != null ? a.m_MaskTimer : 0.0f;
	}
	
	public void SetMaskTimer(string actionName, float t){
		var action = FindAction(actionName);
		if(action != null)
			action.m_MaskTimer = t;
	}

	/// <summary>
	/// Unknown action names read as not on. IsOff below also returns false for them, so both can be
	/// false at once.
	/// </summary>
	public bool IsOn(string actionName){
		InputAction a = FindAction(actionName);
		return a != null ? (a.IsOn()) : false;
	}

	public bool IsOff(string actionName){
		InputAction a = FindAction(actionName);
		return a != null ? (a.IsOff()) : false;
	}

	public bool IsJustOn(string actionName){
		InputAction a = FindAction(actionName);
		return a != null ? (a.IsJustOn()) : false;
	}

	public bool IsJustOff(string actionName){
		var action = FindAction(actionName);
		return action != null ? (action.IsJustOff()) : false;
	}

	/// <summary>
	/// Unknown names read as infinitely long ago, which matches a key that was never pressed.
	/// </summary>
	public float TimeSinceOn(string actionName){
		var action = FindAction(actionName);
		return action != null ? (action.TimeSinceOn()) : Mathf.Infinity;
	}
	
	public float TimeSinceOff(string actionName){
		var action = FindAction(actionName);
		return action != null ? (action.TimeSinceOff()) : Mathf.Infinity;
	}
	
	public float TimeSincePressed(string actionName){
		var action = FindAction(actionName);
		return action != null ? (action.TimeSincePressed()) : Mathf.Infinity;
	}
	
	public float TimeSinceReleased(string actionName){
		var action = FindAction(actionName);
		return action != null ? (action.TimeSinceReleased()) : Mathf.Infinity;
	}

	/** Returns true if any key is just on **/
	public bool IsAnyJustOn(){
		// Only raw keys are checked here, not actions.
		for(int i = 0; i < m_Keys.Length; ++i){
			if(m_Keys[i].IsJustOn()){
				return (true);
			}
		}

		return (false);
	}

	/** Stores default remapping actions **/
	public static readonly List<InputDefaultMapping> c_DefaultMappings = new List<InputDefaultMapping>() {
		new InputDefaultMapping(){ m_ActionName = c_ActionMapTransition, m_DefaultKeyCode = KeyCode.M },
		new InputDefaultMapping(){ m_ActionName = c_ActionTogglePauseMenu, m_DefaultKeyCode = KeyCode.Escape },

		new InputDefaultMapping(){ m_ActionName = c_ActionStopTime, m_DefaultKeyCode = KeyCode.Space },
		new InputDefaultMapping(){ m_ActionName = c_ActionTimeScale1, m_DefaultKeyCode = KeyCode.Alpha1 },
		new InputDefaultMapping(){ m_ActionName = c_ActionTimeScale2, m_DefaultKeyCode = KeyCode.Alpha2 },
		new InputDefaultMapping(){ m_ActionName = c_ActionTimeScale3, m_DefaultKeyCode = KeyCode.Alpha3 },

		new InputDefaultMapping(){ m_ActionName = c_ActionShowClock, m_DefaultKeyCode = KeyCode.C },
		new InputDefaultMapping(){ m_ActionName = c_ActionShowPopulation, m_DefaultKeyCode = KeyCode.P },
		new InputDefaultMapping(){ m_ActionName = c_ActionShowInventory, m_DefaultKeyCode = KeyCode.I },
		new InputDefaultMapping(){ m_ActionName = c_ActionShowEvents, m_DefaultKeyCode = KeyCode.V },
		new InputDefaultMapping(){ m_ActionName = c_ActionCenterCamera, m_DefaultKeyCode = KeyCode.C },
		new InputDefaultMapping(){ m_ActionName = c_ActionShowProfessions, m_DefaultKeyCode = KeyCode.J },

		new InputDefaultMapping(){ m_ActionName = c_ActionRotateClockwise, m_DefaultKeyCode = KeyCode.E },
		new InputDefaultMapping(){ m_ActionName = c_ActionRotateCounterClockwise, m_DefaultKeyCode = KeyCode.Q },

		new InputDefaultMapping(){ m_ActionName = c_ActionRotateLeft, m_DefaultKeyCode = KeyCode.A, m_AltDefaultKeyCode = KeyCode.LeftArrow },
		new InputDefaultMapping(){ m_ActionName = c_ActionRotateRight, m_DefaultKeyCode = KeyCode.D, m_AltDefaultKeyCode = KeyCode.RightArrow },
		new InputDefaultMapping(){ m_ActionName = c_ActionRotateUp, m_DefaultKeyCode = KeyCode.W, m_AltDefaultKeyCode = KeyCode.UpArrow },
		new InputDefaultMapping(){ m_ActionName = c_ActionRotateDown, m_DefaultKeyCode = KeyCode.S, m_AltDefaultKeyCode = KeyCode.DownArrow },

		new InputDefaultMapping(){ m_ActionName = c_ActionDragCameraCenter, m_DefaultKeyCode = KeyCode.Mouse1 },
		new InputDefaultMapping(){ m_ActionName = c_ActionZoomIn, m_DefaultKeyCode = KeyCode.Plus, m_AltDefaultKeyCode = KeyCode.KeypadPlus },
		new InputDefaultMapping(){ m_ActionName = c_ActionZoomOut, m_DefaultKeyCode = KeyCode.Minus, m_AltDefaultKeyCode = KeyCode.KeypadMinus },
	};
}
