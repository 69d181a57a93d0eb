/*
 * Holds the runtime state of every notification defined in Data and decides when each one is
 * shown. Start builds a NotificationImpl per data entry, links them, and binds test functions by
 * id. UpdateNotes then runs each unshown note's test against the active planet, skipping notes
 * whose m_FollowsOn parent has not been shown. Notes are identified everywhere, including in
 * saves, by the GetHashCode of their string id. Request shows a note on demand, and Save and Load
 * persist each note's shown flag and timer.
 */
using UnityEngine;
using System.Collections.Generic;

public class NotificationController: MonoBehaviour
{
    private List<NotificationImpl>  m_Notes;
    private static NotificationController s_Shared;

    void Awake()
    {
        if (s_Shared != null)
        {
            Destroy(this);
            return;
        }
        s_Shared = this;
    }

    void Start()
    {
        List<NotificationData> data_notes = Data.GetNotifications();

        m_Notes = new List<NotificationImpl>(data_notes.Count);
        for (int i = 0; i < data_notes.Count; ++i)
        {
            NotificationImpl impl = new NotificationImpl(data_notes[i]);
            m_Notes.Add(impl);
        }

        // Runs after the list is complete, so each ResolveLinks call sees every note.
        for (int i = 0; i < m_Notes.Count; ++i)
        {
            m_Notes[i].ResolveLinks(m_Notes);
        }

        Associate("TutFarmingNote", TestFarming);
        Associate("TutTimeControlNote", TestTimeControl);
        Associate("TutHousingNote", TestHousing);
        Associate("TutEnergyNote", TestEnergy);
        Associate("TutWorkersNote", TestWorkersNeeded);
        Associate("TutToolsNote", TestAlwaysTrue);
        Associate("TutLaunchPadNote", TestAlwaysTrue);
        Associate("TutStorageNote", TestStorageFull);
    }

    /// <summary>
    /// Matches by hash and takes the first note whose hash equals the id's. A missing id only logs
    /// a warning and leaves that note without a test, so UpdateNotes never marks it and only
    /// Request can show it.
    /// </summary>
    void Associate(string id, NotificationImpl.Test func)
    {
        int hash = id.GetHashCode();
        for (int i = 0; i < m_Notes.Count; ++i)
        {
            NotificationImpl note = m_Notes[i];
            if (note.m_IdHash == hash)
            {
                note.m_Test = func;
                return;
            }
        }

        Debug.LogWarning("NotificationController::Associate() Could not find Notification named: " + id);
    }

    public static void Reset()
    {
        for (int i = 0; i < s_Shared.m_Notes.Count; ++i)
        {
            NotificationImpl note = s_Shared.m_Notes[i];

            NotificationData data = Data.GetNotification(note.m_IdHash);
            note.m_Shown = false;
            note.m_Timer = 0f;
            // m_MaxTime is not saved; it always comes from the data delay here, or 30 seconds when
            // the data entry is missing.
            note.m_MaxTime = (data != null) ? data.m_Delay : 30f;
        }
    }

    public static void Request(string id, bool force = false)
    {
        // Every note with a matching hash is shown unless it was shown before; force shows it
        // again.
        int id_hash = id.GetHashCode();

        for (int i = 0; i < s_Shared.m_Notes.Count; ++i)
        {
            NotificationImpl candidate = s_Shared.m_Notes[i];
            if (candidate.m_IdHash != id_hash)
                continue;

            if (!force && candidate.m_Shown)
                continue;

            UINotificationItem.Create(id_hash);
            candidate.m_Shown = true;
        }
    }

    public static void UpdateNotes(PlanetManager active_planet)
    {
        for (int i = 0; i < s_Shared.m_Notes.Count; ++i)
        {
            NotificationImpl note = s_Shared.m_Notes[i];

            if (note.m_Shown)
                continue;

            // If we can't follow-on because we haven't seen our parent, don't bother
            if (note.m_FollowsOn != null && note.m_FollowsOn.m_Shown == false)
                continue;

            // A true result marks the note shown, whether the test fired Trigger through DoTime or
            // found its condition already met. In the second case no Trigger happens, and the note
            // is never tested again.
            if (note.m_Test != null && note.m_Test(active_planet, note))
                note.m_Shown = true;
        }
    }

