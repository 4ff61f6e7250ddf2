/*
 * Wraps System.Xaml's XamlServices so that loading and saving XAML object graphs report failure as
 * a null result or a false return. Null or missing inputs and exceptions thrown by XamlServices
 * both end up that way. The path and resource Load overloads narrow down to the FileInfo or Stream
 * forms, and every load runs through LoadInternal. Each Save overload catches its own exceptions,
 * and the file save creates the target folder first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xaml;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;

namespace BelvoNor.Helpers
{
    public static class XamlHelper
    {
        #region Load
        public static object Load(Stream stream)
        {
            if (stream == null)
                return null;
            // The lambda defers the call so that parse errors from the stream are raised inside
            // LoadInternal's try block.
            return LoadInternal(() => XamlServices.Load(stream));
        }
        public static object Load(FileInfo fi)
        {
            // A missing file returns null before XamlServices runs, so only parse or access
            // failures reach LoadInternal.
            if (fi == null || !fi.Exists)
                return null;
            return LoadInternal(() => XamlServices.Load(fi.FullName));
        }
        public static object Load(string pathname)
        {
            return Load(new FileInfo(pathname));
        }
        public static object LoadFromString(string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;
            return LoadInternal(() => XamlServices.Parse(str));
        }
        public static object Load(Assembly assm, string name)
        {
            if (assm == null)
                return null;
            var stream = assm.GetManifestResourceStream(name);
            if (stream == null)
                return null;
            return Load(stream);
        }
        public static T Load<T>(FileInfo fi)
        {
            var obj = Load(fi);
            if (obj == null)
                return default(T);
            // A type mismatch yields default(T) instead of an InvalidCastException; for example,
            // if the file's root object is a string and T is Uri, the result is null.
            if (!typeof(T).IsAssignableFrom(obj.GetType()))
                return default(T);
            return (T)obj;
        }
        static object LoadInternal(Func<object> func)
        {
            try
            {
                return func.Invoke();
            }
            catch (Exception ex)
            {
                // The exception goes only to the console, so callers get a null that looks the
                // same as the null returned for empty input.
                Console.WriteLine(ex);
                return null;
            }
        }
        #endregion
        #region Save
        public static bool Save(object obj, TextWriter writer)
        {
            if (obj == null || writer == null)
                return false;
            try
            {
                XamlServices.Save(writer, obj);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }
        /// <summary>
        /// make sure to close the stream
        /// </summary>
        public static bool Save(object obj, Stream stream)
        {
            // Only the stream is checked here; a null obj is passed on, and any exception that
            // follows is caught and returned as false.
            if (stream == null)
                return false;
            try
            {
                XamlServices.Save(stream, obj);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }
        public static bool Save(object obj, FileInfo fi)
        {
            if (obj == null || fi == null)
                return false;
            // attempt to create folder
            try
            {
                // If the folder cannot be created, the method returns false before any write is
                // attempted.
                Directory.CreateDirectory(fi.DirectoryName);
            }
            catch (Exception ex)
            {
                ObjectHelper.NOOP(ex);
                return false;
            }
            // save file
            try
            {
                XamlServices.Save(fi.FullName, obj);
                return true;
            }
            catch (Exception ex)
            {
                ObjectHelper.NOOP(ex);
                return false;
            }
        }
        public static bool Save(object obj, string pathname)
        {
            return Save(obj, new FileInfo(pathname));
        }
        public static bool SaveToString(object obj, out string str)
        {
            // An out parameter must be assigned on every path, including the early false return,
            // so it is set to null first.
            str = null;
            if (obj == null)
                return false;
            try
            {
                str = XamlServices.Save(obj);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }
        #endregion
    }
}
