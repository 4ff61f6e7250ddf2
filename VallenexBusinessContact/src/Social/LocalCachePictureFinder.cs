/*
 * Keeps downloaded pictures as files under the local application data folder, one file per contact
 * named from the company name or mail address, and serves them back as a picture finder. A file
 * older than seven days by creation time is deleted on lookup instead of being returned.
 * Subclasses decide how an image object is written, and the last constructed instance is published
 * in the static Instance field.
 */
using System;
using System.IO;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Business.Mail;
using Vallenex.Core;

namespace Vallenex.Business.Contact.Social 
{
    public abstract class LocalCachePictureFinder : IPictureFinder
    {
        public static LocalCachePictureFinder Instance;
        private DirectoryInfo _directory;
        protected LocalCachePictureFinder()
        {
            // Each new subclass instance replaces the previous one here.
            Instance = this;
            LocalFileExtension = ".png";
        }

        public void AddToCache(BasicContact request,PictureInfo info,object img)
        {
            // Pictures that came from this cache are not written back, and an existing file is
            // never overwritten, so a cached file is only replaced after it expires and is
            // deleted.
            if (info.Finder != PictureFinderType.LocalCache && img!=null)
            {
                string path = GetFullPath(request);
                FileInfo fi = new FileInfo(path);
                if (!fi.Exists)
                {
                    SaveImageToCache(img,path);
                }
            }
            
        }

        protected abstract void SaveImageToCache(object img, string fullpath);

        public DirectoryInfo CacheDirectory {
            get
            {
                if (_directory == null)
                {
                    string appdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    appdata = Path.Combine(appdata, "Vallenex");
                    appdata = Path.Combine(appdata, "PictureFinderCache");
                    try
                    {
                        // If Create fails, the DirectoryInfo is kept anyway, so later reads skip
                        // creation and IsCacheDirectoryAvailable reports false.
                        _directory=new DirectoryInfo(appdata);
                        _directory.Create();
                    }
                    catch (Exception ex)
                    {
                        LogManager.This.PostLog(this, null, LogSeverityType.Major, "Unable to create the attachment cache directory", ex);
                    }
                }
                return _directory;
            }
        }

        public bool IsCacheDirectoryAvailable {
            get {
                return CacheDirectory.Exists;
            }
        }

        protected string LocalFileExtension { get; set; }

        private string GetFileName(BasicContact request)
        {
            if (request.IsCompany)
            {
                return ToFileName(request.CompanyName + LocalFileExtension);
            }
            return ToFileName(request.Address.Address + LocalFileExtension);
        }

        private static string ToFileName(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = name.ToCharArray();
            // Each character that is invalid in a file name becomes '_', e.g. company "A/B" gives
            // "A_B.png" with the default extension.
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }
        protected string GetFullPath(BasicContact request)
        {
            return Path.Combine(CacheDirectory.FullName, GetFileName(request));
        }

        public PictureInfo GetPictureInfo(BasicContact request) 
        {
            return LoadPictureInfo(GetFullPath(request), PictureFinderType.LocalCache);
        }

        public static PictureInfo LoadPictureInfo(string fullPath,PictureFinderType finderType)
        {
            PictureInfo result = null;
            FileInfo fi = new FileInfo(fullPath);
            if (fi.Exists)
            {
                // For example, a file created eight days ago is deleted and null is returned,
                // after which AddToCache can write it again.
                if (fi.CreationTime < DateTime.Now.AddDays(-7))
                {
                    fi.Delete();
                }
                else
                {
                    try
                    {
                        using (FileStream fs = fi.OpenRead())
                        {
                            byte[] buffer = new byte[fs.Length];
                            // The whole file is read into one buffer; read errors fall into the
                            // empty catch and give null.
                            fs.Read(buffer, 0, (int)fs.Length);
                            result = new PictureInfo(finderType, buffer);
                            fs.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return result;

        }
    }
}
