/*
 * Converts an object to a requested runtime type by trying strategies in a fixed order and
 * stopping at the first that succeeds: direct assignment, enum conversion through EnumHelper, the
 * source's TypeConverter, the target's TypeConverter, then IConvertible. A failed attempt is
 * swallowed so the next strategy runs. Whenever false is returned after a non-null type, result
 * holds that type's default. The generic overload follows the same path and casts the outcome.
 */
using System;
using Bratatra.Core.Helper;
using System.Linq;
using System.ComponentModel;

namespace Vallenex.Core.Common.Helper
{
    public static class ConvertionHelper
    {
        public static bool TryConvert(object from, Type totype, out object result)
        {
            ///---- INIT ----///

            result = null;

            if (totype == null)
                return false; //can't get there...
            else
                result = TypeHelper.DefaultValue(totype);

            if (from == null)
            {
                // Null converts only to reference types and Nullable<T>; for int this returns
                // false with result 0.
                if (!TypeHelper.IsNullable(totype))
                    return false;

                return true;
            }

            ///---- SAME TYPE ? ----///

            if (totype.IsAssignableFrom(from.GetType()))
            {
                result = from;
                return true;
            }

            ///---- ENUM ? ----///

            if (totype.IsEnum)
            {
                // Only integral values succeed here. A string throws inside EnumHelper, comes back
                // as null and falls through to the converter steps.
                var enumval = EnumHelper.FromValue(totype, from);

                if (enumval != null)
                {
                    result = enumval;
                    return true;
                }
            }

            ///---- CONVERT FROM ----///

            TypeConverter fromconv = TypeDescriptor.GetConverter(from);
            if (fromconv.CanConvertTo(totype))
            {
                try
                {
                    // For example, int 5 to string: Int32's converter can convert to string and
                    // yields "5".
                    result = fromconv.ConvertTo(from, totype);
                    return true;
                }
                catch (Exception ex)
                {
                    ObjectHelper.NOOP(ex);
                    /*NOOP*/
                }
            }

            ///---- CONVERT TO ----///

            TypeConverter toconv = TypeDescriptor.GetConverter(totype);
            if (toconv.CanConvertFrom(from.GetType()))
            {
                try
                {
                    result = toconv.ConvertFrom(from);
                    return true;
                }
                catch (Exception ex)
                {
                    ObjectHelper.NOOP(ex);
                    /*NOOP*/
                }
            }

            ///---- CONVERT USING IConvertible ----///

            var fromval = from as IConvertible;
            if (fromval != null)
            {
                try
                {
                    // Last resort; ChangeType throws on an unsupported pair, and that ends in
                    // false.
                    result = Convert.ChangeType(fromval, totype);
                    return true;
                }
                catch (Exception ex)
                {
                    ObjectHelper.NOOP(ex);
                    /*NOOP*/
                }
            }

            ///---- NTH ----///

            return false;
        }

        public static bool TryConvert<TTo>(object from, out TTo result)
        {
            result = default(TTo);
            object cresult = null;

            if (!TryConvert(from, typeof(TTo), out cresult))
                return false;

            result = (TTo)cresult;
            return true;
        }
    }
}
