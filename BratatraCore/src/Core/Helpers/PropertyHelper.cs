/*
 * Turns a lambda such as () => this.Count into the member name "Count", then compares that name
 * with property-change arguments or raises PropertyChanged with it, so callers avoid hand-typed
 * property strings. Name does the expression inspection, and every IsProperty overload and both
 * raise methods go through it, treating a null or empty name as no match or no event.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Bratatra.Core.Helpers {

    /// <summary>
    /// http://caliburnmicro.codeplex.com/SourceControl/changeset/view/100726#233487
    /// http://www.silverlightshow.net/items/WPF-and-Silverlight-Data-Binding.aspx
    /// </summary>
    public static class PropertyHelper {


        /// <summary>
        /// The lambda body must be a member access, optionally wrapped in a conversion; any other
        /// body shape fails the cast.
        /// </summary>
        public static string Name(Expression<Func<object>> propexp) {

            if (propexp == null)
                return null;

            LambdaExpression expression = propexp;
            MemberExpression memberExpression;

            // A value-type member is boxed to object, so the body is a Convert node: for () =>
            // this.Count its operand is the member access, giving "Count".
            if (expression.Body is UnaryExpression) {
                UnaryExpression unaryExpression = (UnaryExpression)expression.Body;
                memberExpression = (MemberExpression)unaryExpression.Operand;
            }
            else {
                memberExpression = (MemberExpression)expression.Body;
            }

            if (memberExpression == null)
                return null;

            if (memberExpression.Member == null)
                return null;

            return memberExpression.Member.Name;
        }

        public static bool IsProperty(string name, Expression<Func<object>> propexp) {

            if (string.IsNullOrEmpty(name))
                return false;

            string myname = Name(propexp);

            if (string.IsNullOrEmpty(myname))
                return false;

            // string.Equals here is ordinal and case-sensitive, so "count" does not match "Count".
            return name.Equals(myname);
        }

        public static bool IsProperty(PropertyChangedEventArgs args, Expression<Func<object>> propexp) {
            return args == null ? false : IsProperty(args.PropertyName, propexp);
        }

        public static bool IsProperty(CollectionItemPropertyChangedEventArgs args, Expression<Func<object>> propexp) {
            return args == null ? false : IsProperty(args.PropertyName, propexp);
        }

        /// <summary>
        /// Returns true whenever a name was found, even if no handler is subscribed; false means
        /// the expression gave no name and nothing was raised.
        /// </summary>
        public static bool RaisePropertyChanged(PropertyChangedEventHandler PropertyChanged, object sender, Expression<Func<object>> propexp) {

            var propname = Name(propexp);

            if (string.IsNullOrEmpty(propname))
                return false;

            // Raise the event
            if (PropertyChanged != null)
                PropertyChanged(sender, new PropertyChangedEventArgs(propname));

            return true;
        }

        /// <summary>
        /// As an extension on the delegate type it can be called on a null handler field; it then
        /// returns true without raising anything.
        /// </summary>
        public static bool Raise(this PropertyChangedEventHandler handler, object sender, Expression<Func<object>> propexp) {
            return RaisePropertyChanged(handler, sender, propexp);
        }
    }
}
