/*
 * Appends timestamped lines to a log file in the application's isolated storage and reads that
 * file back. An instance keeps one writer open from construction until Dispose, while LogStatic
 * opens, writes and closes the file on each call. Both write paths lock the same static objLock,
 * so writes from every instance and from the static path are serialized. Write failures are
 * swallowed on the instance path, so Log does not throw to its caller. The read helpers open the
 * file with ReadWrite sharing, the same share mode the writers use.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections;
using System.Collections.Generic;

namespace traffic4all.DebugCode
{
  // Saves logging information to file
  public class FileLoger : IDisposable
  {    
    /// <summary>
    /// Used by the constructor, LogStatic and ReadLogFileAsList; DeleteLogFile and
    /// ReadLogFileAsString take a file name from the caller instead.
    /// </summary>
    public static readonly string DefaultLogFile = "t4a-applog.log";
    private IsolatedStorageFileStream stream;
    private StreamWriter sw; 

    /// <summary>
    /// Append mode creates the file if it is absent and adds new lines after the existing ones; an
    /// exception from opening reaches the caller.
    /// </summary>
    public FileLoger() 
    {      
      IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
      stream = isoStore.OpenFile(DefaultLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
      sw = new StreamWriter(stream);
    }   

    public void Dispose()
    {
      try
      {
        // Both fields are nulled after the first run, so a second Dispose does nothing; the stream
        // is closed rather than the writer, so the writer is flushed explicitly first.
        if (sw != null && stream != null)
        {
          sw.Flush();
          stream.Close();
          sw = null;
          stream = null;
        }        
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Takes the static objLock rather than a per-instance lock, so it also excludes concurrent
    /// LogStatic calls writing the same file.
    /// </summary>
    public void Log(string txt)
    {
      lock (objLock)
      {
        DoLogging(txt);
      }
    }

    private void DoLogging(string txt)
    {
      try
      {
        // The prefix is a two-digit year, month and day, a space, then 24-hour time with
        // milliseconds, followed by " - " and the text.
        string tm = DateTime.Now.ToString("yyMMdd HHmmss.fff");
        sw.WriteLine(tm + " - " + txt);                
        // Flushing after every line keeps the file current even if Dispose is never called; after
        // Dispose sw is null, the resulting exception is swallowed and the line is dropped.
        sw.Flush();
      }
      catch (Exception) { }
    }

    // Static method logs to an isolated storage file using StreamWriter, File should not already be open with another StreamWriter
    static public object objLock = new object();
    public static void LogStatic(string txt)
    {      
      lock (objLock) // serialize access
      {
        // Write to isolated storage (File) using Streamwriter
        IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
        // A fresh stream on each call; disposing the writer in DoLoggingStatic also closes this
        // stream, which the using block then disposes again.
        using (IsolatedStorageFileStream stream = isoStore.OpenFile(DefaultLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
        {
          DoLoggingStatic(stream, txt);
        }
      }
    }

    static void DoLoggingStatic(Stream streamStatic, string txt)
    {
      using (StreamWriter sw = new StreamWriter(streamStatic))
      {
        string tm = DateTime.Now.ToString("yyMMdd HHmmss.fff");
        sw.WriteLine(tm + " - " + txt);
      }
    }

    // Read all entries to a list of strings
    public static IList<string> ReadLogFileAsList()
    {
      IList<string> data = null; 
      IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
      // FileMode.Open does not create the file, so a missing log makes this call throw rather than
      // return null.
      using (IsolatedStorageFileStream stream = isoStore.OpenFile(DefaultLogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      {
        // deserialize into list
        data = LoadList(stream);
      }
      return data;
    }

    static IList<string> LoadList(Stream stream)
    {
      // Deserialize a list.
      IList<string> list = new List<string>();      
      using (StreamReader sr = new StreamReader(stream))
      {        
        // Deserialize until no more text is available.        
        string l = sr.ReadLine();        
        while (l != null)
        {
          list.Add(l);
          l = sr.ReadLine();
        }
      }

      // An empty file yields null, not an empty list, so callers must check for null.
      if (list.Count == 0) 
      {
        list = null;
        return null;
      }

      return list;
    }

    public static void DeleteLogFile(string filename)
    {      
      IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
      isoStore.DeleteFile(filename);
    }

    // Reads the whole file to a string
    public static string ReadLogFileAsString(string filename)
    {
      string data = null;;
      IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
      using (IsolatedStorageFileStream stream = isoStore.OpenFile(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      {
        data = LoadFull(stream);
      }
      return data;
    }

    static string LoadFull(Stream stream)
    {
      string contents = null;
      // Disposing the reader also closes the stream that was passed in.
      using (StreamReader sr = new StreamReader(stream))
      {        
        contents = sr.ReadToEnd();
      }
      return contents;
    }

  }

}
