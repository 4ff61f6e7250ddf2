/*
 * Declares a callback signature that receives an Outlook search and its OomSearchStatus.
 */
using Outlook = NetOffice.OutlookApi;

namespace BelvoNor.Oom
{
    public delegate void OomSearchCompletionCallback(Outlook.Search search, OomSearchStatus status);



}
