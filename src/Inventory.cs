/*
 * Keeps a list of resource counts, one entry per resource type, and supports adding, removing and
 * taking amounts, checking recipe inputs and running recipes. The size cap in m_MaxSize, where a
 * negative value means unlimited, is enforced only by ManageSize. ManageSize also refreshes
 * m_CurSize, and GetFilledRatio and HasRoomFor read that cached value, so they lag until
 * ManageSize runs again.
 */
using System.Collections.Generic;
using UnityEngine;

public class Inventory
{
	public Inventory()
	{
		m_Resources = new List<ResourceCount>();
	}

	/// <summary>
	/// Merges into the existing entry for r or appends a new one; Resource.NONE is ignored. A
	/// negative c lowers the count but never removes the entry.
	/// </summary>
	public void Add(Resource r, int c)
	{
		if(r == Resource.NONE)
		{
			return;
		}

		for(int i = 0; i < m_Resources.Count; ++i)
		{
			ResourceCount rc = m_Resources[i];
			if(rc.m_Resource == r)
			{
				rc.m_Count += c;
				m_Resources[i] = rc;
				return;
			}
		}
		m_Resources.Add(new ResourceCount(r, c));
	}

	public void Add(ResourceCount rc)
	{
		Add(rc.m_Resource, rc.m_Count);
	}

	public void Add(List<ResourceCount> list)
	{
		for(int i = 0; i < list.Count; ++i)
		{
			Add(list[i]);
		}
	}

	/// <summary>
	/// Clamps to what is held and returns the amount actually removed: holding 3 and removing 5
	/// returns 3 and drops the entry. A resource that is not held returns 0.
	/// </summary>
	public int Remove(Resource r, int c)
	{
		for(int i = 0; i < m_Resources.Count; ++i)
		{
			ResourceCount rc = m_Resources[i];
			if(rc.m_Resource == r)
			{
				int amountRemoved = Mathf.Min(c, rc.m_Count);
				rc.m_Count -= amountRemoved;
				m_Resources[i] = rc;
				if(rc.m_Count <= 0)
				{
					m_Resources.RemoveAt(i);
				}
				return amountRemoved;
			}
		}
		return 0;
	}

	public int Remove(ResourceCount rc)
	{
		return Remove (rc.m_Resource, rc.m_Count);
	}

	public void Remove(List<ResourceCount> list)
	{
		for(int i = 0; i < list.Count; ++i)
		{
			ResourceCount rc = list[i];
			if(rc.m_Count > 0 && rc.m_Resource != Resource.NONE)
			{
				Remove(rc);
			}
		}
	}

