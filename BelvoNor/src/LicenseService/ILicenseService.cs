namespace BelvoNor.LicenseService
{
    using System.ServiceModel;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LicenseService.ILicenseService")]
    public interface ILicenseService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseService/Check", ReplyAction="http://tempuri.org/ILicenseService/CheckResponse")]
        OperationResult Check(string productVersion, string email, string password, bool createAccount);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseService/SetSubscription", ReplyAction="http://tempuri.org/ILicenseService/SetSubscriptionResponse")]
        OperationResult SetSubscription(string email, string password, LicenseType licenseType, System.DateTime endTime);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseService/RequestUrls", ReplyAction="http://tempuri.org/ILicenseService/RequestUrlsResponse")]
        System.Collections.Generic.Dictionary<string, string> RequestUrls(string productVersion);
    }
}
