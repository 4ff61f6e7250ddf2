/*
 * Turns integers, strings and arbitrary objects into enum values. The generic methods fall back to
 * a default or false, and the Type-based methods return a boxed value or null. Parse and
 * conversion errors are caught and mapped to those results, except in the int loop of
 * FromValue<TEnum>.
 */
using System;
using Bratatra.Core.Helper;

namespace Vallenex.Core.Common.Helper
{
    public class EnumHelper
    {
        /// <summary>
        /// Returns defval for any value that is not a declared member. Enum.IsDefined throws when
        /// the int does not match the enum's underlying type, for example a byte-based enum, and
        /// that also ends in defval.
        /// </summary>
        public static TEnum FromValue2<TEnum>(int value, TEnum defval) where TEnum : struct
        {
            try
            {
                if (!System.Enum.IsDefined(typeof(TEnum), value))
                    return defval;

                return (TEnum)Enum.ToObject(typeof(TEnum), value);
            }
            catch (Exception ex)
            {
                ObjectHelper.NOOP(ex);

                return defval;
            }
        }

        /// <summary>
        /// Returns the first member whose value equals value, or defval otherwise; with members 1
        /// and 2, a value of 3 gives defval. Unboxing each member to int requires int as the
        /// underlying type; any other underlying type throws here without being caught.
        /// </summary>
        public static TEnum FromValue<TEnum>(int value, TEnum defval) where TEnum : struct
        {
            foreach (var item in System.Enum.GetValues(typeof(TEnum)))
            {
                if ((int)item == value)
                    return (TEnum)item;
            }

            return defval;
        }

        public static TEnum FromString<TEnum>(string value, TEnum defval) where TEnum : struct
        {
            if (string.IsNullOrEmpty(value))
                return defval;

            TEnum parsed;
            // Enum.TryParse is case-sensitive here and accepts numeric text, so "42" parses even
            // when no member has that value.
            if (!System.Enum.TryParse<TEnum>(value, out parsed))
                return defval;

            return parsed;
        }

        public static object FromValue(Type type, string value, bool ignorecase)
        {
            if (type == null || !type.IsEnum)
                return null;

            try
            {
                // Enum.Parse throws on a null, empty or unknown name, which returns null.
                return System.Enum.Parse(type, value, ignorecase);
            }
            catch (Exception ex)
            {
                /*NOOP*/
                ObjectHelper.NOOP(ex);
                return null;
            }
        }

        public static object FromValue(Type type, int value)
        {
            if (type == null || !type.IsEnum)
                return null;

            try
            {
                // Does not check that the value is defined; 99 gives an enum instance holding 99.
                return System.Enum.ToObject(type, value);
            }
            catch (Exception ex)
            {
                /*NOOP*/
                ObjectHelper.NOOP(ex);
                return null;
            }
        }

        public static object FromValue(Type type, object value)
        {
            if (type == null || !type.IsEnum)
                return null;

            try
            {
                // The value must be integral or an enum. Strings and other types throw and yield
                // null, which sends ConvertionHelper on to its converter steps.
                return System.Enum.ToObject(type, value);
            }
            catch (Exception ex)
            {
                /*NOOP*/
                ObjectHelper.NOOP(ex);
                return null;
            }
        }

        public static bool TryConvert<TEnum>(object objval, out TEnum value) where TEnum : struct
        {
            value = (TEnum)TypeHelper.DefaultValue(typeof(TEnum));

            if(objval == null)
                return false;

            // The struct constraint also admits non-enum types such as int, so this check comes
            // before ToObject.
            if (!TypeHelper.IsEnum(typeof(TEnum)))
                return false;

            try
            {
                if (objval.GetType() == typeof(string))
                {
                    // Strings are parsed by name or number; other values go through ToObject with
                    // no check that the member is defined.
                    return Enum.TryParse<TEnum>((string)objval, out value);
                }
                else
                {
                    value = (TEnum)Enum.ToObject(typeof(TEnum), objval);
                    return true;
                }               
            }
            catch (Exception ex)
            {
                /*NOOP*/
                ObjectHelper.NOOP(ex);
                return false;
            }
        }
    }
}
