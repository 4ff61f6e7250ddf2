/*
 * Reflection helpers that answer questions about a Type, create instances and compute default
 * values. Most of them treat a null Type as a false answer or a null result instead of throwing.
 * IsNullable builds on IsReference, and IsInstanciable combines IsInterface and IsAbstract. The
 * creation methods wrap Activator.CreateInstance and turn any failure into null or default(T).
 */
using System;
using Bratatra.Core.Helper;
using System.Collections.Generic;
using System.Reflection;

namespace Vallenex.Core.Common.Helper
{
    public static class TypeHelper
    {
        public static bool HasDefaultCtor(Type type)
        {
            return type != null && type.GetConstructor(Type.EmptyTypes) != null;
        }

        public static bool IsEnum(Type type)
        {
            return type != null && type.IsEnum;
        }

        public static bool IsClass(Type type)
        {
            return type != null && type.IsClass;
        }

        public static bool IsValue(Type type)
        {
            return type != null && type.IsValueType;
        }

        public static bool IsReference(Type type)
        {
            return type != null && !type.IsValueType;
        }

        public static bool IsInterface(Type type)
        {
            return type != null && type.IsInterface;
        }

        public static bool IsAbstract(Type type)
        {
            return type != null && type.IsAbstract;
        }

        /// <summary>
        /// Rejects only interfaces and abstract types. A null type, or a type with no public
        /// constructor, still returns true.
        /// </summary>
        public static bool IsInstanciable(Type type)
        {
            if (IsInterface(type))
                return false;

            if (IsAbstract(type))
                return false;

            return true;
        }

        public static bool IsKindOf(Type type, Type kindof)
        {
            if (type == null || kindof == null)
                return false;

            if (!kindof.IsAssignableFrom(type))
                return false;

            return true;
        }

        /// <summary>
        /// For example, string and int? give true, while int or a user struct gives false.
        /// </summary>
        public static bool IsNullable(Type type)
        {
            if (type == null)
                return false;

            if (IsReference(type))
                return true;

            if (!type.IsGenericType)
                return false;

            if (type.GetGenericTypeDefinition() == typeof(Nullable<>))
                return true;

            return false;
        }

        public static object CreateObject(Type type, params object[] args)
        {
            if (type == null)
                return null;

            try
            {
                return Activator.CreateInstance(type, args);
            }
            catch (Exception ex)
            {
                /*NOOP*/
                ObjectHelper.NOOP(ex);
                return null;
            }
        }

        public static T CreateObject<T>(Type type, params object[] args)
        {
            // Rejects a type not assignable to T before creating anything, so a mismatch returns
            // default(T) without running a constructor.
            if (type == null || !typeof(T).IsAssignableFrom(type))
                return default(T);

            try
            {
                return (T)Activator.CreateInstance(type, args);
            }
            catch (Exception ex)
            {
                /*NOOP*/
                ObjectHelper.NOOP(ex);
            }

            return default(T);
        }

        public static T CreateObject<T>(params object[] args)
        {
            // An abstract T or an interface makes Activator throw, and that returns default(T).
            return CreateObject<T>(typeof(T), args);
        }

        public static List<Type> GetHiearchy(Type type, Type stoptype)
        {
            if (type == null)
                return null;

            List<Type> hierarchy = new List<Type>();

            // Walks BaseType upward and inserts each type at the front, so the list runs from the
            // root. For C : B : A with stoptype B the result is [B, C]; with no stoptype it is
            // [Object, A, B, C].
            for (Type ctype = type; ctype != null; ctype = ctype.BaseType)
            {
                hierarchy.Insert(0, ctype);

                if ((stoptype != null) && (ctype == stoptype))
                    return hierarchy;
            }

            // A stoptype that never appeared in the chain yields null rather than the full list.
            if (stoptype != null)
                return null;

            return hierarchy;
        }

        public static object DefaultValue(Type type)
        {
            if (type == null)
                return null;

            if (!type.IsValueType)
                return null;

            // Yields a zeroed instance, boxed, such as 0 for int; for Nullable<T> this is null.
            return Activator.CreateInstance(type);
        }

        public static bool IsAssignableFrom(Type trgt, object value)
        {
            if (trgt == null)
                return false;

            if (value == null)
                return IsNullable(trgt);

            // Compares only the runtime type, with no numeric widening, so a boxed int is not
            // assignable to long.
            return trgt.IsAssignableFrom(value.GetType());
        }
    }
}
