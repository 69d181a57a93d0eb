/*
 * Static editor helpers whose signatures take an array, list or string array by reference, a Func
 * mapping each element to its replacement, a label and a GUILayoutOption. The new() constraint
 * permits constructing fresh elements of T.
 */
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

public static class EditorUtils
{
	public static void DisplayArray< T >( ref T[] elements, Func< T, T > action, string label, GUILayoutOption guiOption ) where T : new()
	{
	}
	
	public static void DisplayList< T >( ref List< T > elements, Func< T, T > action, string label, GUILayoutOption guiOption ) where T : new()
	{
	}
	
	public static void DisplayStringArray( ref string[] elements, Func< string, string > action, string label, GUILayoutOption guiOption )
	{
	}
}
