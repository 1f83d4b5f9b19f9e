namespace BrineRio.ErrorService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Error", Namespace="http://schemas.brinerio.example/logger/")]
    [System.SerializableAttribute()]
    public partial class Error : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid LogIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MessageField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid LogID {
            get {
                return this.LogIDField;
            }
            set {
                this.LogIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                this.MessageField = value;
            }
        }
    }
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="HttpInfo", Namespace="http://schemas.brinerio.example/logger/")]
    [System.SerializableAttribute()]
    public partial class HttpInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HTTPHeadersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PostDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UrlField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HTTPHeaders {
            get {
                return this.HTTPHeadersField;
            }
            set {
                this.HTTPHeadersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PostData {
            get {
                return this.PostDataField;
            }
            set {
                this.PostDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Url {
            get {
                return this.UrlField;
            }
            set {
                this.UrlField = value;
            }
        }
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.brinerio.example/logger/", ConfigurationName="ErrorService.IErrors")]
    public interface IErrors {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.brinerio.example/logger/IErrors/SubmitHttpError", ReplyAction="http://schemas.brinerio.example/logger/IErrors/SubmitHttpErrorResponse")]
        string SubmitHttpError(string APIName, System.Guid APIKey, BrineRio.ErrorService.Error ex, BrineRio.ErrorService.HttpInfo data);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://schemas.brinerio.example/logger/IErrors/SubmitHttpError", ReplyAction="http://schemas.brinerio.example/logger/IErrors/SubmitHttpErrorResponse")]
        System.IAsyncResult BeginSubmitHttpError(string APIName, System.Guid APIKey, BrineRio.ErrorService.Error ex, BrineRio.ErrorService.HttpInfo data, System.AsyncCallback callback, object asyncState);
        
        string EndSubmitHttpError(System.IAsyncResult result);
    }
}
