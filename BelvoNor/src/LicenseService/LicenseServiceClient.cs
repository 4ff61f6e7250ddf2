namespace BelvoNor.LicenseService
{
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseType", Namespace="http://schemas.datacontract.org/2004/07/LicenseServer")]
    public enum LicenseType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Invalid = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Trial = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Full = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="OperationResult", Namespace="http://schemas.datacontract.org/2004/07/LicenseServer")]
    public partial class OperationResult : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime EndDate { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public BelvoNor.LicenseService.LicenseType LicenseType { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public BelvoNor.LicenseService.OperationResult.ResultCode RCode { get; set; }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="OperationResult.ResultCode", Namespace="http://schemas.datacontract.org/2004/07/LicenseServer")]
        public enum ResultCode : int {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Ok = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Success = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            UnhandledError = 2,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            RestrictedMethod = 3,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            InvalidMailAddress = 4,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            UserAlreadyExists = 5,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            InvalidUserOrPassword = 6,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            LicenseExpired = 7,
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class LicenseServiceClient : System.ServiceModel.ClientBase<BelvoNor.LicenseService.ILicenseService>, BelvoNor.LicenseService.ILicenseService {
        
        public LicenseServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public BelvoNor.LicenseService.OperationResult Check(string productVersion, string email, string password, bool createAccount) {
            return base.Channel.Check(productVersion, email, password, createAccount);
        }
        
        public BelvoNor.LicenseService.OperationResult SetSubscription(string email, string password, BelvoNor.LicenseService.LicenseType licenseType, System.DateTime endTime) {
            return base.Channel.SetSubscription(email, password, licenseType, endTime);
        }
        
        public System.Collections.Generic.Dictionary<string, string> RequestUrls(string productVersion) {
            return base.Channel.RequestUrls(productVersion);
        }
    }
}
