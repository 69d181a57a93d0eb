/*
 * Builds NGUI interface pieces in code. Every widget starts as an empty child object from
 * AddChild, which takes the parent's layer and sits in the parent's local space, and then gets its
 * NGUI components. Clickable widgets add a collider that follows the sprite's size, and buttons
 * call a method on a target by name. Lists such as inventories and info rows are created first and
 * positioned later by a separate layout call that works from a start point and fixed steps. The
 * last helpers cover enum descriptions, Unity random choices, recursive layers and a
 * squash-and-stretch curve.
 */
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

// Static helpers: the standard NGUI widgets every panel builds, prefab loading, small maths.
public static class Utils
{
	/// <summary>
	/// Receives the cell's index and its computed local position.
	/// </summary>
	public delegate void GridCallback(int index, Vector3 pos);

	const int c_FontCommon = 16;
	const int c_FontHeader = 22;
	const int c_TextWidth = 200;
	const int c_ButtonHeight = 36;
	const int c_IconSize = 40;
	const int c_ArrowSize = 24;
	const int c_InputHeight = 28;
	/// <summary>
	/// One counter per value counted by Resource.COUNT.
	/// </summary>
	const int c_StandardInventorySize = (int)Resource.COUNT;
	const float c_InventoryStepX = 110.0f;
	/// <summary>
	/// Negative, so each new inventory row sits lower than the one before.
	/// </summary>
	const float c_InventoryStepY = -22.0f;
	const int c_InventoryWidth = 100;

	#region Prefabs

	// A copy of Resources/<path> under parent, keeping the prefab's local transform.
	public static T LoadPrefab<T>(string path, Transform parent = null) where T : UnityEngine.Component
	{
		// With a null parent the copy goes to the scene root.
		return Object.Instantiate(Resources.Load<T>(path), parent);
	}

	public static T LoadUIElement<T>(string name, Transform parent) where T : UnityEngine.Component
	{
		return LoadPrefab<T>("UI/Elements/" + name, parent);
	}

	public static GameObject AddChild(string name, Transform parent)
	{
		// The child takes the parent's layer, so it lands on the same layer as the panel it joins.
		return AddChild(name, parent, parent.gameObject.layer);
	}

	public static GameObject AddChild(string name, Transform parent, int layer)
	{
		GameObject go = new GameObject(name);
		go.layer = layer;
		// Passing false keeps the new object's local transform rather than its world position, so
		// it starts at the parent's origin.
		go.transform.SetParent(parent, false);
		return go;
	}

	#endregion

	#region Widgets

	public static UIPanel LoadUIPanel(string name, Transform parent)
	{
		return AddChild(name, parent).AddComponent<UIPanel>();
	}

	public static UIWidget LoadUIWidget(Transform parent, string name)
	{
		return AddChild(name, parent).AddComponent<UIWidget>();
	}

	public static UISprite LoadUISprite(Transform parent)
	{
		return AddChild("Sprite", parent).AddComponent<UISprite>();
	}

	static UISprite LoadUISprite(Transform parent, string name, string sprite, int width, int height)
	{
		UISprite s = AddChild(name, parent).AddComponent<UISprite>();
		s.spriteName = sprite;
		s.width = width;
		s.height = height;
		return s;
	}

	public static UISprite LoadUIBox(Transform parent)
	{
		// A 200 by 36 sprite, the same size as a text button. The background below is 200 by 200.
		return LoadUISprite(parent, "Box", AtlasCommonNames.WhiteSquare32, c_TextWidth, c_ButtonHeight);
	}

	public static UISprite LoadUIBackground(Transform parent)
	{
		return LoadUISprite(parent, "Background", AtlasCommonNames.WhiteSquare, c_TextWidth, c_TextWidth);
	}

