namespace RepositoryCode {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System;
    
    
    /// <remarks>
    /// Enum values travel as strings, so a value this agent does not know still arrives and is
    /// mapped by RepoProxy2Common.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.storage-repository.example/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PrepareUploadResultString))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BinaryMethodResultString))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RevisionUploadResultString))]
    public partial class OperationResultString {
        
        /// <remarks/>
        public int MinutesToWait { get; set; }
        
        /// <remarks/>
        public string FaultReaction { get; set; }
        
        /// <remarks/>
        public string FailReason { get; set; }
        
        /// <remarks/>
        public string Type { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.storage-repository.example/")]
    public partial class PrepareUploadResultString : OperationResultString {
        
        /// <remarks/>
        public string Status { get; set; }
        
        /// <remarks/>
        public string Section { get; set; }
        
        /// <remarks/>
        public int ChunkIndex { get; set; }
        
        /// <remarks/>
        public long UploadedBlockCount { get; set; }
        
        /// <remarks/>
        public long ExpectedTotalBlockCount { get; set; }
        
        /// <remarks/>
        public long TotalBytesCountForUpload { get; set; }
        
        /// <remarks/>
        public string RevStorageType { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.storage-repository.example/")]
    public partial class BinaryMethodResultString : OperationResultString {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Data { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.storage-repository.example/")]
    public partial class RevisionUploadResultString : OperationResultString {
        
        /// <remarks>
        /// A field, not a property: RepoProxy2Common copies properties by name and cannot put an
        /// array into the shared list, so RepoServiceWrapper copies these items itself.
        /// </remarks>
        public RevisionCheckResult[] RevisionCheckResults;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.storage-repository.example/")]
    public partial class RevisionCheckResult {
        
        /// <remarks/>
        public System.Guid RevisionID { get; set; }
        
        /// <remarks/>
        public bool NeedReUpload { get; set; }
        
        /// <remarks/>
        public bool IsCorrupted { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.storage-repository.example/")]
    public partial class ChecksumInfo {
        
        /// <remarks/>
        public System.Guid RevisionGuid { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Checksum { get; set; }
        
        /// <remarks/>
        public bool Corrupted { get; set; }
    }
    
    /// <remarks>
    /// The storage header of a backup file, as the repository service receives it.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.storage-repository.example/")]
    public partial class StorageInfo {
        
        /// <remarks/>
        public string Instance { get; set; }
        
        /// <remarks/>
        public string Database { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] PassPhraseHash { get; set; }
        
        /// <remarks/>
        public ChainNode ChainNodes { get; set; }
        
        /// <remarks/>
        public string ComputerName { get; set; }
        
        /// <remarks/>
        public string OSVersion { get; set; }
        
        /// <remarks/>
        public string NetVersion { get; set; }
        
        /// <remarks/>
        public string DBMSEdition { get; set; }
        
        /// <remarks/>
        public string DBMSVersion { get; set; }
    }
    
    /// <remarks>
    /// Revision metadata sent when an upload starts.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.storage-repository.example/")]
    public partial class RevisionInfo {
        
        /// <remarks/>
        public System.Guid GUID { get; set; }
        
        /// <remarks/>
        public System.DateTime StartBackupDate { get; set; }
        
        /// <remarks/>
        public System.DateTime EndBackupDate { get; set; }
        
        /// <remarks/>
        public long DataSize { get; set; }
        
        /// <remarks/>
        public long EstimatedRevisionSize { get; set; }
        
        /// <remarks/>
        public long BackupDataSize { get; set; }
        
        /// <remarks/>
        public int TotalBlockCount { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] OriginalBackupTotalHash { get; set; }
        
        /// <remarks/>
        public RevBackupType RevBackupType { get; set; }
        
        /// <remarks/>
        public RevStorageType RevStorageType { get; set; }
        
        /// <remarks/>
        public StreamCompressionType CompressionType { get; set; }
        
        /// <remarks/>
        public string VirtualDeviceName { get; set; }
        
        /// <remarks/>
        public System.DateTime StartBackupTime { get; set; }
        
        /// <remarks/>
        public System.DateTime EndBackupTime { get; set; }
        
        /// <remarks/>
        public long TimeZoneOffset { get; set; }
        
        /// <remarks/>
        public string AgentVersion { get; set; }
        
        /// <remarks/>
        public string ComputerName { get; set; }
        
        /// <remarks/>
        public string DBMSEdition { get; set; }
        
        /// <remarks/>
        public string DBMSVersion { get; set; }
        
        /// <remarks/>
        public string NetVersion { get; set; }
        
        /// <remarks/>
        public string OSVersion { get; set; }
        
        /// <remarks/>
        public System.Guid PrevFullRevisionId { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class PrepareUploadRevision_3CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal PrepareUploadRevision_3CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public PrepareUploadResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((PrepareUploadResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class StartUploadRevision_3CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal StartUploadRevision_3CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public OperationResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((OperationResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class GetHashHashListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetHashHashListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public BinaryMethodResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((BinaryMethodResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class GetHashHashList_3CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetHashHashList_3CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public BinaryMethodResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((BinaryMethodResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class GetTailHashListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetTailHashListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public BinaryMethodResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((BinaryMethodResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class GetTailHashList_3CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetTailHashList_3CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public BinaryMethodResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((BinaryMethodResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class CommitRevisionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CommitRevisionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public OperationResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((OperationResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class CommitRevision_3CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CommitRevision_3CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public OperationResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((OperationResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class RollbackRevision_3CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RollbackRevision_3CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public OperationResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((OperationResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class RollbackRevision_3_1CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RollbackRevision_3_1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public OperationResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((OperationResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class FixFragmentSet2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal FixFragmentSet2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public OperationResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((OperationResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class FixFragmentSet_3CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal FixFragmentSet_3CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public OperationResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((OperationResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class FixFragmentSet_3_2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal FixFragmentSet_3_2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public OperationResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((OperationResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class SendChecksumsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendChecksumsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public OperationResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((OperationResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class SendChecksums_v2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendChecksums_v2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public RevisionUploadResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((RevisionUploadResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class ConfirmChecksumsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ConfirmChecksumsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public OperationResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((OperationResultString)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public partial class StartUploadDebugInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal StartUploadDebugInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public PrepareUploadResultString Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((PrepareUploadResultString)(this.results[0]));
            }
        }
    }
}
