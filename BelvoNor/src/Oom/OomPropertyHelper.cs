/*
 * Extension methods that read and write MAPI properties through an Outlook PropertyAccessor, keyed
 * by a MAPIProperty that supplies the property spec string. Each typed TryGetValue calls the
 * object-returning overload, converts the raw value, and reports success as a bool, leaving a
 * default in the out parameter on failure. The SetValue overloads funnel into PrivateSetValue and
 * convert first where needed: dates to UTC, Guids and ZoominStringProperty values to strings,
 * enums to int or their name. GetUserPropertyType maps CLR types to Outlook user-property types.
 */
using System;
using NetOffice.OutlookApi.Enums;
using Vallenex.Business.Mail;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;
using Vallenex.Core.Common.Model;
using NetOffice.OutlookApi;
using Bratatra.Framework.Core.Log.Interface;

namespace BelvoNor.Oom
{
    public static class OomPropertyHelper
    {
        /// <summary>
        /// Returns the raw value or null. A null accessor, a null property, a missing spec and any
        /// thrown exception all end as null, so callers cannot tell an absent property from an
        /// error.
        /// </summary>
        public static object TryGetValue(this PropertyAccessor pa, MAPIProperty prop)
        {
            if (pa == null || prop == null) return null;
            var spec = prop.GetOomPropertyAccessorSpec();
            if (spec == null) return null;
            try
            {
                return pa.GetProperty(spec.PropertySpec);
            }
            catch (System.Runtime.InteropServices.COMException ecom)
            {
                ObjectHelper.NOOP(ecom);
            }
            catch (System.ArgumentException ea)
            {
                ObjectHelper.NOOP(ea);
            }
            catch (Exception e)
            {
                ObjectHelper.NOOP(e);
            }
            return null;
        }

        /// <summary>
        /// Strings pass through, byte arrays are turned into text by the accessor's BinaryToString,
        /// and other types use ToString, so a stored int 5 yields "5".
        /// </summary>
        public static bool TryGetValue(this PropertyAccessor pa, MAPIProperty prop, out string value)
        {
            value = string.Empty;
            var v = TryGetValue(pa, prop);
            if (v == null) return false;
            try
            {
                if (v is string)
                {
                    value = (string)v;
                    return true;
                }
                if (v.GetType() == typeof(byte[]))
                {
                    value = pa.BinaryToString((byte[])v);
                    return true;
                }
                value = v.ToString();
                return true;
            }
            catch (Exception e)
            {
                ObjectHelper.NOOP(e);
            }
            return false;
        }

        /// <summary>
        /// The out value is filled only when the property holds a string array.
        /// </summary>
        public static bool TryGetValue(this PropertyAccessor pa, MAPIProperty prop, out string[] value)
        {
            value = new string[] { };
            var v = TryGetValue(pa, prop);
            if (v == null) return false;
            try
            {
                if (v is string[])
                {
                    value = (string[])v;
                    return true;
                }
                if (v.GetType() == typeof(byte[]))
                {
                    return true;
                }
                return true;
            }
            catch (Exception e)
            {
                ObjectHelper.NOOP(e);
            }
            return false;          
        }

        public static bool TryGetValue(this PropertyAccessor pa, MAPIProperty prop, out bool value)
        {
            value = false;
            var v = TryGetValue(pa, prop);
            if (v == null) return false;
            try
            {
                // Direct unboxing: a stored int or string fails the cast, and the method then
                // returns false.
                value = (bool)v;
            }
            catch (Exception e)
            {
                ObjectHelper.NOOP(e);
                return false;
            }
            return true;
        }
  
        public static bool TryGetValue(this PropertyAccessor pa, MAPIProperty prop, out DateTime value)
        {
            value = DateTime.MinValue;
            var v = TryGetValue(pa, prop);
            if (v == null) return false;
            try
            {
                value = (DateTime)v;
                // The accessor returns times in UTC. Converting to local time mirrors
                // SetValue(DateTime), which converts local time back to UTC before writing.
                value = pa.UTCToLocalTime(value);
            }
            catch (Exception e)
            {
                ObjectHelper.NOOP(e);
                return false;
            }
            return true;
        }
        
