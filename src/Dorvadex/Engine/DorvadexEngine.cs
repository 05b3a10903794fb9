/*
 * Runs network requests one at a time through a single shared HttpRequestor, keeping a first-in,
 * first-out queue of waiting requests. ExecuteRequest stamps each request with a fresh id and
 * either starts it at once or appends it to the queue. The requestor later calls back
 * RequestCompleted or RequestError, which let the current request handle the outcome, notify
 * subscribers, then pull the next queued request and start it. curentRequest and requestsList are
 * shared state guarded by reqSyncObj, while the network call itself is made outside the lock.
 * Callers can look up or cancel a request by the id ExecuteRequest returned.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using traffic4all.Dorvadex.Requests;
using System.Windows;
using traffic4all.DebugCode;

namespace traffic4all.Dorvadex.Engine
{
  // For unknown reasons the Windows Phone emulator breaks when the application performs HTTP requests in parallel.
  // E.g. we start a request but before the response is returned, we start another request.
  // This may break the whole application and/or emulator.
  // To overcome this issue the elements communicating via network will be added to a queue and will be processed in serial manner.
  // Also note that WPToDo tasks will be interleaved with this processing.
  public class DorvadexEngine : HttpRequestorObserver
  {
    /// <summary>
    /// Double-checked lazy singleton: the outer null test skips the lock once the instance exists,
    /// and the inner test under syncObj keeps two racing first callers from each creating one.
    /// </summary>
    private static DorvadexEngine instance;
    private static readonly object syncObj = new object();

    /// <summary>
    /// Backing field for RequestCompletedEvent; it is invoked with the finished or cancelled
    /// request and is null while nobody is subscribed.
    /// </summary>
    private DorvadexRequestCompleted requestCompletedHandlers;

    public static DorvadexEngine Instance
    {
      get
      {
        if (instance == null)
        {
          lock (syncObj)
          {
            if (instance == null)
            {
              instance = new DorvadexEngine();
            }
          }
        }
        return instance;
      }
    }

    public string deviceID = "";
    private object reqSyncObj = new object();
    private HttpRequestor httpRequestor;

    private DorvadexEngine()
    {
      this.httpRequestor = new HttpRequestor(this);
      this.m_CommandUniqueId = 0;
      this.requestsList = new LinkedList<DorvadexRequest>();
      this.curentRequest = null;
    }

    public delegate void DorvadexRequestCompleted(DorvadexRequest request);

    public event DorvadexRequestCompleted RequestCompletedEvent
    {
      add
      {
        DorvadexRequestCompleted previousHandler;
        DorvadexRequestCompleted currentHandler = this.requestCompletedHandlers;

        // Lock-free add: combine against a snapshot and publish it only if the field still holds
        // that snapshot. If another thread changed the field in between, CompareExchange returns
        // the newer value and the loop retries with it, so no subscriber is lost.
        do
        {
          previousHandler = currentHandler;
          DorvadexRequestCompleted newHandler = (DorvadexRequestCompleted)Delegate.Combine(previousHandler, value);
          currentHandler = System.Threading.Interlocked.CompareExchange(ref this.requestCompletedHandlers, newHandler, previousHandler);
        }
        while (currentHandler != previousHandler);
      }

      remove
      {
        DorvadexRequestCompleted previousHandler;
        DorvadexRequestCompleted currentHandler = this.requestCompletedHandlers;

        do
        {
          previousHandler = currentHandler;
          // Same compare-and-retry pattern as add, using Delegate.Remove.
          DorvadexRequestCompleted newHandler = (DorvadexRequestCompleted)Delegate.Remove(previousHandler, value);
          currentHandler = System.Threading.Interlocked.CompareExchange(ref this.requestCompletedHandlers, newHandler, previousHandler);
        }
        while (currentHandler != previousHandler);
      }
    }

    private System.Windows.Threading.Dispatcher Dispatcher
    {
      get
      {
        return ((App)Application.Current).RootFrame.Dispatcher;
      }
    }

    public void RequestError(HttpErrorCode errorCode, string errorDescription)
    {
      bool extractNextFromQueue = false;
      lock (this.reqSyncObj)
      {
        MnLogger.Instance.Log("RequestError: " + errorCode, MnLogger.Level.LEVEL_ALL);
        // Relies on curentRequest being non-null whenever the requestor reports back.
        curentRequest.HandleError(errorCode, errorDescription);

        if (this.requestCompletedHandlers != null)
        {
          this.requestCompletedHandlers(curentRequest);
        }

        // The current slot must be cleared before GetNext: with an empty queue, curentRequest
        // stays null, so the next ExecuteRequest starts immediately instead of queuing behind a
        // finished request.
        curentRequest = null;

        extractNextFromQueue = GetNext();
      }
      // The next request is started only after the lock is released, so the network call never
      // holds reqSyncObj.
      if (extractNextFromQueue)
      {
        ExecuteCurentRequest();
      }
    }

    public void PrintHeaders(Dictionary<string, string> headers)
    {
      // Only these three response headers are logged, and only those present in the dictionary.
      List<string> keys = new List<string>() { "X-Chromium-Result-Code", "X-Chromium-Result-Text", "X-Chromium-Error-Parameter" };
      foreach (string key in keys)
      {
        if (headers.ContainsKey(key) == true)
        {
          MnLogger.Instance.Log(key + "=" + headers[key], MnLogger.Level.LEVEL_ALL);
        }
      }
    }

    public void RequestCompleted(HttpErrorCode errorCode, byte[] body, Dictionary<string, string> headers)
    {
      bool extractNextFromQueue = false;
      lock (this.reqSyncObj)
      {
        MnLogger.Instance.Log("RequestCompleted: " + errorCode, MnLogger.Level.LEVEL_ALL);

        // The body is passed by ref, so HandleResponse may replace the array.
        curentRequest.HandleResponse(errorCode, ref body, headers);

        if (this.requestCompletedHandlers != null)
        {
          this.requestCompletedHandlers(curentRequest);
        }


        curentRequest = null;

        extractNextFromQueue = GetNext();
      }
      if (extractNextFromQueue == true)
      {
        ExecuteCurentRequest();
      }
    }

    private long m_CommandUniqueId;

    /// <summary>
    /// Interlocked, since ExecuteRequest calls it before taking the lock.
    /// </summary>
    private long NextUniqueid()
    {
      return System.Threading.Interlocked.Increment(ref this.m_CommandUniqueId);
    }

    private DorvadexRequest curentRequest;
    private LinkedList<DorvadexRequest> requestsList;

    public long ExecuteRequest(DorvadexRequest request)
    {
      // The id is assigned before locking; the Interlocked increment in NextUniqueid keeps ids
      // unique across threads, starting at 1.
      request.RequestId = NextUniqueid();
      bool extractCurentAndExecute = false;

      lock (reqSyncObj)
      {
        // An idle engine with no current request starts this one right away; otherwise the request
        // waits at the end of the queue, keeping first-in, first-out order.
        if (curentRequest == null)
        {
          MnLogger.Instance.Log("ExecuteRequest curent request is null", MnLogger.Level.LEVEL_ALL);
          curentRequest = request;
          extractCurentAndExecute = true;
        }
        else
        {
          QueueRequest(request);
        }
      }
      if (extractCurentAndExecute)
      {
        ExecuteCurentRequest();
      }
      // The returned id is the handle for HasRequest and CancelRequest.
      return request.RequestId;
    }

    // Executed under lock
    private void QueueRequest(DorvadexRequest request)
    {
      // Monitor locks are re-entrant, so taking reqSyncObj again while ExecuteRequest already
      // holds it does not block.
      lock (reqSyncObj)
      {
        MnLogger.Instance.Log("QueueRequest - Adding request to queue", MnLogger.Level.LEVEL_ALL);
        requestsList.AddLast(request);
      }
    }

    private bool ExecuteCurentRequest()
    {
      MnLogger.Instance.Log("ExecuteCurentRequest", MnLogger.Level.LEVEL_DEBUG);

      if (curentRequest != null)
      {
        string url = curentRequest.RequestUrl();
        // The token value is masked before logging, so "...?Action=X&token=abc123&Y=1" is logged
        // as "...?Action=X&token=***&Y=1"; both the Token and token spellings are covered.
        MnLogger.Instance.Log("Request URL: " + Regex.Replace(url, "([?&][Tt]oken=)[^&]*", "$1***") + "\n", MnLogger.Level.LEVEL_ALL);
        // Starts the network call; every caller here invokes this method after releasing
        // reqSyncObj.
        httpRequestor.PerformRequest(url, curentRequest.ShouldDeleteCookies(), curentRequest.GetBody());
        MnLogger.Instance.Log("ExecuteCurentRequest - request performed", MnLogger.Level.LEVEL_DEBUG);
        return true;
      }
      else
      {
        MnLogger.Instance.Log("Error - current request should be not null if flow reached this statement", MnLogger.Level.LEVEL_FATAL);
        return false;
      }
    }

    private bool GetNext() // should be called under lock
    {
      lock (this.reqSyncObj)
      {
        MnLogger.Instance.Log("Try GetNext", MnLogger.Level.LEVEL_ALL);
        // Moves the queue head into curentRequest. On an empty queue it returns false and leaves
        // curentRequest as the caller set it.
        if (requestsList.Count > 0)
        {
          MnLogger.Instance.Log("Count = {0} GetNext", requestsList.Count);

          curentRequest = requestsList.First.Value;
          requestsList.RemoveFirst();
          MnLogger.Instance.Log("GetNext Next Completed", MnLogger.Level.LEVEL_ALL);
          return true;
        }
      }
      return false;
    }

    // checks if request with id has queeried for execution
    public bool HasRequest(long requestId)
    {
      bool hasThisId = false;
      MnLogger.Instance.Log("HasRequest entered (before lock)", MnLogger.Level.LEVEL_ALL);
      lock (this.reqSyncObj)
      {
        MnLogger.Instance.Log("HasRequest inside lock", MnLogger.Level.LEVEL_ALL);
        // A request counts as present while it is running or still waiting; once it completes, or
        // is cancelled out of the queue, it is no longer found.
        if (curentRequest != null && curentRequest.RequestId == requestId)
        {
          hasThisId = true;
        }
        else if (requestsList.Count > 0)
        {
          MnLogger.Instance.Log("Trying to find request in the requests queue", MnLogger.Level.LEVEL_ALL);
          foreach (var rqst in this.requestsList)
          {
            if (rqst.RequestId == requestId)
            {
              hasThisId = true;
              break;
            }
          }
        }
      }
      return hasThisId;
    }

    public void CancelRequest(long requestId)
    {
      MnLogger.Instance.Log("CancelRequest entered (before lock)", MnLogger.Level.LEVEL_ALL);
      lock (this.reqSyncObj)
      {
        MnLogger.Instance.Log("CancelRequest inside lock", MnLogger.Level.LEVEL_ALL);

        // A running request is only asked to stop here; it stays current and no subscriber is
        // notified at this point.
        if (curentRequest != null && curentRequest.RequestId == requestId)
        {
          MnLogger.Instance.Log("Stoping curent request " + requestId, MnLogger.Level.LEVEL_ALL);
          httpRequestor.TryStop();
        }

        if (requestsList.Count > 0)
        {
          MnLogger.Instance.Log("Trying to find request in the requests queue", MnLogger.Level.LEVEL_ALL);
          DorvadexRequest cancelledRqst = null;
          foreach (var rqst in this.requestsList)
          {
            if (rqst.RequestId == requestId)
            {
              MnLogger.Instance.Log("Request found in the queue", MnLogger.Level.LEVEL_ALL);
              cancelledRqst = rqst;
              break;
            }
          }
          // A queued request is removed without ever being sent and told it was cancelled through
          // HTTP_ERROR_CANCEL; subscribers are then notified with it while the lock is still held.
          if (cancelledRqst != null)
          {
            MnLogger.Instance.Log("Removing from queue", MnLogger.Level.LEVEL_ALL);
            this.requestsList.Remove(cancelledRqst);
            cancelledRqst.HandleError(HttpErrorCode.HTTP_ERROR_CANCEL, "Request cancelled");

            if (this.requestCompletedHandlers != null)
            {
              this.requestCompletedHandlers(cancelledRqst);
            }
          }
        }
      }
    }
  }
}
