/*
 * Builds a DASL condition of the form "property" OPERATOR 'value' for one MAPI property.
 * Subclasses supply the operator and the raw value. The base class takes the property name from
 * the property's first spec and wraps it in double quotes. It doubles any single and double quotes
 * in the value, then wraps the value in single quotes. GetFilterStringDASL joins the three pieces
 * with spaces.
 */
using System.Linq;

namespace BelvoNor.Oom
{
    public abstract class OomFilterPropBase : OomFilterBase
    {
        private Vallenex.Business.Mail.MAPIProperty _prop;

        public OomFilterPropBase(Vallenex.Business.Mail.MAPIProperty prop)
        {
            _prop = prop;
        }

        public Vallenex.Business.Mail.MAPIProperty Property
        {
            get { return _prop; }
        }

        public string GetPropertyString()
        {
            string strProperty = GetFilterProperty();

            strProperty = string.Format("\"{0}\"", strProperty);
            return strProperty;
        }
        public string GetConditionString()
        {
            return GetFilterCondition();
        }
        public string GetValueString()
        {
            string strValue = GetFilterValue();

            // Quotes inside the value are doubled so they cannot end the quoted literal early.
            // Example: O'Neil becomes 'O''Neil'.
            strValue = strValue.Replace("'", "''");
            strValue = strValue.Replace("\"", "\"\"");

            strValue = string.Format("'{0}'", strValue);
            return strValue;
        }

        public abstract string GetFilterCondition();
        public abstract string GetFilterValue();
        public virtual string GetFilterProperty()
        {
            // Only the first spec is used. With none, null is returned, and string.Format turns it
            // into an empty property name between the double quotes.
            var spec = _prop.EnumPropertySpec().FirstOrDefault();
            if(null == spec)
                return null;
            return spec.PropertySpec;
        }
        public override string GetFilterStringDASL()
        {
            string strProperty = GetPropertyString();
            string strCondition = GetConditionString();
            string strValue = GetValueString();

            return string.Format("{0} {1} {2}", strProperty, strCondition, strValue);
        }
    }
}
