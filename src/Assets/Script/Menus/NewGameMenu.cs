/*
 * Builds the new-game setup panel: a world name field, selector bars for start season, supplies,
 * settlers, monsters and universe size, a seed field, and Go, Back and Switch buttons. Create
 * attaches the component to a loaded panel, records the owning menu, then runs CreateElements and
 * Layout in that order, because Layout positions the widgets CreateElements made. Every frame,
 * Update shows or hides the Switch button and rewrites each explanation label from the current
 * selector data. Go hands the chosen indices to GameController and destroys the panel. Back
 * reactivates the owner and sends it "Resume" before destroying the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class Panel_NewGameMenu : MonoBehaviour
{
	#region	Settings

	UILabel	m_TextWorldName;
	UILabel	m_TextStartSeason;
	UILabel	m_TextSupplies;
	UILabel	m_TextColonists;
	UILabel	m_TextMonsters;
	UILabel	m_TextUniverseSize;
	UILabel m_TextSeed;
	UILabel	m_ExplanationSeason;
	UILabel	m_ExplanationSupplies;
	UILabel	m_ExplanationColonists;
	UILabel	m_ExplanationMonsters;
	UILabel	m_ExplanationUniverseSize;

	UIInput	m_InputWorldName;
	UIInput	m_InputSeed;

	UISelectorBar	m_SelectStartSeason;
	UISelectorBar	m_SelectSupplies;
	UISelectorBar	m_SelectColonists;
	UISelectorBar	m_SelectMonsters;
	UISelectorBar	m_SelectUniverseSize;

	UIButton	m_ButtonGo;
	UIButton	m_ButtonBack;
	UIButton	m_ButtonSwitchSeed;

	/// <summary>
	/// The menu that opened this panel. OnBack reactivates it.
	/// </summary>
	GameObject		m_Owner;

	#endregion

	#region Creation

	/// <summary>
	/// The owner is stored before CreateElements and Layout run, and the caller is expected to have
	/// hidden it.
	/// </summary>
	public static Panel_NewGameMenu Create( Transform parent, GameObject owner )
	{
        UIPanel	panel = Utils.LoadUIPanel( "Options", parent );
		GameObject	go = panel.gameObject;
		Panel_NewGameMenu	box = go.AddComponent<Panel_NewGameMenu>();
		box.m_Owner = owner;
		box.CreateElements();
		box.Layout();
		return box;
	}

	#endregion

	#region Creation and Layout
	
	public void CreateElements()
	{
		m_TextWorldName = Utils.LoadUITextHeaderLocalized( this.transform, "World Name:" );
		m_TextStartSeason = Utils.LoadUITextHeaderLocalized( this.transform, "Start Season:" );
		m_TextSupplies = Utils.LoadUITextHeaderLocalized( this.transform, "Supplies:" );
		m_TextColonists = Utils.LoadUITextHeaderLocalized( this.transform, "Settlers:" );
		m_TextMonsters = Utils.LoadUITextHeaderLocalized( this.transform, "Monsters:" );
		m_TextUniverseSize = Utils.LoadUITextHeaderLocalized( this.transform, "Universe:" );
		m_TextSeed = Utils.LoadUITextHeaderLocalized( this.transform, "Seed:" );

		m_ExplanationSeason = Utils.LoadUITextCommon( this.transform );
		m_ExplanationSupplies = Utils.LoadUITextCommon( this.transform );
		m_ExplanationColonists = Utils.LoadUITextCommon( this.transform );
		m_ExplanationMonsters = Utils.LoadUITextCommon( this.transform );
		m_ExplanationUniverseSize = Utils.LoadUITextCommon( this.transform );
		
		m_InputWorldName = Utils.LoadUIInputOneLiner( this.transform );
		m_InputSeed = Utils.LoadUIInputOneLiner( this.transform );

		// Each entry pairs a label with a data value that GetData returns. For supplies, settlers,
		// monsters and sizes the value equals the entry's position, so GetData and m_Index agree
		// for those bars.
		var seasons = new List<UISelectorInfo>
			                        {
				                        new UISelectorInfo("Spring", Season.SPRING),
				                        new UISelectorInfo("Summer", Season.SUMMER),
				                        new UISelectorInfo("Fall", Season.FALL),
				                        new UISelectorInfo("Winter", Season.WINTER)
			                        };
		var supplies = new List<UISelectorInfo>
			                        {
				                        new UISelectorInfo("Sparse", 0),
				                        new UISelectorInfo("Adequate", 1),
				                        new UISelectorInfo("Abundant", 2)
			                        };
		var colonists = new List<UISelectorInfo>
			                        {
				                        new UISelectorInfo("Few", 0),
				                        new UISelectorInfo("Adequate", 1),
				                        new UISelectorInfo("Many", 2)
			                        };
		var monsters = new List<UISelectorInfo>
			                        {
				                        new UISelectorInfo("None",0),
				                        new UISelectorInfo("Rare",1),
				                        new UISelectorInfo("Common",2),
				                        new UISelectorInfo("Overwhelming",3)
			                        };	
		var	sizes = new List<UISelectorInfo>
			                        {
				                        new UISelectorInfo("Tiny",0),
				                        new UISelectorInfo("Small",1),
				                        new UISelectorInfo("Medium",2),
				                        new UISelectorInfo("Large",3)
			                        };	
	
		// Only the season bar has a change callback, which pushes the season to GameController at
		// once. The other bars are read only when Go is pressed.
		m_SelectStartSeason = UISelectorBar.Create(transform, seasons, OnSeasonChange);
		m_SelectSupplies = UISelectorBar.Create( transform, supplies, null );
		m_SelectColonists = UISelectorBar.Create( transform, colonists, null );
		m_SelectMonsters = UISelectorBar.Create( transform, monsters, null );
		m_SelectUniverseSize = UISelectorBar.Create(transform, sizes, null);

		// Starting choices: Spring, Adequate supplies, Adequate settlers, Common monsters and a
		// Small universe.
		m_SelectStartSeason.SetIndex(0);
		m_SelectSupplies.SetIndex( 1 );
		m_SelectColonists.SetIndex( 1 );
		m_SelectMonsters.SetIndex( 2 );
		m_SelectUniverseSize.SetIndex(1);
		
		m_ButtonBack = Utils.LoadUIButtonText( this.transform, this, "Back", "OnBack" );
		m_ButtonGo = Utils.LoadUIButtonText( this.transform, this, "Go", "OnGo" );
		
		m_ButtonSwitchSeed = Utils.LoadUIButtonText(this.transform, this, "Switch", "OnSwitchSeed");
		

		Utils.AssignUISound( m_ButtonBack.transform, "Button Click Back" );
		Utils.AssignUISound( m_ButtonGo.transform, "Button New Game" );
	
		m_InputWorldName.value = NameGen.GetPlanetName();
		// The seed field starts out equal to GameController's current seed, so the Switch button
		// stays hidden until the text is edited.
		m_InputSeed.value = GameController.GetRandomSeed();
		m_InputSeed.onReturnKey = UIInput.OnReturnKey.Submit;
		// Pressing Return in the seed field submits the field and calls OnSeedReturn, which
		// reseeds only when the text has changed.
		m_InputSeed.onSubmit.Add(new EventDelegate(this, "OnSeedReturn"));
	
	}
	
	public void Layout()
	{
		TweakGroup group = Tweak.GetGroup("Panel_NewGame");
		// Registers this object and the method name "Layout" with the tweak group, so the same
		// group can call Layout again when its values change.
		group.Listen(gameObject, "Layout");
	
		float text_x = (float)group["Text X"];
		float selector_x = (float)group["Selector X"];
		float toggle_x = (float)group["Toggle X"];
		float	input_x = (float)group["Input X"];
		float button_x = (float)group["Button X"];
		float confirm_x = (float)group["Confirm X"];
		
		float y = (float)group["Start Y"];
		float step = (float)group["Spacing Y"];
	
		float expx = (float)group["Explanation X"];
		float expy = (float)group["Explanation Y Offset"];
		float expstep = (float)group["Explanation Y Step"];
		
		int selector_width = (int)group["Item Width"];
		int	input_width = (int)group["Input Width"];
	
		m_SelectSupplies.Width = selector_width;
		m_SelectMonsters.Width = selector_width;
		m_SelectColonists.Width = selector_width;
		m_SelectStartSeason.Width = selector_width;
		m_SelectUniverseSize.Width = selector_width;
		
		m_InputSeed.gameObject.GetComponent<UISprite>().width = input_width;
		m_InputWorldName.gameObject.GetComponent<UISprite>().width = input_width;
	
		// Rows are stacked by passing y by reference. For example, with Start Y 100 and Spacing Y
		// -40, the world name row sits at 100 and the season row at 60. Each explanation then uses
		// its own offset and step.
		PlaceEntry( m_TextWorldName, m_InputWorldName, null, text_x, input_x, confirm_x, step, ref y );
		PlaceEntry( m_TextStartSeason, m_SelectStartSeason, null, text_x, selector_x, confirm_x, step, ref y);
		PlaceExplanation( m_ExplanationSeason, expx, expy, expstep, ref y);
		PlaceEntry( m_TextSupplies,	m_SelectSupplies, null, text_x, selector_x, confirm_x, step, ref y );
		PlaceExplanation( m_ExplanationSupplies, expx, expy, expstep, ref y );
		PlaceEntry( m_TextColonists, m_SelectColonists, null, text_x, selector_x, confirm_x, step, ref y );
		PlaceExplanation( m_ExplanationColonists, expx, expy, expstep, ref y );
		PlaceEntry( m_TextMonsters, m_SelectMonsters, null, text_x, selector_x, confirm_x, step, ref y );
		PlaceExplanation( m_ExplanationMonsters, expx, expy, expstep, ref y );
		PlaceEntry( m_TextUniverseSize, m_SelectUniverseSize, null, text_x, selector_x, confirm_x, step, ref y);
		PlaceExplanation( m_ExplanationUniverseSize, expx, expy, expstep, ref y );
		PlaceEntry( m_TextSeed, m_InputSeed, null, text_x, input_x, confirm_x, step, ref y );
		// A null label skips the text step, so the Go and Back buttons use only the button column.
		PlaceEntry( null, m_ButtonGo, null, 0, button_x, confirm_x, step, ref y );
		PlaceEntry( null, m_ButtonBack, null, 0, button_x, confirm_x, step, ref y );
		
		m_ButtonSwitchSeed.transform.localPosition = (Vector3)group["Switch Seed Pos"];
	}
	
	/// <summary>
	/// Places one row and advances y by step. The label is right-aligned at text_x. The widget and
	/// the confirm button sit at fixed columns, because each assignment to pos.x replaces the
	/// earlier value. Any of the three may be null and is then skipped.
	/// </summary>
	void	PlaceEntry( UILabel label, MonoBehaviour widget, UIButton confirm, float text_x, float widget_x, float confirm_x, float step, ref float y )
	{
		Vector3 pos = new Vector3( text_x, y, 0 );
		if (label)
		{
			label.alignment = NGUIText.Alignment.Right;
			label.transform.localPosition = pos;
			pos.x += label.width;
		}
		if (widget)
		{
			pos.x = widget_x;
			widget.transform.localPosition = pos;
		}
		if (confirm)
		{
			pos.x = confirm_x;
			confirm.transform.localPosition = pos;
		}
		y += step;
	}
	
	/// <summary>
	/// Left-aligns the label with a fixed width of 400 so long localized text wraps. It is drawn at
	/// y plus y_offset, and y then advances by the explanation step.
	/// </summary>
	void PlaceExplanation( UILabel label, float x, float y_offset, float step, ref float y )
	{
		label.alignment = NGUIText.Alignment.Left;
		label.width = 400;
		label.transform.localPosition = new Vector3( x, y + y_offset, 0 );
		y += step;
	}

	#endregion

	#region Event Handlers
	
	public void	Update()
	{
		// The Switch button shows only while the typed seed differs from the seed GameController
		// currently uses.
		m_ButtonSwitchSeed.gameObject.SetActive(m_InputSeed.value != GameController.GetRandomSeed());
		UpdateExplanations();
	}
	
	/// <summary>
	/// Builds the localization key from the selected data value. For example, supplies value 2
	/// gives "New Game Explain Supplies 2". A season outside the four listed cases leaves the old
	/// season text unchanged.
	/// </summary>
	public void UpdateExplanations()
	{
		switch ((Season)m_SelectStartSeason.GetData()) {
		case Season.SPRING:
			m_ExplanationSeason.text = Localize.Text("New Game Explain Spring");
			break;
		case Season.SUMMER:
			m_ExplanationSeason.text = Localize.Text("New Game Explain Summer");
			break;
		case Season.FALL:
			m_ExplanationSeason.text = Localize.Text("New Game Explain Fall");
			break;
		case Season.WINTER:
			m_ExplanationSeason.text = Localize.Text("New Game Explain Winter");
			break;
		}
	
		int value = (int)m_SelectSupplies.GetData();
		m_ExplanationSupplies.text = Localize.Text("New Game Explain Supplies "+value);
		
		value = (int)m_SelectColonists.GetData();
		m_ExplanationColonists.text = Localize.Text("New Game Explain Colonists "+value);
		
		value = (int)m_SelectMonsters.GetData();
		m_ExplanationMonsters.text = Localize.Text("New Game Explain Monsters "+value);
		
		value = (int)m_SelectUniverseSize.GetData();
		m_ExplanationUniverseSize.text = Localize.Text("New Game Explain Universe "+value);

	}
	
	/// <summary>
	/// The index argument is ignored. The season is read back from the bar's data instead.
	/// </summary>
	public void OnSeasonChange(int index)
	{
		Season season = (Season)m_SelectStartSeason.GetData();
		GameController.SetSeason(season);
	}
	
	public void	OnGo()
	{
		// Returns silently while the home world is not ready, leaving the panel open so Go can be
		// pressed again.
		if (!GameController.IsHomeWorldReady())
			return;
	
	    // The last argument scales the monster index to the range 0–1. For example, Common (2)
	    // gives 2/3 ≈ 0.667 and Overwhelming (3) gives 1.0.
	    GameController.StartGame(m_InputWorldName.value,
	                             m_SelectSupplies.m_Index,
	                             m_SelectColonists.m_Index,
	                             m_SelectMonsters.m_Index,
	                             m_SelectUniverseSize.m_Index,
	                             m_SelectMonsters.m_Index / 3.0f);

		// Game started
		Destroy(gameObject);
	}

	public void OnBack()
	{
		// Turn on the front end
		m_Owner.gameObject.SetActive(true);
		// DontRequireReceiver keeps SendMessage from reporting an error if the owner has no Resume
		// method.
		m_Owner.SendMessage("Resume", SendMessageOptions.DontRequireReceiver);

		Destroy(this.gameObject);
	}

	public void	OnSeedReturn()
	{
		if (m_InputSeed.value != GameController.GetRandomSeed())
			OnSwitchSeed();
	}

	public void	OnSwitchSeed()
	{
		// Reseeds GameController with whatever text is in the seed field. Once that succeeds,
		// Update hides the Switch button because the seeds match again.
		GameController.ResetWithNewSeed( m_InputSeed.value );
	}

	#endregion

	public void Resume()
	{
		gameObject.SetActive(true);
	}
}
