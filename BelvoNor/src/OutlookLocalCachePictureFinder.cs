using System;
using System.IO;
using System.Windows.Media.Imaging;
using Vallenex.Business.Contact.Social;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;

/// <summary>
/// Image Cache Finder, uses our own disk caching strategy rather than IE's.
/// </summary>
public class OutlookLocalCachePictureFinder : LocalCachePictureFinder
{
	public OutlookLocalCachePictureFinder()
	{
		// PNG files retain the best image quality at a smaller size than even JPG files, requires the most technical knowledge [still wins over BMPs by far]
		this.LocalFileExtension = ".png";
	}

	// ---------------------------------------------
	// Save to disk helpers                         
	// ---------------------------------------------
	private static void SaveToDisk(BitmapSource uiImg, string fullPath)
	{
		if (uiImg.IsDownloading)
		{
			// Still downloading: the handler waits for completion and saves then; the image's
			// event subscriptions keep it reachable.
			new BitmapDownloadHandler(uiImg, fullPath);
		}
		else
		{
			try
			{
				// PNG
				BitmapEncoder encoder = new PngBitmapEncoder();
			
				encoder.Frames.Add(BitmapFrame.Create(uiImg));
				// FileMode.Create overwrites any earlier cached picture at this path.
				using (FileStream fileStream = new FileStream(fullPath, FileMode.Create))
				{
					encoder.Save(fileStream);
					fileStream.Flush();
				}
			}
			catch (Exception e)
			{
				ObjectHelper.NOOP(e);
				// if it bombs out, delete the file if possible
				var finfo = new FileInfo(fullPath);
				// A failed encode may leave a partial file, so remove it; delete errors are
				// ignored.
				try { if (finfo.Exists) finfo.Delete(); } catch (Exception) { }
			}
		}
	}

	// deep copies BitmapSource and saves it to disk at specified location.
	protected override void SaveImageToCache(object img, string fullPath)
	{
		var uiImg = img as BitmapSource;
		// Non-bitmap or null input is simply not cached.
		if (uiImg != null) SaveToDisk(uiImg, fullPath);
	}

	/// <summary>
	/// Simple class to help handle downloading of the image before we save it to disk.
	/// </summary>
	private class BitmapDownloadHandler
	{
		private BitmapSource src;
		private String savePath;

		public BitmapDownloadHandler(BitmapSource img, string fullPath)
		{
			src = img;
			savePath = fullPath;
			Connect();
		}

		private void Connect()
		{
			src.DownloadFailed += OnFailed;
			src.DecodeFailed += OnFailed;
			src.DownloadCompleted += OnDownloaded;
		}

		private void OnDownloaded(object sender, EventArgs e)
		{
			// Unsubscribe before saving so no later event triggers another save.
			Disconnect();
			OutlookLocalCachePictureFinder.SaveToDisk(src, savePath);
		}

		private void OnFailed(object sender, System.Windows.Media.ExceptionEventArgs e)
		{
			// A failed download or decode writes nothing.
			Disconnect();
		}

		private void Disconnect()
		{
			src.DownloadFailed -= OnFailed;
			src.DecodeFailed -= OnFailed;
			src.DownloadCompleted -= OnDownloaded;
		}
	};
	
}
