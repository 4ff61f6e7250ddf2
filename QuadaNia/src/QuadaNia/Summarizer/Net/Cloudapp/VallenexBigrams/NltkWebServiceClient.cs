namespace QuadaNia.Summarizer.Net.Cloudapp.VallenexBigrams {
    
    
    /// <summary>
    /// WCF proxy of INltkWebService (Reference.cs), the client BigramExtractor opens.
    /// </summary>
    public partial class NltkWebServiceClient : System.ServiceModel.ClientBase<QuadaNia.Summarizer.Net.Cloudapp.VallenexBigrams.INltkWebService>, QuadaNia.Summarizer.Net.Cloudapp.VallenexBigrams.INltkWebService {
        
        public NltkWebServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public QuadaNia.Summarizer.Net.Cloudapp.VallenexBigrams.BigramResponse GetBigrams(System.Guid requestId, string content) {
            return base.Channel.GetBigrams(requestId, content);
        }
    }
}
