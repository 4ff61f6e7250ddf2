using System;
using System.Collections.Generic;
using System.Threading;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Business.Mail;
using Vallenex.Core;

namespace Vallenex.Business.Contact.Social
{
    /// <summary>
    /// Provides info to the picture finders
    /// </summary>
    public class PictureFinderHelper
    {
        /// <summary>
        /// creates a BasicContact to query the services.
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public static BasicContact CreateFromContact(SbContact contact)
        {
            BasicContact c = new BasicContact();
            // Placeholder contacts are treated as companies and named by their display name.
            c.IsCompany = contact.IsFakeContact;
            c.Address = contact.SmtpAddress;
            if (c.IsCompany)
            {
                c.CompanyName = contact.Name;
            }
            else
            {
                // A short company name is preferred when present.
                c.CompanyName = !string.IsNullOrEmpty(contact.ShortCompany) ? contact.ShortCompany : contact.Company;
                c.FirstName = contact.FirstName;
                c.LastName = contact.LastName;
            }
            return c;
        }
    }

    /// <summary>
    /// Provides utility methods to resolve BasicContact to a local using aggregated custom picture finders
    /// </summary>
    public class PictureFinderCommand
    {
        protected AggregatedPictureFinder _finder;

        public PictureFinderCommand(AggregatedPictureFinder finder)
        {
            _finder = finder;
        }

        public List<IPictureFinder> Finders {
            get
            {
                return _finder;
            }
        }

        /// <summary>
        /// Shared by all commands; it keeps found pictures only, so misses are looked up again each
        /// time, and it has no expiry.
        /// </summary>
        private static Dictionary<string, PictureInfo> PictureCache = new Dictionary<string, PictureInfo>();

        /// <summary>
        /// Invokes the request synchronously against the internal services
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public PictureInfo ExecuteSync(object parameter)
        {
            return InternalExecute(parameter);
        }
        /// <summary>
        /// Invokes the request asynchronously against the internal services and calls back the action when finished
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="pDelegate"></param>
        public void ExecuteAsync(object parameter, Action<PictureInfo> pDelegate)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                PictureInfo result = ExecuteSync(parameter);
                if (pDelegate != null)
                {
                    pDelegate(result);
                }
            });
        }

        private PictureInfo InternalExecute(object parameter) 
        {
            BasicContact bc = parameter as BasicContact;
            if (bc == null)
            {
                //backward compatibility
                SbContact sc = parameter as SbContact;
                if (sc != null)
                {
                    bc = PictureFinderHelper.CreateFromContact(sc);
                    LogManager.This.Log("Find Picture command invoked with contact which is deprecated");
                }
            }
            if (bc != null)
            {
                string key = GetRequestKey(bc);
                lock (PictureCache)
                {
                    PictureInfo pi;
                    if (PictureCache.TryGetValue(key, out pi))
                    {
                        return pi;
                    }
                }
                // The key is taken before names are deduced, so deduction cannot change which
                // entry a request maps to.
                bc.DeduceNamesFromAddress();
                PictureInfo res = _finder.GetPictureInfo(bc);
                lock (PictureCache)
                {
                    PictureInfo pi;
                    // Checked again because another thread may have stored a result for the same
                    // key while this lookup ran unlocked.
                    if (PictureCache.TryGetValue(key, out pi))
                    {
                        //one more component finished before this one 
                        return pi;
                    }
                    if (res != null)
                    {
                        try
                        {
                            //might receive exception add with same value
                            PictureCache.Add(key, res);
                        }
                        catch (Exception)
                        {
                            
                        }
                        return res;
                    }
                }
            }
            return null;
        }

        private static string GetRequestKey(BasicContact r)
        {
            if (r.IsCompany)
            {
                return "Company:" + r.CompanyName;
            }
            // People are keyed by address alone, so one address always gets the same cached
            // picture whatever its names.
            return r.Address.Address;
        }
    }
}
