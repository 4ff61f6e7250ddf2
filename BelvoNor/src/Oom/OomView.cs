/*
 * Wraps a NetOffice Outlook View, exposing the view itself and its name, which OomViewCollection
 * uses as the lookup key.
 */
using NetOffice.OutlookApi;

namespace BelvoNor.Oom
{
    public class OomView : OomObjectWrapper<View>
    {
        public OomView(OomObject parent, View view) : base(parent, view) { }
      
        public View View
        {
            get { return WrappedObject; }
        }

        public string Name
        {
            get
            {
                return View.Name;
            }
        }
    }
}
