/*
 * Models units of work for workers and the list helpers that scan, count and cancel them. A Job
 * reads as false when it is null or when m_Active is cleared. Cancelling only flips that flag, and
 * the list scans skip such jobs through that conversion. ManageStockingInventory ties the helpers
 * together: it prunes dead jobs, then tops up DELIVER jobs toward the requirements and STORE jobs
 * for surplus inventory, each capped per call and per carry load.
 */
using UnityEngine;
using System.Collections.Generic;

public class Job
{
	public delegate void OnComplete(Job job);
	public delegate void OnProgress(float percent_progress);

	public Type m_Type;
	public bool m_Active = true;
	public Peab m_Worker;
	public ResourceCount m_ResourceCount;
	public RecipeData m_RecipeData;
	public Profession m_Profession = Profession.NONE;
	public bool m_Prioritized;
	public bool m_AllowChildLabor;
	public float m_Time;
	public float m_Progress;
	public GameObject m_Target;
	public Building m_Building;
	public float m_SpecialHeight;
	public OnProgress m_OnProgress;
	public OnComplete m_OnComplete;

	public enum Type
	{
		BUILD,		//	go to pos, do stuff over time
		HARVEST,	//	go to pos, pick stuff up over time, continues until all within box are collected
		COLLECT,	//	go to pos, collect specific resource, continues until quantity is reached
		DELIVER,	//	bring quantity of resource to target, repeats until resource count of target reaches threshold
		FILL,		//	get resource and deliver it to commercial storage, continues until threshold reached
		UNFILL,		//	get resource from commercial storage and deliver it to peabs, continues until resource count of storage reaches threshold
		PLANT,		// 	plant bushes/trees
		CRAFT,		// 	craft firearms and equipment
		STORE,
	}

	public override string ToString()
	{
		string msg = "Type: " + m_Type;
		if (m_ResourceCount.m_Count > 0)
		{
			msg += " " + m_ResourceCount.ToString();
		}
		if (m_Target)
		{
			msg += " to " + m_Target.name;
		}

		return msg;
	}

	/// <summary>
	/// Lets a job be tested as a condition: null and cancelled jobs both read as false, which the
	/// list helpers and RemoveAll below rely on.
	/// </summary>
	public static implicit operator bool(Job j)
	{
		if (j == null)
			return false;
		return j.m_Active;
	}

	/// <summary>
	/// STORE needs some storage to be returned for a request of 20, and FILL and DELIVER take the
	/// result for the job's own resource count; every other type counts as possible.
	/// </summary>
	public static bool IsPossible( PlanetManager planet, Job job )
	{
		switch(job.m_Type)
		{
		case Type.STORE:
			return planet.GetBestStorage(Vector3.zero, 20) != null;
		case Type.FILL:
		case Type.DELIVER:
			return planet.GetBestStorage(Vector3.zero, job.m_ResourceCount);
		default:
			return true;
		}
	}

	public static bool ListContainsDeliveryJob( List<Job> l, Resource r )
	{
		for(int i=0;i<l.Count;i++)
		{
			if(l[i] && l[i].m_Type == Type.DELIVER && l[i].m_ResourceCount.m_Resource == r)
			{
				return true;
			}
		}
		return false;
	}

	public static Job GetFirstOfType( List<Job> l, Type t )
	{
		for(int i=0;i<l.Count;i++)
		{
			if(l[i] && l[i].m_Type == t)
			{
				return l[i];
			}
		}
		return null;
	}

