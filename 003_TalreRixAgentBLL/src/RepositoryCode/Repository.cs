namespace RepositoryCode {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    using System;
    using AerForAgent;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service-host.example/")]
    public partial class PrepareUploadRevisionResult : AerResult {
        
        private System.Nullable<bool> isParentRevisionInDatabaseField;
        
        private System.Nullable<bool> isReuseOldMediaSetField;
        
        private System.Nullable<sbyte> lastMediaNumberForOldMediaSetField;

        /// <remarks/>
        public System.Nullable<bool> IsParentRevisionInDatabase {
            get {
                return this.isParentRevisionInDatabaseField;
            }
            set {
                this.isParentRevisionInDatabaseField = value;
            }
        }
        
        /// <remarks/>
        public System.Nullable<bool> IsReuseOldMediaSet {
            get {
                return this.isReuseOldMediaSetField;
            }
            set {
                this.isReuseOldMediaSetField = value;
            }
        }
        
        /// <remarks/>
        public System.Nullable<sbyte> LastMediaNumberForOldMediaSet {
            get {
                return this.lastMediaNumberForOldMediaSetField;
            }
            set {
                this.lastMediaNumberForOldMediaSetField = value;
            }
        }

        public bool IsInvalidHashFirstLSN { get; set; }

        public bool IsInvalidHashLastLSN { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service-host.example/")]
    public partial class StartUploadRevisionResult : AerResult {
        
        private System.Nullable<bool> needUploadAllRowsField;
        
        /// <remarks/>
        public System.Nullable<bool> NeedUploadAllRows {
            get {
                return this.needUploadAllRowsField;
            }
            set {
                this.needUploadAllRowsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service-host.example/")]
    public enum RevBackupType {
        
        /// <remarks/>
        Unknown = 0,
        
        /// <remarks/>
        Full = 1,
        
        /// <remarks/>
        Differential = 2,
        
        /// <remarks/>
        TransactionLog = 3,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service-host.example/")]
    public enum RevStorageType {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        AllFragments,
        
        /// <remarks/>
        ChangedFragments,
        
        /// <remarks/>
        Stream,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Flags()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service-host.example/")]
    public enum ChainNode {
        
        /// <remarks/>
        Compress = 1,
        
        /// <remarks/>
        Encrypt = 2,
        
        /// <remarks/>
        Save = 4,
        
        /// <remarks/>
        All = 8,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void PrepareUploadRevisionCompletedEventHandler(object sender, PrepareUploadRevisionCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class PrepareUploadRevisionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal PrepareUploadRevisionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public PrepareUploadRevisionResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((PrepareUploadRevisionResult)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void StartUploadRevisionCompletedEventHandler(object sender, StartUploadRevisionCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class StartUploadRevisionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal StartUploadRevisionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public StartUploadRevisionResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((StartUploadRevisionResult)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void CommitDebugInfoCompletedEventHandler(object sender, CommitDebugInfoCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class CommitDebugInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CommitDebugInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public CommitDebugInfoResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((CommitDebugInfoResult)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void RollbackDebugInfoCompletedEventHandler(object sender, RollbackDebugInfoCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class RollbackDebugInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RollbackDebugInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void FixFragmentSetCompletedEventHandler(object sender, FixFragmentSetCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class FixFragmentSetCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal FixFragmentSetCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public FixFragmentSetResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((FixFragmentSetResult)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void CommitRevisionCompletedEventHandler(object sender, CommitRevisionCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void RollbackRevisionCompletedEventHandler(object sender, RollbackRevisionCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class RollbackRevisionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RollbackRevisionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void CommitRevision_3CompletedEventHandler(object sender, CommitRevision_3CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void ConfirmChecksumsCompletedEventHandler(object sender, ConfirmChecksumsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void FixFragmentSet2CompletedEventHandler(object sender, FixFragmentSet2CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void FixFragmentSet_3CompletedEventHandler(object sender, FixFragmentSet_3CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void FixFragmentSet_3_2CompletedEventHandler(object sender, FixFragmentSet_3_2CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void GetHashHashListCompletedEventHandler(object sender, GetHashHashListCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void GetHashHashList_3CompletedEventHandler(object sender, GetHashHashList_3CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void GetTailHashListCompletedEventHandler(object sender, GetTailHashListCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void GetTailHashList_3CompletedEventHandler(object sender, GetTailHashList_3CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void PrepareUploadRevision_3CompletedEventHandler(object sender, PrepareUploadRevision_3CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void RollbackRevision_3CompletedEventHandler(object sender, RollbackRevision_3CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void RollbackRevision_3_1CompletedEventHandler(object sender, RollbackRevision_3_1CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void SendChecksumsCompletedEventHandler(object sender, SendChecksumsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void SendChecksums_v2CompletedEventHandler(object sender, SendChecksums_v2CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void StartUploadDebugInfoCompletedEventHandler(object sender, StartUploadDebugInfoCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void StartUploadRevision_3CompletedEventHandler(object sender, StartUploadRevision_3CompletedEventArgs e);
}
