/*
 * Keeps one shared instance that runs text searches through a WCF search client and holds the last
 * geocoded result. ExecuteBingSearch builds a request from the query and application id and starts
 * an asynchronous search. The private constructor registers the completion handler, which stores
 * the first result set's geocoded region and raises FinishedSearch with a result code. Callers can
 * poll SearchInProgress and read the stored result through GetLastBingSearchResult, which takes
 * the same lock the handler uses. The stored result is replaced only on success, so after a
 * failure it still holds the previous one, or null before any success.
 */
using System;
using traffic4all.SearchServiceReference;

namespace traffic4all.Controller
{
    public delegate void DriveCompletedHandler(int code);
    /// <summary>
    /// Runs text searches on the Bing search service and keeps the last result.
    /// </summary>
    public class SearchManager
    {
        // attributes.
        SearchServiceClient searchService;  //The constructor instantiates the client
        EventHandler<SearchCompletedEventArgs> searchHandler;
        /// <summary>
        /// Raised with the int value of a SearchResultCode after each completed search, but only if
        /// something has subscribed.
        /// </summary>
        public event SearchFinishedHandler FinishedSearch;

        public enum MaxSearch
        {
            MAX_NBRS_OF_MATCHES = 20,
        };

        /// <summary>
        /// Values follow implicit numbering: success 0, no results 1, failed 2.
        /// </summary>
        public enum SearchResultCode
        {
            SEARCH_SUCCESS = 0,
            SEARCH_NO_RESULTS,
            SEARCH_FAILED  
        };
        
        /// <summary>
        /// Written by the completion handler and read by GetLastBingSearchResult, both under
        /// syncObj.
        /// </summary>
        GeocodeResult lastBingSearchResult;

        // Single instance constructor
        private static readonly SearchManager instance = new SearchManager();
        static object syncObj = new object();


        public static SearchManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Set true just before the asynchronous call and false at the start of the completion
        /// handler, whatever the outcome.
        /// </summary>
        private bool m_bSearchInProgress;
        // Private constructor for SearchManager:
        private SearchManager()
        {
            //Instantiate the WCF client for the Bing search service
            searchService = new SearchServiceClient("BasicHttpBinding_ISearchService");
            //Register event handler
            searchHandler = new EventHandler<SearchCompletedEventArgs>(myBingSearchRequest_SearchCompleted);
            //Bind the event handler to the proxy object
            searchService.SearchCompleted += searchHandler;
        }

        /// <summary>
        /// Send a query to the Bing SearchService
        /// </summary>
        /// <param name="query"></param>
        /// <param name="Credentials"></param>
        public void ExecuteBingSearch(String query, String Credentials)
        {
            // Safety check
            if (searchService == null)
            {
                throw new Exception();
            }

            SearchRequest mySearchRequest = new SearchRequest();
            mySearchRequest.Credentials = new Microsoft.Phone.Controls.Maps.Credentials();
            mySearchRequest.Credentials.ApplicationId = Credentials;
            mySearchRequest.Query = query;
            mySearchRequest.SearchOptions = new SearchOptions();
            // Only one result is requested, matching the handler, which reads only ResultSets[0].
            mySearchRequest.SearchOptions.Count = 1;

            m_bSearchInProgress = true;
            searchService.SearchAsync(mySearchRequest);
        }

        private void myBingSearchRequest_SearchCompleted(object sender, SearchCompletedEventArgs e)
        {
            m_bSearchInProgress = false;

            // An error, a null result or an empty result set skips both inner branches and ends in
            // SEARCH_FAILED at the bottom.
            if (e != null && e.Error == null && e.Result != null
                &&  e.Result.ResultSets != null
                && e.Result.ResultSets.Length > 0)
            {
                // A missing search region reports SEARCH_NO_RESULTS. A region whose source is
                // neither of the two accepted values falls through to SEARCH_FAILED.
                if (e.Result.ResultSets[0].SearchRegion != null)
                {
                    String source = e.Result.ResultSets[0].SearchRegion.Source;
                    if (source.Equals("Query") || source.Equals("CurrentLocation"))
                    {
                        try
                        {
                            lock (syncObj)
                            {
                                lastBingSearchResult = e.Result.ResultSets[0].SearchRegion.GeocodeLocation;
                                
                            }   
                        }
                        finally { }


                        if (FinishedSearch != null)
                            FinishedSearch((int)SearchResultCode.SEARCH_SUCCESS);
                        return;
                    }
                }
                else
                {
                    if (FinishedSearch != null)
                        FinishedSearch((int)SearchResultCode.SEARCH_NO_RESULTS);
                    return;
                }
            }

            
            if (FinishedSearch != null)
                FinishedSearch((int)SearchResultCode.SEARCH_FAILED);
        }

        // Public methods.
        public Boolean SearchInProgress()
        {
            return m_bSearchInProgress;
        }

        public GeocodeResult GetLastBingSearchResult()
        {
            lock (syncObj)
            {
                return lastBingSearchResult;
            }
        }
    }
}
