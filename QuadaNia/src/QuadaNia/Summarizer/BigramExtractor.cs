using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Vallenex.Business.Mail;
using QuadaNia.Summarizer.Net.Cloudapp.VallenexBigrams;
using Bratatra.Framework.Core.Log.Interface;

namespace QuadaNia.Summarizer
{
  public class BigramExtractor
    {
      /// <summary>
      /// The client is created once and shared by every caller; it is never closed, and rebuilt only
      /// when ServiceUrl is set, so a faulted channel stays in use.
      /// </summary>
      static NltkWebServiceClient nltk;

      static string serviceUrl = @"https://bigrams.example:3124/SecureBigramSvc/NltkWebService.svc";

      /// <summary>
      /// Address of the bigram service; setting it makes the next call create a new client.
      /// </summary>
      public static string ServiceUrl
      {
        get { return serviceUrl; }
        set { serviceUrl = value; nltk = null; }
      }

      static void InitNltk()
      {
        if (nltk == null)
        {
          // Transport security for an HTTPS address; an HTTP address is reached without it.
          var binding = new BasicHttpBinding(ServiceUrl.StartsWith("https:", StringComparison.OrdinalIgnoreCase) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
          var endpointAddress = new EndpointAddress(ServiceUrl);

          nltk = new NltkWebServiceClient(binding, endpointAddress);
        }
      }

      public static List<Bigram> GetBigrams(string content)
      {
        InitNltk();
        try
        {
          var reqId = Guid.NewGuid();

          var response = nltk.GetBigrams(reqId, content);

          List<Bigram> bigrams = new List<Bigram>();

          foreach ( QuadaNia.Summarizer.Net.Cloudapp.VallenexBigrams.Bigram b in response.Bigrams)
            bigrams.Add( new Bigram(){ Entry = b.Collocation.ToLowerInvariant(), Score= b.Score});

          // Results are ranked by descending score so callers can take the top entries first.
          if (bigrams.Count > 0)
            bigrams = bigrams.OrderByDescending( e => e.Score).ToList();

          return bigrams;

        }
        catch (Exception ex)
        {
          // Any failure, including a null response or a null collocation, is logged as a warning
          // and swallowed, so callers get null rather than an exception.
          global::Bratatra.Framework.Core.Log.Interface.LogManager.This.PostLog(null, "Error", LogSeverityType.Warning, "Failed to get bigrams",ex);
        }
        return null;

      }

      public class Bigram : IStack
      {
        /// <summary>
        /// Bigrams do not belong to a stack and always report -1.
        /// </summary>
        public int StackId { get { return -1; } }
        public string Entry { get; set; }
        public double Score { get; set; }
      }

    }
}