	/// <summary>
	/// Works like Remove but reports the result through taker, and returns true whenever the
	/// resource is held, even if less than asked. When the resource is not held, a debug-infinite
	/// resource yields the full request.
	/// </summary>
	public bool Take(ResourceCount rc, out ResourceCount taker)
	{
		taker.m_Resource = Resource.NONE;
		taker.m_Count = 0;

		for(int i = 0; i < m_Resources.Count; ++i)
		{
			ResourceCount inv = m_Resources[i];
			if(inv.m_Resource == rc.m_Resource)
			{
				int amountTaken = Mathf.Min(rc.m_Count, inv.m_Count);
				taker.m_Resource = rc.m_Resource;
				taker.m_Count += amountTaken;
				inv.m_Count -= amountTaken;
				m_Resources[i] = inv;

				if(inv.m_Count <= 0)
				{
					m_Resources.RemoveAt(i);
				}
				return true;
			}
		}
		if(DebugController.IsResourceInfinite (rc.m_Resource))
		{
			taker = rc;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Raises each resource to at least the listed count and never lowers one: holding 3 with a
	/// target of 5 adds 2.
	/// </summary>
	public void TopOff(List<ResourceCount> resources)
	{
		for(int i = 0; i < resources.Count; ++i)
		{
			ResourceCount rc = resources [i];
			int existing = GetCountForType (rc.m_Resource);
			int add = rc.m_Count - existing;
			if(add > 0)
			{
				Add(rc.m_Resource, add);
			}
		}
	}

	public int GetCountForType(Resource r)
	{
		for(int i = 0; i < m_Resources.Count; ++i)
		{
			if(m_Resources[i].m_Resource == r)
			{
				return m_Resources[i].m_Count;
			}
		}
		return 0;
	}

	/// <summary>
	/// With an unlimited size the divisor clamps to 1, so the result equals m_CurSize.
	/// </summary>
	public float GetFilledRatio()
	{
		return m_CurSize / Mathf.Max (1, (float)m_MaxSize);
	}

	/// <summary>
	/// Credits each requirement only up to its needed amount: needing 4 and 6 while holding 2 and
	/// 10 gives (2+6)/10 = 0.8. An empty list divides 0 by 0.
	/// </summary>
	public float PercentForRequirements( List< ResourceCount > rc )
	{
		float total = 0;
		for(int i = 0; i < rc.Count; ++i)
		{
			total += rc[i].m_Count;
		}

		float have = 0;
		for(int i = 0; i < rc.Count; ++i)
		{
			have += Mathf.Min(rc[i].m_Count, GetCountForType(rc[i].m_Resource));
		}
		return have / total;
	}

	public bool HasRequirements(List< ResourceCount > requirements)
	{
		for(int i = 0; i < requirements.Count; ++i)
		{
			if(GetCountForType(requirements[i].m_Resource) < requirements[i].m_Count)
			{
				return false;
			}
		}
		return true;
	}

	public bool CanCompleteRecipe(RecipeData recipe)
	{
		for(int i = 0; i < recipe.m_Inputs.Count; ++i)
		{
			if(GetCountForType(recipe.m_Inputs[i].m_Resource) < recipe.m_Inputs[i].m_Count)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Does not call CanCompleteRecipe first; Remove clamps any missing inputs. An output below
	/// full chance gets two independent rolls: one on m_RandomChance and one on m_EducatedChance
	/// scaled by education_level. Either success adds the output.
	/// </summary>
	public void PerformRecipe(RecipeData recipe, float education_level)
	{
		//Remove Inputs
		for(int i = 0; i < recipe.m_Inputs.Count; ++i)
		{
			Remove(recipe.m_Inputs[i]);
		}

		//Add Outputs
		for(int i = 0; i < recipe.m_Outputs.Count; ++i)
		{
			RecipeOutput ro = recipe.m_Outputs[i];

			if(ro.m_RandomChance >= 1.0f)
			{
				Add(ro.m_Resource, ro.m_Count);
			}
			else
			{
				bool random_success = UnityEngine.Random.Range(0.0f, 1.0f) < ro.m_RandomChance;
				bool experience_success = UnityEngine.Random.Range(0.0f, 1.0f) < (ro.m_EducatedChance * education_level);
				if(random_success || experience_success)
				{
					Add(ro.m_Resource, ro.m_Count);
				}
			}
		}
	}

	/// <summary>
	/// Returns the first held resource, in list order, that the recipe does not need, or NONE if
	/// every held resource is needed.
	/// </summary>
	public Resource GetUnneededResource(RecipeData recipe)
	{
		for(int i = 0; i < m_Resources.Count; ++i)
		{
			if(m_Resources[i].m_Count <= 0 || m_Resources[i].m_Resource == Resource.NONE)
			{
				continue;
			}

			bool isNeeded = recipe.IsResourceNeeded(m_Resources[i].m_Resource);
			if(!isNeeded)
			{
				return m_Resources[i].m_Resource;
			}
		}
		return Resource.NONE;
	}

	public void Clear()
	{
		m_Resources.Clear();
	}

	/// <summary>
	/// For example, max 20, cached size 15 and spaaace 5 gives 15 &lt;= 15, so it returns true.
	/// </summary>
	public bool HasRoomFor(int spaaace)
	{
		if(m_MaxSize < 0)
		{
			return true;
		}
		return m_CurSize <= (m_MaxSize - spaaace);
	}

	/// <summary>
	/// Returns false when the size is unlimited or under the cap. Otherwise it removes at most 10
	/// units per call, min(10, size minus cap), so sitting exactly at the cap returns true with
	/// nothing removed. Entries emptied here stay in the list.
	/// </summary>
	public bool ManageSize()
	{
		m_CurSize = 0;
		for(int i = 0; i < m_Resources.Count; ++i)
		{
			m_CurSize += m_Resources[i].m_Count;
		}
		if(m_MaxSize < 0 || m_CurSize < m_MaxSize)
		{
			return false;
		}

		int numToDestroy = 10;
		numToDestroy = Mathf.Min (numToDestroy, m_CurSize - m_MaxSize);

		for(int n = 0; n < numToDestroy; ++n)
		{
			// Picks a unit uniformly by walking the counts: with counts 3 and 5, a roll of 4 skips
			// the first entry (4 - 3 = 1) and takes from the second.
			int rngesus = UnityEngine.Random.Range(0, m_CurSize);
			for(int i = 0; i < m_Resources.Count; ++i)
			{
				ResourceCount rc = m_Resources[i];
				if(rc.m_Count > rngesus)
				{
					rc.m_Count--;
					m_CurSize--;
					m_Resources[i] = rc;
					break;
				}
				else
				{
					rngesus -= rc.m_Count;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Spawns one cube per non-empty entry, passing the whole entry. The inventory itself is left
	/// unchanged.
	/// </summary>
	public void Spew(PlanetManager planet, Vector3 pos)
	{
		for(int i = 0; i < m_Resources.Count; ++i)
		{
			ResourceCount rc = m_Resources[i];
			if(rc.m_Count <= 0)
			{
				continue;
			}
			ResourceCube.Create(planet, pos, UnityEngine.Random.rotation, rc, false);
		}
	}

	public int m_MaxSize;
	public int m_CurSize;
	public List<ResourceCount> m_Resources;
}
