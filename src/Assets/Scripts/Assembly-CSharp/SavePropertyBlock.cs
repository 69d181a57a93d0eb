/*
 * Reads and writes named values in a binary save stream that belongs to a SaveFile, using its
 * shared stream, writer and reader. Each Save method hashes the name and checks the hash against
 * m_Entries. It then writes one tag: a 4-byte hash, a 4-byte size that EndTag fills in, and the
 * value bytes. Each Load method finds the hash through GoToHashedPosition, which seeks to the
 * entry's content, and reads the value back in the layout the matching Save wrote. When the name
 * is not found, the Load method returns a default.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class SavePropertyBlock
{
	/// <summary>
	/// The shared save file. Every read and write goes through its m_Stream, m_Writer and m_Reader,
	/// so all blocks of one file move the same stream position.
	/// </summary>
	public SaveFile				m_SaveFile;
	public string				m_DebugName;
	/// <summary>
	/// Hash of the name given to the constructor; it stays 0 when the name is null.
	/// </summary>
	public int					m_Hash;

	public int					m_StartLocation;
	public int					m_Length;

	/// <summary>
	/// Directory of tags, searched linearly by hash in GoToHashedPosition and EnsureUniqueHash.
	/// Each Load works only if this list holds an entry for the requested name.
	/// </summary>
	public List<Entry>			m_Entries;

	/// <summary>
	/// Stream offset of the open tag's header, or -1 when no tag is open. There is only one slot,
	/// so tags cannot nest: a second StartTag before EndTag overwrites the first tag's offset.
	/// </summary>
	int							m_WorkingTagPosition;

	public SavePropertyBlock (SaveFile sf, string name)
	{
		m_SaveFile = sf;
		if (name != null)
		{
			m_DebugName = name;
			m_Hash = name.GetHashCode();
		}

		m_Entries = new List<Entry>();
		m_WorkingTagPosition = -1;
	}
		
	/// <summary>
	/// Logs an error if a tag was started but not ended, because that tag's size field would still
	/// read 0.
	/// </summary>
	public void EnsureComplete ()
	{
		if (m_WorkingTagPosition >= 0)
		{
			Debug.LogError("Property Block has incomplete tag!");
		}
	}

	public void StartTag (string name)
	{
		StartTag(name.GetHashCode());
	}

	/// <summary>
	/// Records where the header starts and writes the hash plus a zero size placeholder, 8 bytes in
	/// all. The value must be written straight after and closed with EndTag.
	/// </summary>
	public void StartTag (int hash)
	{
		// write tag header
		m_WorkingTagPosition = (int)m_SaveFile.m_Stream.Position; 
		m_SaveFile.m_Writer.Write(hash);
		m_SaveFile.m_Writer.Write(0);	// <- size to be set later

		// tag content begins immediately after
	}

	/// <summary>
	/// Gets the content size from how far the stream has moved past the 8-byte header, seeks back
	/// to the size field to write it, then restores the write position. Example: header at 100, a
	/// 4-byte int written, position 112, size 112 - 100 - 8 = 4, written at offset 104.
	/// </summary>
	public void EndTag () 
	{
		// set tag size
		int pos = (int)m_SaveFile.m_Stream.Position;
		int size = pos - m_WorkingTagPosition - 8;
		m_SaveFile.m_Stream.Position = m_WorkingTagPosition + 4;
		m_SaveFile.m_Writer.Write(size);
		m_WorkingTagPosition = -1;

		// return to initial position
		m_SaveFile.m_Stream.Position = pos;
	}

	/// <summary>
	/// On a repeated hash this only logs and pauses the editor through Debug.Break; the write still
	/// goes ahead. GoToHashedPosition would then return the first matching entry.
	/// </summary>
	public void EnsureUniqueHash (int hash)
	{
		for (int i = 0; i < m_Entries.Count; i++)
		{
			if (m_Entries[i].m_Hash == hash)
			{
				Debug.Log("Two property block entries are using the same hash.");
				Debug.Break();
			}
		}
	}



	/// <summary>
	/// Seeks the shared stream to the start of the named entry's content and returns its size in
	/// bytes. Returns -1 and logs a warning when no entry has that hash. The caller must read
	/// straight away, before anything else moves the stream.
	/// </summary>
	public int GoToHashedPosition (string name)
	{
		int hash = name.GetHashCode();
		for (int i = 0; i < m_Entries.Count; i++)
		{
			if (m_Entries[i].m_Hash == hash)
			{
				m_SaveFile.m_Stream.Position = m_Entries[i].m_Location;
				return m_Entries[i].m_Size;
			}
		}

		Debug.LogWarning("Could not find hash for: " + name);
		return -1;
	}



	public void SaveBool (string name, bool value) { SaveBool(name.GetHashCode(), value); }
	/// <summary>
	/// BinaryWriter stores a bool as one byte, so this tag's size is 1.
	/// </summary>
	public void SaveBool (int hash, bool value)
	{
		EnsureUniqueHash(hash);

		StartTag(hash);
		m_SaveFile.m_Writer.Write(value);
		EndTag();
	}

	public void SaveInt (string name, int value) { SaveInt(name.GetHashCode(), value); }
	public void SaveInt (int hash, int value)
	{
		EnsureUniqueHash(hash);

		StartTag(hash);
		m_SaveFile.m_Writer.Write(value);
		EndTag();
	}

	public void SaveUInt (string name, uint value) { SaveUInt(name.GetHashCode(), value); }
	public void SaveUInt (int hash, uint value)
	{
		EnsureUniqueHash(hash);

		StartTag(hash);
		m_SaveFile.m_Writer.Write(value);
		EndTag();
	}

	public void SaveFloat (string name, float value) { SaveFloat(name.GetHashCode(), value); }
	public void SaveFloat (int hash, float value)
	{
		EnsureUniqueHash(hash);

		StartTag(hash);
		m_SaveFile.m_Writer.Write(value);
		EndTag();
	}
	
	public void SaveString (string name, string value) { SaveString(name.GetHashCode(), value); }
	/// <summary>
	/// BinaryWriter puts a 7-bit encoded length before the UTF-8 bytes, and ReadString in
	/// LoadString depends on that prefix. A null value makes Write throw after the header is
	/// already written.
	/// </summary>
	public void SaveString (int hash, string value)
	{
		EnsureUniqueHash(hash);

		StartTag(hash);
		m_SaveFile.m_Writer.Write(value);
		EndTag();
	}

	public void SaveQuaternion (string name, Quaternion value) { SaveQuaternion(name.GetHashCode(), value); }
	/// <summary>
	/// Stores four floats in x, y, z, w order, 16 bytes, which is the order LoadQuat reads back.
	/// </summary>
	public void SaveQuaternion (int hash, Quaternion value)
	{
		EnsureUniqueHash(hash);

		StartTag(hash);
		m_SaveFile.m_Writer.Write(value.x);
		m_SaveFile.m_Writer.Write(value.y);
		m_SaveFile.m_Writer.Write(value.z);
		m_SaveFile.m_Writer.Write(value.w);
		EndTag();
	}

	public void SaveVector (string name, Vector3 value) { SaveVector(name.GetHashCode(), value); }
	public void SaveVector (int hash, Vector3 value)
	{
		EnsureUniqueHash(hash);

		StartTag(hash);
		m_SaveFile.m_Writer.Write(value.x);
		m_SaveFile.m_Writer.Write(value.y);
		m_SaveFile.m_Writer.Write(value.z);
		EndTag();
	}
		

	public void SaveInventory (string name, Inventory inv) { SaveInventory(name.GetHashCode(), inv); }
	/// <summary>
	/// Layout: max size, resource count, then for each resource its id cast to int followed by its
	/// count. LoadInventory reads in exactly this order.
	/// </summary>
	public void SaveInventory (int hash, Inventory inv)
	{
		EnsureUniqueHash(hash);

		StartTag(hash);
		BinaryWriter writer = m_SaveFile.m_Writer;

		writer.Write(inv.m_MaxSize);
		writer.Write(inv.m_Resources.Count);

		for (int i = 0; i < inv.m_Resources.Count; i++)
		{
			writer.Write((int)inv.m_Resources[i].m_Resource);
			writer.Write(inv.m_Resources[i].m_Count);
		}

		EndTag();
	}

	/// <summary>
	/// Writes last year's list before this year's, each as a count followed by id and count pairs.
	/// LoadYields expects the same order.
	/// </summary>
	public void SaveYields (string name, YieldTally tally) 
	{ 
		int hash = name.GetHashCode();
		EnsureUniqueHash(hash);

		StartTag(hash);
		BinaryWriter writer = m_SaveFile.m_Writer;

		// last year
		writer.Write(tally.m_TallyLastYear.Count);
		for (int i = 0; i < tally.m_TallyLastYear.Count; i++)
		{
			writer.Write((int)tally.m_TallyLastYear[i].m_Resource);
			writer.Write(tally.m_TallyLastYear[i].m_Count);
		}

		// this year
		writer.Write(tally.m_TallyThisYear.Count);
		for (int i = 0; i < tally.m_TallyThisYear.Count; i++)
		{
			writer.Write((int)tally.m_TallyThisYear[i].m_Resource);
			writer.Write(tally.m_TallyThisYear[i].m_Count);
		}

		EndTag();
	}

	public void SaveResourceList (string name, List<ResourceCount> list)
	{
		int hash = name.GetHashCode();
		EnsureUniqueHash(hash);

		StartTag(hash);
		BinaryWriter writer = m_SaveFile.m_Writer;

		writer.Write(list.Count);
		for (int i = 0; i < list.Count; i++)
		{
			writer.Write((int)list[i].m_Resource);
			writer.Write(list[i].m_Count);
		}

		EndTag();
	}

	/// <summary>
	/// The array savers share one layout: element count, then each element in index order. An empty
	/// array still writes a tag that holds only the count 0.
	/// </summary>
	public void SaveIntArray (string name, int[] values)
	{
		int hash = name.GetHashCode();
		EnsureUniqueHash(hash);

		StartTag(hash);
		BinaryWriter writer = m_SaveFile.m_Writer;

		writer.Write(values.Length);
		for (int i = 0; i < values.Length; i++)
		{
			writer.Write(values[i]);
		}

		EndTag();
	}

	public void SaveBoolArray (string name, bool[] values)
	{
		int hash = name.GetHashCode();
		EnsureUniqueHash(hash);

		StartTag(hash);
		BinaryWriter writer = m_SaveFile.m_Writer;

		writer.Write(values.Length);
		for (int i = 0; i < values.Length; i++)
		{
			writer.Write(values[i]);
		}

		EndTag();
	}

	public void SaveFloatArray (string name, float[] values)
	{
		int hash = name.GetHashCode();
		EnsureUniqueHash(hash);

		StartTag(hash);
		BinaryWriter writer = m_SaveFile.m_Writer;

		writer.Write(values.Length);
		for (int i = 0; i < values.Length; i++)
		{
			writer.Write(values[i]);
		}

		EndTag();
	}

	/// <summary>
	/// Each quaternion takes 16 bytes, so the tag size is 4 + 16 * length; for 2 elements that is
	/// 36.
	/// </summary>
	public void SaveQuaternionArray (string name, Quaternion[] values)
	{
		int hash = name.GetHashCode();
		EnsureUniqueHash(hash);

		StartTag(hash);
		BinaryWriter writer = m_SaveFile.m_Writer;

		writer.Write(values.Length);
		for (int i = 0; i < values.Length; i++)
		{
			writer.Write(values[i].x);
			writer.Write(values[i].y);
			writer.Write(values[i].z);
			writer.Write(values[i].w);
		}

		EndTag();
	}

	/// <summary>
	/// Each vector takes 12 bytes, so the tag size is 4 + 12 * length.
	/// </summary>
	public void SaveVectorArray (string name, Vector3[] values)
	{
		int hash = name.GetHashCode();
		EnsureUniqueHash(hash);

		StartTag(hash);
		BinaryWriter writer = m_SaveFile.m_Writer;

		writer.Write(values.Length);
		for (int i = 0; i < values.Length; i++)
		{
			writer.Write(values[i].x);
			writer.Write(values[i].y);
			writer.Write(values[i].z);
		}

		EndTag();
	}





	/// <summary>
	/// A name that was never saved gives dflt instead of a read. The stored size is not checked
	/// against the bytes read.
	/// </summary>
	public bool LoadBool (string name, bool dflt = false)
	{
		if (GoToHashedPosition(name) < 0)
		{
			return dflt;
		}

		return m_SaveFile.m_Reader.ReadBoolean();
	}

	public int LoadInt (string name, int dflt = 0)
	{
		if (GoToHashedPosition(name) < 0)
		{
			return dflt;
		}

		return m_SaveFile.m_Reader.ReadInt32();
	}

	public uint LoadUInt (string name, uint dflt = 0)
	{
		if (GoToHashedPosition(name) < 0)
		{
			return dflt;
		}

		return m_SaveFile.m_Reader.ReadUInt32();
	}

	public float LoadFloat (string name, float dflt = 0)
	{
		if (GoToHashedPosition(name) < 0)
		{
			return dflt;
		}

		return m_SaveFile.m_Reader.ReadSingle();
	}

	public string LoadString (string name, string dflt = null)
	{
		if (GoToHashedPosition(name) < 0)
		{
			return dflt;
		}

		return m_SaveFile.m_Reader.ReadString();
	}

	/// <summary>
	/// A name that is not found gives Quaternion.identity rather than an all-zero quaternion.
	/// </summary>
	public Quaternion LoadQuat (string name)
	{
		if (GoToHashedPosition(name) < 0)
		{
			return Quaternion.identity;
		}

		Quaternion q;
		q.x = m_SaveFile.m_Reader.ReadSingle();
		q.y = m_SaveFile.m_Reader.ReadSingle();
		q.z = m_SaveFile.m_Reader.ReadSingle();
		q.w = m_SaveFile.m_Reader.ReadSingle();
		return q;
	}

	public Vector3 LoadVector (string name)
	{
		if (GoToHashedPosition(name) < 0)
		{
			return Vector3.zero;
		}

		Vector3 v;
		v.x = m_SaveFile.m_Reader.ReadSingle();
		v.y = m_SaveFile.m_Reader.ReadSingle();
		v.z = m_SaveFile.m_Reader.ReadSingle();
		return v;
	}





	/// <summary>
	/// Fills the caller's inventory in place. When the name is not found the inventory is cleared;
	/// otherwise m_MaxSize is replaced and m_Resources is cleared before the stored pairs are
	/// added.
	/// </summary>
	public void LoadInventory (string name, ref Inventory inv)
	{
		if (GoToHashedPosition(name) < 0)
		{
			inv.Clear();
			return;
		}

		BinaryReader reader = m_SaveFile.m_Reader;
		inv.m_MaxSize = reader.ReadInt32();
		int count = reader.ReadInt32();
		inv.m_Resources.Clear();

		for (int i = 0; i < count; i++)
		{
			Resource r = (Resource)reader.ReadInt32();
			int c = reader.ReadInt32();
			inv.m_Resources.Add(new ResourceCount(r, c));
		}
	}

	/// <summary>
	/// Clears both lists first, so a name that is not found leaves the tally empty. Then reads last
	/// year and this year in the order SaveYields wrote them.
	/// </summary>
	public void LoadYields (string name, ref YieldTally tally)
	{
		tally.m_TallyLastYear.Clear();
		tally.m_TallyThisYear.Clear();
		if (GoToHashedPosition(name) < 0)
		{
			return;
		}

		BinaryReader reader = m_SaveFile.m_Reader;
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			Resource r = (Resource)reader.ReadInt32();
			int c = reader.ReadInt32();
			tally.m_TallyLastYear.Add(new ResourceCount(r, c));
		}
		count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			Resource r = (Resource)reader.ReadInt32();
			int c = reader.ReadInt32();
			tally.m_TallyThisYear.Add(new ResourceCount(r, c));
		}
	}

	/// <summary>
	/// Returns a new list every time, empty when the name is not found.
	/// </summary>
	public List<ResourceCount> LoadResourceList (string name)
	{
		List<ResourceCount> list = new List<ResourceCount>();
		if (GoToHashedPosition(name) < 0)
		{
			return list;
		}

		BinaryReader reader = m_SaveFile.m_Reader;
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			Resource r = (Resource)reader.ReadInt32();
			int c = reader.ReadInt32();
			list.Add(new ResourceCount(r, c));
		}

		return list;
	}

	/// <summary>
	/// The array loaders read the count first and size the array from it. A name that is not found
	/// gives an empty array, never null.
	/// </summary>
	public int[] LoadIntArray (string name)
	{
		if (GoToHashedPosition(name) < 0)
		{
			return new int[0];
		}

		BinaryReader reader = m_SaveFile.m_Reader;
		int count = reader.ReadInt32();
		int[] result = new int[count];
		for (int i = 0; i < count; i++)
		{
			result[i] = reader.ReadInt32();
		}
		return result;
	}

	public bool[] LoadBoolArray (string name)
	{
		if (GoToHashedPosition(name) < 0)
		{
			return new bool[0];
		}

		BinaryReader reader = m_SaveFile.m_Reader;
		int count = reader.ReadInt32();
		bool[] result = new bool[count];
		for (int i = 0; i < count; i++)
		{
			result[i] = reader.ReadBoolean();
		}
		return result;
	}

	public float[] LoadFloatArray (string name)
	{
		if (GoToHashedPosition(name) < 0)
		{
			return new float[0];
		}
			
		BinaryReader reader = m_SaveFile.m_Reader;
		int count = reader.ReadInt32();
		float[] result = new float[count];
		for (int i = 0; i < count; i++)
		{
			result[i] = reader.ReadSingle();

		}
		return result;
	}

	public Quaternion[] LoadQuaternionArray (string name)
	{
		if (GoToHashedPosition(name) < 0)
		{
			return new Quaternion[0];
		}
			
		BinaryReader reader = m_SaveFile.m_Reader;
		int count = reader.ReadInt32();
		Quaternion[] result = new Quaternion[count];
		for (int i = 0; i < count; i++)
		{
			result[i].x = reader.ReadSingle();
			result[i].y = reader.ReadSingle();
			result[i].z = reader.ReadSingle();
			result[i].w = reader.ReadSingle();
		}
		return result;
	}

	public Vector3[] LoadVectorArray (string name)
	{
		if (GoToHashedPosition(name) < 0)
		{
			return new Vector3[0];
		}
			
		BinaryReader reader = m_SaveFile.m_Reader;
		int count = reader.ReadInt32();
		Vector3[] result = new Vector3[count];
		for (int i = 0; i < count; i++)
		{
			result[i].x = reader.ReadSingle();
			result[i].y = reader.ReadSingle();
			result[i].z = reader.ReadSingle();
		}
		return result;
	}







	/// <summary>
	/// Reads nested blocks stored back to back inside one tag. end_pos is the content start plus
	/// the tag size, and ReadPropertyBlock is called at the current position until the stream
	/// reaches end_pos, so each call must move the stream forward. When the name is not found, size
	/// is -1, end_pos lies one byte behind the current position, and the list comes back empty.
	/// </summary>
	public List<SavePropertyBlock> LoadPropertyBlockList (string name)
	{
		int size = GoToHashedPosition(name);
		int end_pos = (int)m_SaveFile.m_Stream.Position + size;

		List<SavePropertyBlock> list = new List<SavePropertyBlock>();

		while ((int)m_SaveFile.m_Stream.Position < end_pos)
		{
			SavePropertyBlock block = m_SaveFile.ReadPropertyBlock((int)m_SaveFile.m_Stream.Position);
			list.Add(block);
		}

		return list;
	}




	/// <summary>
	/// Directory record for one tag: the name hash, the stream offset GoToHashedPosition seeks to
	/// before a read, and the byte size LoadPropertyBlockList uses to find where the content ends.
	/// </summary>
	public struct Entry
	{
		public int						m_Hash;

		public int						m_Location;
		public int						m_Size;
	}
}
