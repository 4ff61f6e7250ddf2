/*
 * Static helpers over NetOffice Outlook folders. They locate the active folder, find children by
 * case-insensitive name, create nested paths, delete whole trees, set icons, remove views and
 * compare folders by EntryID. Lookups return new Folder wrappers that the caller owns, and most of
 * them return null rather than throw when an input is missing. Exists disposes the wrapper it
 * finds, while BuildFolderPath and GetDefaultView hand theirs back.
 */
using BelvoNor.Helpers;
using NetOffice.OutlookApi;
using Bratatra.Framework.Core.Log.Interface;
using System;
using System.Drawing;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;

namespace BelvoNor.Oom
{
    public class OomFolderHelper
    {
        public static Folder GetActiveFolder(Application app)
        {
            var e = OomExplorerHelper.GetActiveExplorer(app);
            if (e == null) return null;
            return e.CurrentFolder as Folder;
        }

        public static Folder FindChildFolderByName(Folder parent, string name)
        {
            // The cast to NetOffice.COMObject makes the null test use that type's == operator.
            if ((NetOffice.COMObject)parent == null) return null;
            var children = new Folders(parent.Folders);
            return FindFolderByName(children, name);
        }

        public static NetOffice.OutlookApi.Folder FindFolderByName(Folders folders, string name)
        {
            if ((NetOffice.COMObject)folders == null || string.IsNullOrEmpty(name)) return null;

            // COM collections are 1-based, so the loop runs from 1 to Count inclusive. The first
            // ordinal case-insensitive match wins, so "inbox" finds "Inbox".
            for (int i = 1; i <= folders.Count; i++)
            {
                MAPIFolder folder = folders[i];
                if (string.Compare(folder.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return new Folder(folder);
                }
            }
            return null;
        }

        public static bool Exists(Folders folders, string name)
        {
            // The found wrapper is disposed at once; only whether a match existed is kept.
            using (var f = FindFolderByName(folders, name))
            {
                return f != null;
            }
        }

        public static bool Exists(Folder parent, string name)
        {
            using (var f = FindChildFolderByName(parent, name))
            {
                return f != null;
            }
        }

        /// <summary>
        /// Walks relpath one backslash-separated segment at a time, reusing an existing child or
        /// adding a new one, and returns the deepest folder. For "A\B" under Inbox it finds or
        /// creates A, then finds or creates B under A, and returns B.
        /// </summary>
        public static Folder BuildFolderPath(Folder parent, string relpath)
        {
            if (parent == null) return null;
            string[] subfolders = relpath.Split('\\');
            if (subfolders.Length < 1) return null;
            Folder last = parent;
            foreach (string f in subfolders)
            {
                Folder current = FindChildFolderByName(last, f);
                if (current == null)
                {
                    // Passing Type.Missing omits Add's optional folder-type argument.
                    current = new Folder(last.Folders.Add(f, System.Type.Missing));
                }
                last = current;
            }
            return last;
        }

        /// <summary>
        /// Deletes depth-first: all subfolders, then the folder's items, then the folder itself. It
        /// finally disposes the wrapper passed in, so callers must not use it afterwards.
        /// </summary>
        public static void RecursiveDelete(MAPIFolder folder)
        {
            _Folders subfolders = folder.Folders;
            // Indices run from Count down to 1 because each deletion shifts later entries down;
            // counting up would skip every other entry.
            for (int i = subfolders.Count; i >= 1; i--)
            {
                MAPIFolder sub = subfolders[i];
                RecursiveDelete(sub);
            }

            _Items items = folder.Items;
            for (int i = items.Count; i >= 1; i--)
            {
                // Items are read as dynamic so Delete binds late for any item kind. Each item is
                // disposed after deletion if it implements IDisposable.
                dynamic dyn = items[i];
                using (dyn as IDisposable)
                {
                  dyn.Delete();
                }
            }
            folder.Delete();
            folder.Dispose();
        }

        public static void SetCustomIcon(Folder folder, Image img)
        {
            // If the translated image is not an StdPicture, the as cast gives null and
            // SetCustomIcon receives null.
            var pic = BelvoNor.Helpers.ImageTranslator.Convert(img) as stdole.StdPicture;
            
            folder.SetCustomIcon(pic);
        }

        /// <summary>
        /// Removes the named view from the folder, first switching away from it if it is the
        /// current view. Any exception is swallowed, so a failure stops the work at whatever step
        /// it reached.
        /// </summary>
        public static void DeleteView(Folder folder, string viewname)
        {
            if (folder == null || string.IsNullOrEmpty(viewname)) return;
            using (new NetOfficeLeakLogger("OomFolderHelper.DeleteView", 0))
            {
                try
                {
                    using (var cv = folder.CurrentView)
                    {
                        // The current view is replaced by the folder's first standard view before
                        // removal; if there is none, nothing is applied.
                        if (cv != null && cv.Name == viewname)
                        {
                            LogManager.Log("Selecting another view since we try to delete the current one");
                            using (var vw = GetDefaultView(folder))
                            {
                                if (vw != null)
                                {
                                    vw.Apply();
                                }
                            }
                        }
                    }
                    using (var views = folder.Views)
                    {
                        views.Remove(viewname);

                        // If the lookup by name after Remove yields null, the method returns;
                        // Delete runs only when a view of that name is still found.
                        using (var view = views[viewname] as View)
                        {
                            if (view == null) return;
                            view.Delete();
                        }
                    }
                }
                catch (Exception e)
                {
                    e.NOOP();
                }
            }
        }

        /// <summary>
        /// Returns the first view whose Standard flag is set, scanning from index 1; null when the
        /// folder is null or no view is standard.
        /// </summary>
        public static View GetDefaultView(Folder folder)
        {
            if (folder == null) return null;
            var views = folder.Views;
            for (int i = 1; i <= views.Count; i++)
            {
                var v = views[i];
                if (v.Standard)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// Both folders must be non-null and have EntryIDs that match under a case-sensitive,
        /// culture-sensitive comparison; two nulls compare unequal.
        /// </summary>
        public static bool FolderEquals(Folder folder1, Folder folder2)
        {
            if (folder1 == null || folder2 == null) return false;
            if (string.Compare(folder1.EntryID, folder2.EntryID) != 0) return false;
            return true;
        }
    }
}
