/*
 * Reads and writes save data as length-prefixed property blocks in an in-memory stream. A writer
 * opens a block with StartPropertyBlock, fills it, then closes it with FinishPropertyBlock, which
 * goes back and patches the block's size slot. Blocks nest as a stack and must be closed innermost
 * first. Reading splits the block at a given offset into hash, size and location entries without
 * decoding the values. SaveFileInfo uses the block at offset 0 to summarise a save, and
 * CollectSaves does this for each .sav file in the save directory.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;

public class SaveFileInfo
{
  public string m_FilePath;
  public string m_Name;
  public float m_Season;
  public int m_Years;
  public int m_Population;
  public DateTime m_LastPlayed;

  public SaveFileInfo()
  {
  }

  public static SaveFileInfo ParseFile(string file_path)
  {
    SaveFileInfo ret = null;
    try
    {
      SaveFile sf = new SaveFile(file_path);
      SavePropertyBlock spb = sf.ReadPropertyBlock(0);
      SaveFileInfo sfi = new SaveFileInfo();
      // If the first block has no SaveVersion or a version below 2, the method returns null, so
      // CollectSaves leaves that file out.
      int version = spb.LoadInt("SaveVersion", 0);

      // early out
      if (version < 2)
      {
        return null;
      }

      // The last-played time comes from the file's write time, not from the save data.
      sfi.m_LastPlayed = File.GetLastWriteTime(file_path);
      sfi.m_FilePath = file_path;
      sfi.m_Season = spb.LoadFloat ("Season", 0);
      sfi.m_Years = spb.LoadInt ("Years", 0);
      sfi.m_Population = spb.LoadInt ("Population", 0);
      sfi.m_Name = spb.LoadString ("Home World", null);
      ret = sfi;
    }
    catch (Exception e)
    {
      // Any failure while reading or parsing is logged and null is returned, so one bad file does
      // not stop the listing.
      Debug.Log (e.Message + e.StackTrace);
    }
    return ret;
  }
};

public class SaveFile
{
  public const int c_Version = 2;
  public const int c_MinVersion = 2;
  public const int c_EstimatedSize = 24 * 1024;

  public int m_Version;

  public MemoryStream m_Stream;
  public BinaryReader m_Reader;
  public BinaryWriter m_Writer;

  private Stack<SavePropertyBlock> m_WorkingBlocks;

  public SaveFile ()
  {
    // The stream starts at the estimated capacity and grows as needed.
    m_Stream = new MemoryStream (c_EstimatedSize);
    m_Reader = new BinaryReader (m_Stream);
    m_Writer = new BinaryWriter (m_Stream);
    m_WorkingBlocks = new Stack<SavePropertyBlock > ();
  }

  public SaveFile (string filePath)
  {
    byte[] bytes = System.IO.File.ReadAllBytes (filePath);
    m_Stream = new MemoryStream (bytes);
    m_Reader = new BinaryReader (m_Stream);
    m_Writer = new BinaryWriter (m_Stream);
    m_WorkingBlocks = new Stack<SavePropertyBlock > ();
  }

  public static string SaveFileDirectory()
  {
    return Application.persistentDataPath + Path.DirectorySeparatorChar + "Saves" + Path.DirectorySeparatorChar;
  }

  public static List<SaveFileInfo> CollectSaves()
  {
    string dir_path = SaveFileDirectory();
    List<SaveFileInfo> ret = new List<SaveFileInfo>();
    try
    {
      // Only the top directory is searched. If listing it throws, the exception is logged and an
      // empty list is returned.
      string[] filePaths = System.IO.Directory.GetFiles(dir_path, "*.sav", System.IO.SearchOption.TopDirectoryOnly );
      for (int i=0;i<filePaths.Length;i++)
      {
        SaveFileInfo sfi = SaveFileInfo.ParseFile(filePaths[i]);
        if (sfi != null)
        {
          ret.Add(sfi);
        }
      }
    }
    catch (System.Exception ex)
    {
      Debug.Log(ex);
    }
    return ret;
  }

  public SavePropertyBlock StartPropertyBlock (string name)
  {
    SavePropertyBlock block = new SavePropertyBlock (this, name);
    m_WorkingBlocks.Push (block);
    // The start is taken before the placeholder is written, so it points at the 4-byte size slot.
    block.m_StartLocation = (int)m_Stream.Position;

    int size = 0;
    // A zero Int32 reserves the size slot; FinishPropertyBlock overwrites it once the block's
    // length is known.
    m_Writer.Write (size);

    return block;
  }

  public void FinishPropertyBlock (SavePropertyBlock prop)
  {
    SavePropertyBlock top = m_WorkingBlocks.Peek ();
    if (top != prop)
    {
      // On a mismatch it logs an error and pauses the editor, then carries on.
      Debug.LogError ("Tried to finish a Property Block that wasn't the current one.");
      Debug.Break ();
    }
    top.EnsureComplete ();

    int endLocation = (int)m_Stream.Position;
    // The size leaves out the 4-byte size field, so a block starting at 100 and ending at 140
    // stores 36.
    int blockSize = endLocation - prop.m_StartLocation - 4;

    // write block size
    m_Stream.Position = prop.m_StartLocation;
    m_Writer.Write (blockSize);

    // restore stream
    m_Stream.Position = endLocation;

    m_WorkingBlocks.Pop ();
  }

  public SavePropertyBlock ReadPropertyBlock (int position)
  {
    SavePropertyBlock ret = new SavePropertyBlock (this, null);
    m_Stream.Position = position;
    ret.m_StartLocation = position;
    // The stored size is read first, then entries are read until the stream reaches position plus
    // that length.
    ret.m_Length = m_Reader.ReadInt32 ();

    while (m_Stream.Position < position + ret.m_Length)
    {
      Int32 hash = m_Reader.ReadInt32 ();
      Int32 size = m_Reader.ReadInt32 ();
      SavePropertyBlock.Entry entry = new SavePropertyBlock.Entry ();
      entry.m_Hash = hash;
      entry.m_Size = size;
      // Each entry records where its value bytes begin and then skips past them, so values are
      // read later by location.
      entry.m_Location = (int)m_Stream.Position;
      m_Stream.Position += size;

      ret.m_Entries.Add (entry);
    }

    return ret;
  }

  public void WriteToFile (string filePath)
  {
    // Unfinished blocks are only logged; the file is still written with whatever the stream holds.
    if (m_WorkingBlocks.Count > 0)
    {
      Debug.LogError ("Not all property blocks were finalized before saving!");
    }
    string directory_name = Path.GetDirectoryName (filePath);
    Directory.CreateDirectory (directory_name);
    using (FileStream fs = new FileStream (filePath, FileMode.Create, FileAccess.Write))
    {
      // WriteTo copies the whole stream contents, whatever the current position.
      m_Stream.WriteTo (fs);
      // The memory stream is closed after writing, so this SaveFile cannot be read or written
      // afterwards.
      m_Stream.Close ();
    }
  }
};
