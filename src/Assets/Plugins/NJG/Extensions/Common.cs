using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
using AnimationOrTween;

namespace AnimationOrTween
{
	/// <summary>
	/// Reverse and Forward share the values -1 and 1 with DisableCondition, so the two enums
	/// compare by value. Keep them aligned.
	/// </summary>
	public enum Direction
	{
		Reverse = -1,   /// Play the animation in reverse order, making it go from end to start.
		Toggle = 0,     /// If the animation is playing in reverse, it will go forward instead.
		Forward = 1,    /// Play the animation in a forward order, making it go from start to end.
	}

	/// <summary>
	/// These values are unnumbered, so inserting an entry shifts every later value that was stored
	/// as an integer.
	/// </summary>
	public enum Trigger
	{
		OnClick,                                /// Using BoxCollider's OnClick() event.
		OnHover,                                /// Using BoxCollider's OnHover() event.
		OnPress,                                /// Using BoxCollider's OnPress() event.
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,                             /// Using UIButtonActivate's value.
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,              /// Using BoxCollider's OnDoubleClick() event.
		OnSelect,                               /// Using BoxCollider's OnSElect() event.
		OnSelectTrue,
		OnSelectFalse,
	}

	public enum EnableCondition
	{
		DoNothing,              // If another script activates this one, ignore it.
		EnableThenPlay,         // Enable the game object before playing the animation.
		IgnoreDisabledState,    // Ignore the disabled state, playing the animation anyway.
	}

	/// <summary>
	/// Values mirror Direction: -1 for reverse, 1 for forward and 0 for neither.
	/// </summary>
	public enum DisableCondition
	{
		DisableAfterReverse = -1,   // Disable this script/game object after playing the animation in reverse.
		DoNotDisable = 0,           // Do not disable after the animation.
		DisableAfterForward = 1,    // Disable this script/game object after playing the animation forward.
	}
}