    public static NotificationImpl GetImpl(int hash)
    {
        for (int i = 0; i < s_Shared.m_Notes.Count; ++i)
        {
            if (s_Shared.m_Notes[i].m_IdHash == hash)
                return s_Shared.m_Notes[i];
        }

        return null;
    }

    public static void Save(SaveFile sf, SavePropertyBlock pb)
    {
        pb.StartTag("Notifications");
        // Per note: id hash, shown flag, timer.
        sf.m_Writer.Write(s_Shared.m_Notes.Count);
        for (int i = 0; i < s_Shared.m_Notes.Count; ++i)
        {
            NotificationImpl noti = s_Shared.m_Notes[i];
            sf.m_Writer.Write(noti.m_IdHash);
            sf.m_Writer.Write(noti.m_Shown);
            sf.m_Writer.Write(noti.m_Timer);
        }
        pb.EndTag();
    }

    public static void Load(SaveFile sf, SavePropertyBlock pb)
    {
        Reset(); // Start fresh

        int loc = pb.GoToHashedPosition("Notifications"); // go to the object block
        if (loc < 0) // if we didn't find it, quit.
            return;

        int count = sf.m_Reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            int idhash = sf.m_Reader.ReadInt32();
            bool shown = sf.m_Reader.ReadBoolean();
            // All three fields are read before the lookup, so unknown entries are skipped without
            // losing the stream position.
            float timer = sf.m_Reader.ReadSingle();

            NotificationImpl noti = GetImpl(idhash);
            if (noti == null)
                continue; // no longer exists

            noti.m_Shown = shown;
            noti.m_Timer = timer;
        }
    }

    /// <summary>
    /// Accumulates scaled Time.deltaTime, so timers stop while the time scale is 0. Once the total
    /// passes m_MaxTime (for example, more than 30 seconds with the fallback delay), it calls
    /// Trigger and reports true.
    /// </summary>
    public static bool DoTime(NotificationImpl impl)
    {
        impl.m_Timer += Time.deltaTime;
        if (impl.m_Timer > impl.m_MaxTime)
        {
            impl.Trigger();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true without Trigger if the planet already has a Farm or Boat; otherwise it waits on
    /// the timer.
    /// </summary>
    public static bool TestFarming(PlanetManager planet, NotificationImpl impl)
    {
        if (planet == null)
            return false;

        if (planet.HasBuilding(typeof(Farm)) || planet.HasBuilding(typeof(Boat)))
            return true;

        return DoTime(impl);
    }

    public static bool TestTimeControl(PlanetManager planet, NotificationImpl impl)
    {
        // Any time scale other than 0 and 1 counts as met without triggering.
        if (Time.timeScale > 0f && Time.timeScale != 1f)
            return true;

        return DoTime(impl);
    }

    public static bool TestHousing(PlanetManager planet, NotificationImpl impl)
    {
        if (planet == null)
            return false;

        // Spare housing, for example 8 Peabs in 10 housing, counts as met.
        if (planet.GetPeabs().Count < planet.GetTotalHousing())
            return true;

        return DoTime(impl);
    }

    public static bool TestEnergy(PlanetManager planet, NotificationImpl impl)
    {
        if (planet == null)
            return false;

        if (planet.HasBuildingProducing(Resource.ENERGY))
            return true;

        return DoTime(impl);
    }

    public static bool TestWorkersNeeded(PlanetManager planet, NotificationImpl impl)
    {
        if (planet == null)
            return false;

        // Time accumulates only while workers are needed, and any frame without the need resets
        // the timer. The need must therefore last longer than m_MaxTime without a break.
        if (planet.WorkersNeeded())
        {
            return DoTime(impl);
        }

        impl.m_Timer = 0f;
        return false;
    }

    public static bool TestStorageFull(PlanetManager planet, NotificationImpl impl)
    {
        if (planet == null)
            return false;

        Inventory inv = planet.GetTotalInventory();
        // Fires above 90 percent of capacity: with m_MaxSize 500, m_CurSize must exceed 450.
        // Dropping back below resets the timer, as in TestWorkersNeeded.
        if (inv.m_CurSize > inv.m_MaxSize * 0.9f)
        {
            return DoTime(impl);
        }

        impl.m_Timer = 0f;
        return false;
    }

    /// <summary>
    /// Ignores the planet and shows the note once its timer runs out.
    /// </summary>
    public static bool TestAlwaysTrue(PlanetManager planet, NotificationImpl impl)
    {
        return DoTime(impl);
    }
}
