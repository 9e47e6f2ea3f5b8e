using System.Diagnostics;
using System.Xml.Serialization;
using System;
using System.Web.Services;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System.Xml.Schema;

namespace UmsForAgent {
	using System.Xml.Serialization;

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
	public partial class GuidMethodResultString : OperationResultString {
		
		private System.Guid idField;

		/// <remarks/>
		public System.Guid ID {
			get {
				return this.idField;
			}
			set {
				this.idField = value;
			}
		}
	}
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
	public partial class LongMethodResultString : OperationResultString {
		
		private long resultValueField;

		/// <remarks/>
		public long ResultValue {
			get {
				return this.resultValueField;
			}
			set {
				this.resultValueField = value;
			}
		}
	}
}
