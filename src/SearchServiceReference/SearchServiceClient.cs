namespace traffic4all.SearchServiceReference {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserProfile", Namespace="http://dev.virtualearth.net/webservices/v1/common")]
    public partial class UserProfile : object, System.ComponentModel.INotifyPropertyChanged {
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SearchOptions", Namespace="http://dev.virtualearth.net/webservices/v1/search")]
    public partial class SearchOptions : object, System.ComponentModel.INotifyPropertyChanged {
        
        private System.Nullable<int> CountField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> Count {
            get {
                return this.CountField;
            }
            set {
                if ((this.CountField.Equals(value) != true)) {
                    this.CountField = value;
                    this.RaisePropertyChanged("Count");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="StructuredSearchQuery", Namespace="http://dev.virtualearth.net/webservices/v1/search")]
    public partial class StructuredSearchQuery : object, System.ComponentModel.INotifyPropertyChanged {
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SearchResponse", Namespace="http://dev.virtualearth.net/webservices/v1/search")]
    public partial class SearchResponse : object, System.ComponentModel.INotifyPropertyChanged {
        
        private traffic4all.SearchServiceReference.SearchResultSet[] ResultSetsField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public traffic4all.SearchServiceReference.SearchResultSet[] ResultSets {
            get {
                return this.ResultSetsField;
            }
            set {
                if ((object.ReferenceEquals(this.ResultSetsField, value) != true)) {
                    this.ResultSetsField = value;
                    this.RaisePropertyChanged("ResultSets");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SearchResultSet", Namespace="http://dev.virtualearth.net/webservices/v1/search")]
    public partial class SearchResultSet : object, System.ComponentModel.INotifyPropertyChanged {
        
        private traffic4all.SearchServiceReference.SearchRegion SearchRegionField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public traffic4all.SearchServiceReference.SearchRegion SearchRegion {
            get {
                return this.SearchRegionField;
            }
            set {
                if ((object.ReferenceEquals(this.SearchRegionField, value) != true)) {
                    this.SearchRegionField = value;
                    this.RaisePropertyChanged("SearchRegion");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SearchRegion", Namespace="http://dev.virtualearth.net/webservices/v1/search")]
    public partial class SearchRegion : object, System.ComponentModel.INotifyPropertyChanged {
        
        private traffic4all.SearchServiceReference.GeocodeResult GeocodeLocationField;
        
        private string SourceField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public traffic4all.SearchServiceReference.GeocodeResult GeocodeLocation {
            get {
                return this.GeocodeLocationField;
            }
            set {
                if ((object.ReferenceEquals(this.GeocodeLocationField, value) != true)) {
                    this.GeocodeLocationField = value;
                    this.RaisePropertyChanged("GeocodeLocation");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Source {
            get {
                return this.SourceField;
            }
            set {
                if ((object.ReferenceEquals(this.SourceField, value) != true)) {
                    this.SourceField = value;
                    this.RaisePropertyChanged("Source");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GeocodeResult", Namespace="http://dev.virtualearth.net/webservices/v1/common")]
    public partial class GeocodeResult : object, System.ComponentModel.INotifyPropertyChanged {
        
        private Microsoft.Phone.Controls.Maps.Platform.Rectangle BestViewField;
        
        private string DisplayNameField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Microsoft.Phone.Controls.Maps.Platform.Rectangle BestView {
            get {
                return this.BestViewField;
            }
            set {
                if ((object.ReferenceEquals(this.BestViewField, value) != true)) {
                    this.BestViewField = value;
                    this.RaisePropertyChanged("BestView");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DisplayName {
            get {
                return this.DisplayNameField;
            }
            set {
                if ((object.ReferenceEquals(this.DisplayNameField, value) != true)) {
                    this.DisplayNameField = value;
                    this.RaisePropertyChanged("DisplayName");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://dev.virtualearth.net/webservices/v1/search/contracts", ConfigurationName="SearchServiceReference.ISearchService")]
    public interface ISearchService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.virtualearth.net/webservices/v1/search/contracts/ISearchService/Search", ReplyAction="http://dev.virtualearth.net/webservices/v1/search/contracts/ISearchService/SearchResponse")]
        System.IAsyncResult BeginSearch(traffic4all.SearchServiceReference.SearchRequest request, System.AsyncCallback callback, object asyncState);
        
        traffic4all.SearchServiceReference.SearchResponse EndSearch(System.IAsyncResult result);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class SearchCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public SearchCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public traffic4all.SearchServiceReference.SearchResponse Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((traffic4all.SearchServiceReference.SearchResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class SearchServiceClient : System.ServiceModel.ClientBase<traffic4all.SearchServiceReference.ISearchService>, traffic4all.SearchServiceReference.ISearchService {
        
        private BeginOperationDelegate onBeginSearchDelegate;
        
        private EndOperationDelegate onEndSearchDelegate;
        
        private System.Threading.SendOrPostCallback onSearchCompletedDelegate;
        
        /// <summary>
        /// The endpoint name picks the binding and address that ServiceReferences.ClientConfig
        /// gave it: BasicHttpBinding_ISearchService is a basicHttpBinding at the search service.
        /// </summary>
        public SearchServiceClient(string endpointConfigurationName) : 
                base(SearchServiceClient.GetBindingForEndpoint(endpointConfigurationName), SearchServiceClient.GetEndpointAddress(endpointConfigurationName)) {
        }
        
        public event System.EventHandler<SearchCompletedEventArgs> SearchCompleted;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult traffic4all.SearchServiceReference.ISearchService.BeginSearch(traffic4all.SearchServiceReference.SearchRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSearch(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        traffic4all.SearchServiceReference.SearchResponse traffic4all.SearchServiceReference.ISearchService.EndSearch(System.IAsyncResult result) {
            return base.Channel.EndSearch(result);
        }
        
        private System.IAsyncResult OnBeginSearch(object[] inValues, System.AsyncCallback callback, object asyncState) {
            traffic4all.SearchServiceReference.SearchRequest request = ((traffic4all.SearchServiceReference.SearchRequest)(inValues[0]));
            return ((traffic4all.SearchServiceReference.ISearchService)(this)).BeginSearch(request, callback, asyncState);
        }
        
        private object[] OnEndSearch(System.IAsyncResult result) {
            traffic4all.SearchServiceReference.SearchResponse retVal = ((traffic4all.SearchServiceReference.ISearchService)(this)).EndSearch(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSearchCompleted(object state) {
            if ((this.SearchCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SearchCompleted(this, new SearchCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SearchAsync(traffic4all.SearchServiceReference.SearchRequest request) {
            this.SearchAsync(request, null);
        }
        
        public void SearchAsync(traffic4all.SearchServiceReference.SearchRequest request, object userState) {
            if ((this.onBeginSearchDelegate == null)) {
                this.onBeginSearchDelegate = new BeginOperationDelegate(this.OnBeginSearch);
            }
            if ((this.onEndSearchDelegate == null)) {
                this.onEndSearchDelegate = new EndOperationDelegate(this.OnEndSearch);
            }
            if ((this.onSearchCompletedDelegate == null)) {
                this.onSearchCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSearchCompleted);
            }
            base.InvokeAsync(this.onBeginSearchDelegate, new object[] {
                        request}, this.onEndSearchDelegate, this.onSearchCompletedDelegate, userState);
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(string endpointConfigurationName) {
            if ((endpointConfigurationName == "BasicHttpBinding_ISearchService")) {
                return new System.ServiceModel.BasicHttpBinding();
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfigurationName));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(string endpointConfigurationName) {
            if ((endpointConfigurationName == "BasicHttpBinding_ISearchService")) {
                return new System.ServiceModel.EndpointAddress("http://dev.virtualearth.net/webservices/v1/searchservice/searchservice.svc");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfigurationName));
        }
    }
}
