namespace QuadaNia.Summarizer.Net.Cloudapp.VallenexBigrams {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BigramResponse", Namespace="http://schemas.datacontract.org/2004/07/QuadaNia.NltkWeb")]
    [System.SerializableAttribute()]
    public partial class BigramResponse : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private QuadaNia.Summarizer.Net.Cloudapp.VallenexBigrams.Bigram[] BigramsField;
        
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
        public QuadaNia.Summarizer.Net.Cloudapp.VallenexBigrams.Bigram[] Bigrams {
            get {
                return this.BigramsField;
            }
            set {
                this.BigramsField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Bigram", Namespace="http://schemas.datacontract.org/2004/07/QuadaNia.NltkWeb")]
    [System.SerializableAttribute()]
    public partial class Bigram : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CollocationField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double ScoreField;
        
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
        public string Collocation {
            get {
                return this.CollocationField;
            }
            set {
                this.CollocationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Score {
            get {
                return this.ScoreField;
            }
            set {
                this.ScoreField = value;
            }
        }
    }
}


namespace QuadaNia.Summarizer.Net.Cloudapp.VallenexBigrams {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Net.Cloudapp.VallenexBigrams.INltkWebService")]
    public interface INltkWebService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INltkWebService/GetBigrams", ReplyAction="http://tempuri.org/INltkWebService/GetBigramsResponse")]
        QuadaNia.Summarizer.Net.Cloudapp.VallenexBigrams.BigramResponse GetBigrams(System.Guid requestId, string content);
    }
}
