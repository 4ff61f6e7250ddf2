using System;
using NetOffice.OutlookApi;
using Vallenex.Business.Mail;

namespace BelvoNor.Oom
{
    /// <summary>
    /// Wraps one Outlook folder. Its Items and Folders collections are created once and kept, so
    /// the item and folder events hooked on them stay attached.
    /// </summary>
    public class OomFolder : OomObjectWrapper<Folder>
    {
        protected Folders _folders;
        private Items _items;

        public OomFolder(OomObject parent, Folder folder)
            : base(parent, folder)
        {
        }

        public Folder Folder
        {
            get { return WrappedObject; }
        }

        public Folders Folders
        {
            get { return _folders ?? (_folders = new Folders(Folder.Folders)); }
        }

        public Items Items
        {
            get { return _items ?? (_items = new Items(Folder.Items)); }
        }

        public string EntryID
        {
            get { return Folder.EntryID; }
        }

        public string Pathname
        {
            get { return Folder.FolderPath; }
        }

        /// <summary>
        /// The folder path as shown in the log.
        /// </summary>
        public string DebugPath
        {
            get { return Pathname; }
        }

        /// <summary>
        /// Adds the property to the folder's user-defined fields, once, so that views and filters
        /// on this folder can use it.
        /// </summary>
        public void RegisterFolderProperty(MAPIProperty prop)
        {
            var spec = prop.GetPropertySpec<MAPIStringPropertySpec>();
            string name = spec != null ? spec.Name : prop.Name;
            Type type = prop.StoreType.IsEnum ? Enum.GetUnderlyingType(prop.StoreType) : prop.StoreType;

            var properties = Folder.UserDefinedProperties;
            if (properties.Find(name) == null)
                properties.Add(name, OomPropertyHelper.GetUserPropertyType(type));
        }
    }
}
