/*
 * Loads the save/load list prefab and fills its grid with one element per save, newest first. It
 * keeps a single element highlighted as the selection and shows error text on request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Panel_SaveLoadBase : MonoBehaviour
{
	public UIGrid			m_Grid;
	public UISprite			m_ErrorBackground;
	public UILabel			m_ErrorText;
	public UISaveElem		m_ActiveElem;
	
	List< UISaveElem >	m_Elements;

	static public Panel_SaveLoadBase Create( Transform parent )
	{
		return Utils.LoadPrefab< Panel_SaveLoadBase >( "UI/Elements/SaveLoadBase", parent );
	}
	
	public void Populate()
	{
		List< SaveFileInfo > save_infos = SaveFile.CollectSaves();
		
		save_infos.Sort( ( SaveFileInfo x, SaveFileInfo y ) =>
		{
			// The arguments are swapped to sort in descending order of m_LastPlayed, so the most
			// recently played save comes first.
			return y.m_LastPlayed.CompareTo( x.m_LastPlayed );
		} );
		
		m_Elements = new List< UISaveElem >();
		
		for ( int i = 0; i < save_infos.Count; ++i )
		{
			UISaveElem elem = UISaveElem.Create( m_Grid.transform, save_infos[ i ] );
			m_Elements.Add( elem );
		}
	}
	
	public void OnElemSelected( UISaveElem elem )
	{
		if (!elem)
		{
			return;
		}
		// Turns off every other highlight, so after this call only the chosen element shows as
		// selected.
		for ( int i = 0; i < m_Elements.Count; ++i )
		{
			if (m_Elements[ i ] != elem)
			{
				m_Elements[ i ].m_Hilight.gameObject.SetActive( false );
			}
		}
		elem.m_Hilight.gameObject.SetActive( true );
		m_ActiveElem = elem;
	}
	
	public void ShowError( string text )
	{
		m_ErrorText.text = text;
		m_ErrorBackground.gameObject.SetActive( true );
	}
}
