/*
 * Store-level helpers for Outlook. GetDefaultStore and GetPrimaryExchangeStore throw
 * NotImplementedException whenever called. GetDefaultFolder asks the store for the default folder
 * of the requested type and wraps it in a new Folder that the caller owns, returning null for a
 * null store, a null result or any exception.
 */
using System;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;

namespace BelvoNor.Oom
{
    public class OomStoreHelper
    {
        public static Store GetDefaultStore(Application app)
        {
            throw new NotImplementedException("This method leaks com object. Please Rewrite properly");
        }

        public static Store GetPrimaryExchangeStore(Application app)
        {
            throw new NotImplementedException("This method leaks com object. Please Rewrite properly");
        }

        public static Folder GetDefaultFolder(Store store, OlDefaultFolders type)
        {
            if (store == null) return null;
            try
            {
                MAPIFolder folder = store.GetDefaultFolder(type);
                if (folder != null)
                {
                    return new Folder(folder);          
                }
            }
            catch (Exception e)
            {
                e.NOOP();
            }
            return null;
        }
    }
}