	/// <summary>
	/// Each label is 200 wide and as tall as its font size, for example 16 for common text and 22
	/// for headers.
	/// </summary>
	static UILabel LoadUIText(Transform parent, int size, string text)
	{
		UILabel label = AddChild("Text", parent).AddComponent<UILabel>();
		label.fontSize = size;
		label.width = c_TextWidth;
		label.height = size;
		label.text = text;
		return label;
	}

	public static UILabel LoadUITextCommon(Transform parent, string text = "")
	{
		return LoadUIText(parent, c_FontCommon, text);
	}

	public static UILabel LoadUITextHeader(Transform parent)
	{
		return LoadUIText(parent, c_FontHeader, "");
	}

	public static UILabel LoadUITextCommonLocalized(Transform parent, string key)
	{
		UILabel label = LoadUITextCommon(parent);
		label.locTag = key;
		return label;
	}

	public static UILabel LoadUITextHeaderLocalized(Transform parent, string key)
	{
		UILabel label = LoadUITextHeader(parent);
		label.locTag = key;
		return label;
	}

	// A sprite with a collider sized to it, so that clicks reach it.
	static GameObject LoadUIClickable(Transform parent, string name, string sprite, int width, int height)
	{
		UISprite s = LoadUISprite(parent, name, sprite, width, height);
		// The collider is what lets clicks reach the sprite. autoResizeBoxCollider keeps it
		// matched to the sprite when its width or height changes later.
		NGUITools.AddWidgetCollider(s.gameObject);
		s.autoResizeBoxCollider = true;
		return s.gameObject;
	}

	// Clicking it calls target.method.
	static UIButton LoadUIButton(Transform parent, MonoBehaviour target, string method, string name, string sprite, int width, int height)
	{
		UIButton button = LoadUIClickable(parent, name, sprite, width, height).AddComponent<UIButton>();
		// The method is looked up by its name on target, so renaming that method breaks the
		// button.
		button.onClick.Add(new EventDelegate(target, method));
		return button;
	}

	// text is a localization tag.
	public static UIButton LoadUIButtonText(Transform parent, MonoBehaviour target, string text, string method)
	{
		// The tag also names the button object. The label's depth of 1 draws it above the button's
		// own sprite.
		UIButton button = LoadUIButton(parent, target, method, text, AtlasCommonNames.WhiteSquare, c_TextWidth, c_ButtonHeight);
		LoadUITextCommonLocalized(button.transform, text).depth = 1;
		return button;
	}

	public static UIButton LoadUIButtonIcon(Transform parent, MonoBehaviour target, string icon, string method)
	{
		return LoadUIButton(parent, target, method, icon, icon, c_IconSize, c_IconSize);
	}

	public static UIButton LoadUIButtonArrowLeft(Transform parent, MonoBehaviour target, string method)
	{
		return LoadUIButton(parent, target, method, "Left", "ArrowLeft", c_ArrowSize, c_ArrowSize);
	}

	public static UIButton LoadUIButtonArrowRight(Transform parent, MonoBehaviour target, string method)
	{
		return LoadUIButton(parent, target, method, "Right", "ArrowRight", c_ArrowSize, c_ArrowSize);
	}

	// A box with the text at its right; clicking it flips the value.
	public static UIToggle LoadUIToggle(Transform parent, string text)
	{
		// The box is 24 by 24.
		UIToggle toggle = LoadUIClickable(parent, "Toggle " + text, AtlasCommonNames.WhiteSquare32, c_ArrowSize, c_ArrowSize).AddComponent<UIToggle>();
		UILabel label = LoadUITextCommon(toggle.transform, text);
		label.pivot = UIWidget.Pivot.Left;
		// The label is pivoted on its left and moved 24 units along x, so it starts just right of
		// the box.
		label.transform.localPosition = Science.UnitX * c_ArrowSize;
		return toggle;
	}