        public static bool TryGetValue(this PropertyAccessor pa, MAPIProperty prop, out byte[] value)
        {
            value = new byte[] { };
            var v = TryGetValue(pa, prop);
            if (v == null) return false;
            try
            {
                // Succeeds only for binary properties; any other stored type fails the cast.
                value = (byte[])v;
            }
            catch (Exception e)
            {
                ObjectHelper.NOOP(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads through the string overload, so a binary property is parsed as its BinaryToString
        /// text. Guid.TryParse accepts the hyphenated form that SetValue(Guid) writes.
        /// </summary>
        public static bool TryGetValue(this PropertyAccessor pa, MAPIProperty prop, out Guid value)
        {
            value = Guid.Empty;
            string s;
            if (!TryGetValue(pa, prop, out s))
            {
                return false;
            }
            return Guid.TryParse(s, out value);
        }

        /// <summary>
        /// Loads into the caller's instance rather than creating one; the result is whatever
        /// LoadFromString reports.
        /// </summary>
        public static bool TryGetValue(this PropertyAccessor pa, MAPIProperty prop, ZoominStringProperty value)
        {
            if (value == null) return false;
            string s;
            if (!TryGetValue(pa, prop, out s))
            {
                return false;
            }
            return value.LoadFromString(s);
        }

        public static bool TryGetValue<TEnum>(this PropertyAccessor pa, MAPIProperty prop, out TEnum value)
            where TEnum : struct
        {
            value = (TEnum)TypeHelper.DefaultValue(typeof(TEnum));
            // The struct constraint also admits non-enum types such as int, so this runtime check
            // rejects them and logs an error.
            if (!TypeHelper.IsEnum(typeof(TEnum)))
            {
                LogManager.Log(LogSeverityType.Error, "Attempting to read mapi property {0} of type {1} as enum", prop.Name, typeof(TEnum));
                return false;
            }
            var val = TryGetValue(pa, prop);
            if (val == null) return false;
            // EnumHelper.TryConvert receives the raw value, so both numeric and other stored forms
            // are left to that helper to interpret.
            return EnumHelper.TryConvert(val, out value);
        }

        public static bool TryGetValue(this PropertyAccessor pa, MAPIProperty prop, out int value)
        {
            value = 0;
            var v = TryGetValue(pa, prop);
            if (v == null) return false;
            try
            {
                // Unboxing needs an exact boxed int; a long or short value fails and returns
                // false.
                value = (int)v;
            }
            catch (Exception e)
            {
                ObjectHelper.NOOP(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike the other members this is not an extension method. It returns true only when
        /// DeleteProperty completes; a missing spec or any exception gives false.
        /// </summary>
        public static bool DeleteValue(PropertyAccessor pa, MAPIProperty prop)
        {
            var spec = prop.GetOomPropertyAccessorSpec();
            if (spec == null) return false;
            try
            {
                pa.DeleteProperty(spec.PropertySpec);
                return true;
            }
            catch(System.Runtime.InteropServices.COMException ecom)
            {
                ObjectHelper.NOOP(ecom);
            }
            catch(Exception e)
            {
                ObjectHelper.NOOP(e);
            }
            return false;
        }

        /// <summary>
        /// Shared writer for every SetValue overload. Null inputs or a missing spec return false
        /// before any COM call, and any exception from SetProperty is swallowed and reported as
        /// false.
        /// </summary>
        private static bool PrivateSetValue(PropertyAccessor pa, MAPIProperty prop, object value)
        {
            if (pa == null || prop == null || value == null) return false;
            var spec = prop.GetOomPropertyAccessorSpec();
            if (spec == null) return false;
            try
            {
                pa.SetProperty(spec.PropertySpec, value);
                return true;
            }
            catch (System.Runtime.InteropServices.COMException ecom)
            {
                ObjectHelper.NOOP(ecom);
            }
            catch (System.ArgumentException ea)
            {
                ObjectHelper.NOOP(ea);
            }
            catch (Exception e)
            {
                ObjectHelper.NOOP(e);
            }
            return false;
        }

        public static bool SetValue(this PropertyAccessor pa, MAPIProperty prop, string value)
        {
            return PrivateSetValue(pa, prop, value);
        }

        public static bool SetValue(this PropertyAccessor pa, MAPIProperty prop, bool value)
        {
            return PrivateSetValue(pa, prop, value);
        }

        public static bool SetValue(this PropertyAccessor pa, MAPIProperty prop, DateTime value)
        {
            // Converting to UTC here lets TryGetValue(DateTime) restore the original local time on
            // reading.
            value = pa.LocalTimeToUTC(value);
            return PrivateSetValue(pa, prop, value);
        }

        public static bool SetValue(this PropertyAccessor pa, MAPIProperty prop,Guid value)
        {
            // Stored as text in Guid's default hyphenated format, matching what TryGetValue(Guid)
            // parses.
            string s = value.ToString();
            return SetValue(pa, prop, s);
        }

        public static bool SetValue(this PropertyAccessor pa, MAPIProperty prop, ZoominStringProperty value)
        {
            if (value == null) return false;
            string s = value.SaveToString();
            return SetValue(pa, prop, s);
        }

        public static bool SetValue(this PropertyAccessor pa, MAPIProperty prop, int value)
        {
            return PrivateSetValue(pa, prop, value);
        }

        /// <summary>
        /// With asstring the member name is stored, otherwise its integer value; a member Red = 2
        /// is written as "Red" or as 2. Convert.ToInt32 throws OverflowException for underlying
        /// values outside the int range.
        /// </summary>
        public static bool SetValue<TEnum>(this PropertyAccessor pa, MAPIProperty prop, TEnum value, bool asstring = false)
            where TEnum : struct
        {
            if (asstring)
            {
                return SetValue(pa, prop, value.ToString());
            }
            int i = Convert.ToInt32(value);
            return SetValue(pa, prop, i);
        }

        /// <summary>
        /// int, long and short all map to olInteger, and float and double to olNumber. Guid maps to
        /// olText because SetValue(Guid) stores text. A null type throws ArgumentNullException, and
        /// any other type, including byte[] and enums, throws NotImplementedException.
        /// </summary>
        public static OlUserPropertyType GetUserPropertyType(Type type)
        {
            if (type == null) throw new ArgumentNullException("Type connot be null");
            if (type == typeof(string))
            {
                return OlUserPropertyType.olText;
            }
            else if (type == typeof(bool))
            {
                return OlUserPropertyType.olYesNo;
            }
            else if (type == typeof(long))
            {
                return OlUserPropertyType.olInteger;
            }
            else if (type == typeof(int))
            {
                return OlUserPropertyType.olInteger;
            }
            else if (type == typeof(short))
            {
                return OlUserPropertyType.olInteger;
            }
            else if (type == typeof(float))
            {
                return OlUserPropertyType.olNumber;
            }
            else if (type == typeof(double))
            {
                return OlUserPropertyType.olNumber;
            }
            else if (type == typeof(DateTime))
            {
                return OlUserPropertyType.olDateTime;
            }
            else if (type == typeof(Guid))
            {
                return OlUserPropertyType.olText;
            }
            throw new NotImplementedException("Type not supported");
        }
    }
}