	public static bool ListContainsJobType( List<Job> l, Type t )
	{
		for(int i=0;i<l.Count;i++)
		{
			if(l[i] && l[i].m_Type == t)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Unlike the lookups above, this does not apply the bool test, so cancelled jobs of the type
	/// still add their counts.
	/// </summary>
	public static int CountResourceInvolvedInJobType( List<Job> l, Type t, Resource r )
	{
		int count = 0;
		for(int i=0;i<l.Count;i++)
		{
			if(l[i].m_Type == t && l[i].m_ResourceCount.m_Resource == r)
			{
				count += l[i].m_ResourceCount.m_Count;
			}
		}
		return count;
	}

	/// <summary>
	/// Cancels by clearing m_Active; the jobs stay in the list until a later RemoveAll drops them.
	/// </summary>
	public static void CancelJobsOfType( List<Job> l, Type t )
	{
		for(int i=0;i<l.Count;i++)
		{
			if(l[i].m_Type == t)
			{
				l[i].m_Active = false;
			}
		}
	}

	public static void CancelJobsOfType( List<Job> l, Type t, Resource r )
	{
		for(int i=0;i<l.Count;i++)
		{
			if(l[i].m_Type == t && l[i].m_ResourceCount.m_Resource == r)
			{
				l[i].m_Active = false;
			}
		}
	}

	/// <summary>
	/// Returns true only when, after pruning and topping up, the list holds neither DELIVER nor
	/// STORE jobs. Delivery and storing undo each other per resource: creating one kind cancels the
	/// other kind for that resource.
	/// </summary>
	public static bool ManageStockingInventory(PlanetManager planet, GameObject us, Inventory inv, List<ResourceCount> requirements, List<Job> jobList, int maxAllowedDeliveryJobs = 3, int maxAllowedStoringJobs = 3, int carrySize = 5 )
	{
		// With nothing required, all pending deliveries are cancelled, and the pruning below then
		// removes them.
		if(requirements == null || requirements.Count == 0)
		{
			CancelJobsOfType (jobList, Job.Type.DELIVER);
		}
		if(DebugController.WideLoads)
		{
			carrySize = Mathf.Max (carrySize, 50);
		}

		// Drops null and cancelled jobs so the counts below see only live ones.
		jobList.RemoveAll( x => !x );
		int deliveryJobs = 0;
		int storingJobs = 0;
		for(int i=0;i<jobList.Count;i++)
		{
			Job j = jobList[i];
			if(j.m_Type == Job.Type.DELIVER)
			{
				deliveryJobs++;
			}
			else if(j.m_Type == Job.Type.STORE)
			{
				storingJobs++;
			}
		}

		// Each pass over the requirements may add one job per resource; passes repeat until the
		// cap is hit or a pass adds nothing.
		while(deliveryJobs < maxAllowedDeliveryJobs)
		{
			bool createdJob = false;
			for(int i=0;requirements != null && i<requirements.Count;i++)
			{
				ResourceCount rc = requirements[i];
				// Shortfall is the requirement minus stock minus what pending deliveries already
				// bring, capped at one load. E.g. need 10, hold 3, 2 on the way, carrySize 5:
				// 10-3-2=5, min(5,5)=5, so one job for 5; the next pass sees 7 in flight and the
				// shortfall falls to 0.
				int required = rc.m_Count;
				required -= inv.GetCountForType( rc.m_Resource );
				required -= CountResourceInvolvedInJobType (jobList, Job.Type.DELIVER, rc.m_Resource);

				required = Mathf.Min (required, carrySize);
				if(required > 0)
				{
					Job job = planet.CreateJob (us, Job.Type.DELIVER, 1f);
					job.m_ResourceCount = new ResourceCount (rc.m_Resource, required);
					jobList.Add (job);
					createdJob = true;
					deliveryJobs++;

					CancelJobsOfType (jobList, Job.Type.STORE, rc.m_Resource);
				}

				if(deliveryJobs >= maxAllowedDeliveryJobs)	break;
			}

			if(!createdJob)
			{
				break;
			}
		}

		while(storingJobs < maxAllowedStoringJobs)
		{
			bool createdJob = false;
			for(int i=0;i<inv.m_Resources.Count;i++)
			{
				ResourceCount rc = inv.m_Resources[i];

				// Surplus is the held count minus every requirement for that resource minus what
				// STORE jobs already take, capped at one load. E.g. hold 12, need 4, none queued,
				// carrySize 5: 12-4=8 and min(8,5)=5; the next pass gives 12-4-5=3.
				int total = rc.m_Count;
				for (int j = 0; requirements != null && j < requirements.Count; ++j)
				{
					if (requirements [j].m_Resource == rc.m_Resource)
					{
						total -= requirements [j].m_Count;
					}
				}
				total -= CountResourceInvolvedInJobType (jobList, Job.Type.STORE, rc.m_Resource);

				total = Mathf.Min (total, carrySize);
				if(total > 0)
				{
					Job job = planet.CreateJob (us, Job.Type.STORE, 1f);
					job.m_ResourceCount = new ResourceCount (rc.m_Resource, total);
					jobList.Add (job);
					createdJob = true;
					storingJobs++;
					CancelJobsOfType (jobList, Job.Type.DELIVER, rc.m_Resource);
				}

				if(storingJobs >= maxAllowedStoringJobs)	break;
			}

			if(!createdJob)
			{
				break;
			}
		}

		return storingJobs == 0 && deliveryJobs == 0;
	}
}