	public static UIProgressBar LoadUIProgressBar(Transform parent)
	{
		// The background and the fill are both 200 by 24. The fill is a child drawn at depth 1, so
		// it covers the background.
		UISprite back = LoadUISprite(parent, "Progress Bar", AtlasCommonNames.WhiteSquare, c_TextWidth, c_ArrowSize);
		UIProgressBar bar = back.gameObject.AddComponent<UIProgressBar>();
		bar.backgroundWidget = back;
		bar.foregroundWidget = LoadUISprite(back.transform, "Fill", AtlasCommonNames.WhiteSquare, c_TextWidth, c_ArrowSize);
		bar.foregroundWidget.depth = 1;
		return bar;
	}

	// A text field on a background sprite; a click on it gives it focus.
	static UIInput LoadUIInput(Transform parent, int width)
	{
		// The label spans the field's full width and is single-line. Its depth of 1 keeps the text
		// above the field's sprite.
		UIInput input = LoadUIClickable(parent, "Input", AtlasCommonNames.WhiteSquare, width, c_InputHeight).AddComponent<UIInput>();
		input.label = LoadUITextCommon(input.transform);
		input.label.width = width;
		input.label.multiLine = false;
		input.label.depth = 1;
		return input;
	}

	public static UIInput LoadUIInputOneLiner(Transform parent)
	{
		return LoadUIInput(parent, c_TextWidth);
	}

	public static UIInput LoadUIInputSmall(Transform parent)
	{
		// Twice the button height, so 72 units wide.
		return LoadUIInput(parent, c_ButtonHeight * 2);
	}

	public static UIInput LoadUIResourceLimit(Transform parent)
	{
		UIInput input = LoadUIInputSmall(parent);
		// Integer validation keeps the typed limit a whole number.
		input.validation = UIInput.Validation.Integer;
		return input;
	}

	// One row of the key bindings list: the action's name and the key field.
	public static UIKeyBindSetter LoadUIKeyBindSetter(Transform parent, string action, KeyCode key)
	{
		UIKeyBindSetter set = AddChild(action, parent).AddComponent<UIKeyBindSetter>();
		set.m_Action = action;
		set.m_Background = LoadUIBox(set.transform);
		// The row is 400 wide. The localized action name is right-aligned at x = -100, and the key
		// field sits at x = 72.
		set.m_Background.width = c_TextWidth * 2;
		set.m_Label = LoadUITextCommonLocalized(set.transform, action);
		set.m_Label.alignment = NGUIText.Alignment.Right;
		set.m_Label.transform.localPosition = Science.UnitX * (-c_TextWidth / 2);
		set.m_Key = LoadUIInputSmall(set.transform);
		set.m_Key.transform.localPosition = Science.UnitX * c_ButtonHeight * 2;
		// The key is shown by its KeyCode name, for example "Space".
		set.m_Key.value = key.ToString();
		return set;
	}

	public static UITextPair LoadUITextPair(Transform parent)
	{
		UITextPair pair = AddChild("Text Pair", parent).AddComponent<UITextPair>();
		pair.m_Title = LoadUITextCommon(pair.transform);
		pair.m_Info = LoadUITextCommon(pair.transform);
		// Both labels share one position and width. Only their alignment separates the title from
		// the value.
		LayoutTextPair(pair.m_Title, pair.m_Info, c_TextWidth, Vector3.zero);
		return pair;
	}

	// Title on the left, value on the right, over the same width.
	public static void LayoutTextPair(UILabel title, UILabel value, int width, Vector3 pos)
	{
		title.alignment = NGUIText.Alignment.Left;
		value.alignment = NGUIText.Alignment.Right;
		title.width = width;
		value.width = width;
		title.transform.localPosition = pos;
		value.transform.localPosition = pos;
	}

	public static List<UIResourceCounter> CreateStandardInventory(Transform parent)
	{
		List<UIResourceCounter> counters = new List<UIResourceCounter>();
		for (int i = 0; i < c_StandardInventorySize; ++i)
		{
			// Creation only adds the counters; LayoutStandardInventory positions them afterwards.
			counters.Add(UIResourceCounter.Create(parent));
		}
		return counters;
	}

