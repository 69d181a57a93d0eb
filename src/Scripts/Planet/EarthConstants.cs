/*
 * Shared enums for planet ecology, seasons, professions, resources, building zones and building
 * collision layers, with Description attributes carrying display names. In Profession and
 * Resource, NONE sits at -1 outside the real values, which run without gaps from 0, and COUNT
 * equals how many real values there are.
 */
using System.ComponentModel;
using UnityEngine;

namespace UnityEngine
{
	public enum Ecology
	{
		Temperate,
		Tundra,
		Crystalline,
		Desert,
		Volcanic,
		Savanna,
		Barren, 
	}

	/// <summary>
	/// Numbered 0 to 3 from spring to winter.
	/// </summary>
	public enum Season
	{
		SPRING = 0,
		SUMMER = 1,
		FALL = 2,
		WINTER = 3,
	}

	public enum Profession
	{
		[Description("None")]
		NONE = -1,

		[Description("Farm")]
		FARM = 0,

		[Description("Forest")]
		FOREST = 1,

		[Description("Mine")]
		MINE = 2,

		[Description("Fishing")]
		FISHING = 3,

		[Description("Workshop")]
		WORKSHOP = 4,

		[Description("Factory")]
		FACTORY = 5,

		[Description("Hospital")]
		HOSPITAL = 6,

		[Description("School")]
		SCHOOL = 7,

		[Description("Dump")]
		DUMP = 8,

		[Description("Generator")]
		GENERATOR = 9,

		[Description("Cemetery")]
		CEMETERY = 10,

		[Description("Office")]
		OFFICE = 11,

		[Description("Fort")]
		FORT = 12,

		[Description("Lab")]
		LAB = 13,

		/// <summary>
		/// Fourteen professions, FARM through LAB; COUNT has no Description.
		/// </summary>
		COUNT = 14,
	}

	public enum Resource
	{
		[Description("None")]
		NONE = -1,

		[Description("Food")]
		FOOD = 0,

		[Description("Wood")]
		WOOD = 1,

		[Description("Stone")]
		STONE = 2,

		[Description("Coal")]
		COAL = 3,

		[Description("Iron")]
		IRON = 4,

		[Description("Steel")]
		STEEL = 5,

		[Description("Fuel")]
		FUEL = 6,

		[Description("Tools")]
		TOOL = 7,

		[Description("Jewelry")]
		JEWELRY = 8,

		[Description("Trash")]
		TRASH = 9,

		[Description("Paperwork")]
		PAPERWORK = 10,

		[Description("Clothes")]
		CLOTHES = 11,

		[Description("Weapons")]
		WEAPONS = 12,

		[Description("Electronics")]
		ELECTRONICS = 13,

		[Description("Booze")]
		BOOZE = 14,

		[Description("Energy")]
		ENERGY = 15,

		/// <summary>
		/// Sixteen resources, FOOD through ENERGY; COUNT has no Description.
		/// </summary>
		COUNT = 16,
	}

	public enum BuildingZoneType
	{
		[Description("Residential")]
		RESIDENTIAL = 0,

		/// <summary>
		/// Values after RESIDENTIAL count up implicitly: COMMERCIAL 1, INDUSTRIAL 2, ANYWHERE 3.
		/// </summary>
		[Description("Commercial")]
		COMMERCIAL,

		[Description("Industrial")]
		INDUSTRIAL,

		[Description("Anywhere")]
		ANYWHERE,
	}

	public enum BuildingCollisionLayer
	{
		/// <summary>
		/// No explicit values, so SURFACE is 0, OCEAN 1 and SUBTERRANEAN 2.
		/// </summary>
		[Description("Surface")]
		SURFACE,

		[Description("Ocean")]
		OCEAN,

		[Description("Subterranean")]
		SUBTERRANEAN
	}
}
