namespace AerForAgent {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service-host.example/")]
    public partial class CommitDebugInfoResult : AerResult {
        
        private int deletedRecordsField;
        
        /// <remarks/>
        public int DeletedRecords {
            get {
                return this.deletedRecordsField;
            }
            set {
                this.deletedRecordsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service-host.example/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CommitDebugInfoResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FixFragmentSetResult))]
    public partial class AerResult {
        
        private AerResultType resultField;
        
        private AerFailReason failReasonField;
        
        private string failMessageField;
        
        /// <remarks/>
        public AerResultType Result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
        
        /// <remarks/>
        public AerFailReason FailReason {
            get {
                return this.failReasonField;
            }
            set {
                this.failReasonField = value;
            }
        }
        
        /// <remarks/>
        public string FailMessage {
            get {
                return this.failMessageField;
            }
            set {
                this.failMessageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service-host.example/")]
    public partial class FixFragmentSetResult : AerResult {
        
        private System.Nullable<long> fragmentSetSizeField;
        
        /// <remarks/>
        public System.Nullable<long> FragmentSetSize {
            get {
                return this.fragmentSetSizeField;
            }
            set {
                this.fragmentSetSizeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service-host.example/")]
    public enum AerResultType {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        Success,
        
        /// <remarks/>
        Failed,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service-host.example/")]
    public enum AerFailReason {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        InternalError,
        
        /// <remarks/>
        DataObjectWasChanged,
        
        /// <remarks/>
        ProgressStateLoadingFail,
        
        /// <remarks/>
        IncorrectData,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void StartUploadDebugInfoCompletedEventHandler(object sender, StartUploadDebugInfoCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void CommitDebugInfoCompletedEventHandler(object sender, CommitDebugInfoCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void RollbackDebugInfoCompletedEventHandler(object sender, RollbackDebugInfoCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void FixFragmentSetCompletedEventHandler(object sender, FixFragmentSetCompletedEventArgs e);
    
}
