/*
 * A process-wide logger that filters messages by level and forwards them to a FileLoger while file
 * logging is switched on. The single instance is created lazily with double-checked locking.
 * EnableFileLog opens or closes the underlying FileLoger, and each Log overload does nothing while
 * logging is off or the file could not be opened.
 */
using System;
using System.IO.IsolatedStorage;
using System.Collections.Generic;

namespace traffic4all.DebugCode
{                                                                                            
  public class MnLogger
  {
    /// <summary>
    /// Levels compare in declaration order, so LEVEL_ALL is the lowest: with MinLogLevel set to
    /// LEVEL_WARN, a LEVEL_DEBUG message returns early while a LEVEL_ERROR message passes.
    /// </summary>
    public enum Level  {LEVEL_ALL, LEVEL_DEBUG, LEVEL_WARN, LEVEL_ERROR, LEVEL_FATAL, LEVEL_END};

    public Level MinLogLevel { get; set; }

    private MnLogger()
    {
      MinLogLevel = Level.LEVEL_ALL;
    } 
       
    /// <summary>
    /// Marked volatile so the unlocked first null check sees a fully constructed instance; the
    /// second check inside the lock stops two threads from each creating one.
    /// </summary>
    private static volatile MnLogger instance;
    private static object syncObj = new object();
    public static MnLogger Instance
    {
      get 
      {
        if (instance == null)
        {
          lock (syncObj)
          {
            if (instance == null) 
              instance = new MnLogger();            
          }
        }
        return instance;
      }   
    }

    /// <summary>
    /// obj.ToString() runs only when the message passes the filter and file logging is active.
    /// </summary>
    public void Log( object obj, Level level = Level.LEVEL_ALL )  // Convert object to string
    {
      if (level < MinLogLevel) return;              

      if (enableFile == true && fileLogger != null) fileLogger.Log(obj.ToString());
    }    

    public void Log(string s, Level level = Level.LEVEL_ALL)  
    {
      if (level < MinLogLevel) return;         

      if (enableFile == true && fileLogger != null) fileLogger.Log(s); 
    } 

    public void Log(List<string> l, Level level = Level.LEVEL_ALL)  
    {
      // The level check is made once for the whole list; each string then becomes its own
      // timestamped line.
      if (level < MinLogLevel) return;              

      foreach (String s in l)
      {
        if (enableFile == true && fileLogger != null) fileLogger.Log(s); 
      }
    }

    /// <summary>
    /// This overload carries no level, so MinLogLevel does not filter it; String.Format runs only
    /// while file logging is active.
    /// </summary>
    public void Log(string format, params object[] args)
    {
      if (enableFile == true && fileLogger != null) fileLogger.Log(String.Format(format, args)); 
    }

    private bool enableFile;  
    private FileLoger fileLogger;  

    // write to file too
    public bool EnableFileLog 
    {
      get { return enableFile; }
      set 
      {
        enableFile = value;
        // An open file logger is kept. If opening the file throws, fileLogger stays null and every
        // Log call silently does nothing.
        if (enableFile == true)
        {
          try
          {
            if (fileLogger == null) fileLogger = new FileLoger();
          }
          catch
          {}
        }
        else // if disable
        {
          if (fileLogger != null) // close, flush file
          {
            // Dispose flushes and closes the file; nulling the field makes a later enable open a
            // new FileLoger.
            fileLogger.Dispose();
            fileLogger = null;
          }
        }
      }      
    }

    // destructor(), dispose of file
    ~MnLogger()
    {
      // Turning file logging off here disposes the FileLoger, which flushes and closes the file.
      if (EnableFileLog) EnableFileLog = false;
    }
              
  }
}