	public static void LayoutStandardInventory(List<UIResourceCounter> counters, Vector3 start, TweakGroup g = null)
	{
		// Two columns, 110 apart, with rows 22 lower each time. For example, counter 3 goes to
		// column 1, row 1, which is start plus (110, -22).
		GenerateGrid(counters.Count, 2, start, c_InventoryStepX, c_InventoryStepY, (i, v) =>
		{
			counters[i].transform.localPosition = v;
			counters[i].Width = c_InventoryWidth;
		});
	}

	public static List<UIPeabInfo> CreatePeabList(Transform parent, int count)
	{
		List<UIPeabInfo> list = new List<UIPeabInfo>();
		for (int i = 0; i < count; ++i)
		{
			// Each info is created under parent; LayoutPeabList places them afterwards.
			list.Add(UIPeabInfo.Create(parent));
		}
		return list;
	}

	// Stacks the infos downwards from start, each sized by "UI Peab Info".
	public static void LayoutPeabList(List<UIPeabInfo> list, Vector3 start, TweakGroup g)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			// Layout runs first, so the background height read below is up to date.
			list[i].Layout();
			list[i].AssignColors();
			// Each row moves down by i times its background height. For example, with a height of
			// 40, info 2 sits 80 below start.
			list[i].transform.localPosition = start - Science.UnitY * (i * list[i].m_Background.height);
		}
	}

	// Clicking the object plays the sound.
	public static void AssignUISound(Transform t, string soundName)
	{
		t.gameObject.AddComponent<UINoiseMaker>().m_AudioID = soundName;
	}

	#endregion

	#region Misc

	// Calls cb with each cell's position, row by row: each column adds stepX, each row adds stepY.
	public static void GenerateGrid(int count, int columns, Vector3 start, float stepX, float stepY, GridCallback cb)
	{
		for (int i = 0; i < count; ++i)
		{
			// Column is i modulo columns and row is i divided by columns. For example, 5 cells in
			// 2 columns land in rows 0, 0, 1, 1, 2.
			cb(i, start + new Vector3(stepX * (i % columns), stepY * (i / columns), 0.0f));
		}
	}

	// The [Description] of an enum value, else its name.
	public static string GetDescription(System.Enum e)
	{
		// The enum value's name is used to find its field, whose DescriptionAttribute supplies the
		// text.
		object[] attributes = e.GetType().GetField(e.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
		return attributes.Length > 0 ? ((DescriptionAttribute)attributes[0]).Description : e.ToString();
	}

	public static string RandomString(string[] options)
	{
		// Unity's integer Range excludes its maximum, so any index from 0 to Length - 1 can come
		// out. This draws on Unity's shared generator, not on Rng's seed.
		return options[Random.Range(0, options.Length)];
	}

	public static bool Chance(float p)
	{
		// A p of 0 or less never succeeds.
		return Random.value < p;
	}

	// Sets the layer of t and everything under it, except objects on ignoreLayer.
	public static void SetLayerRecursively(Transform t, int layer, int ignoreLayer)
	{
		// An object on ignoreLayer keeps its layer, but its children are still visited below.
		if (t.gameObject.layer != ignoreLayer)
		{
			t.gameObject.layer = layer;
		}
		for (int i = 0; i < t.childCount; ++i)
		{
			SetLayerRecursively(t.GetChild(i), layer, ignoreLayer);
		}
	}

	// Squash and stretch that dies out as t goes from 0 to 1.
	public static Vector3 WiggleScale(float t)
	{
		// Two full sine cycles fade out linearly. For example, at t = 0.125, s = 0.2 × 1 × 0.875 =
		// 0.175, giving (0.825, 1.175, 0.825), and at t = 1 the scale is back to one.
		float s = 0.2f * Mathf.Sin(t * Mathf.PI * 4.0f) * (1.0f - t);
		return new Vector3(1.0f - s, 1.0f + s, 1.0f - s);
	}

	#endregion
}
