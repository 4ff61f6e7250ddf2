/*
 * Reads the end of a file up to a requested size. It is used for showing the most recent part of a
 * log.
 */
using System;
using System.IO;

namespace QuadaNia.Core
{
  public static class FileUtil
  {

    /// <summary>
    /// Returns null when the file does not exist, rather than throwing.
    /// </summary>
    public static string ReadTail(string pFileName, long pMaxTailSize)
    {
      string logTail = null;

      if (string.IsNullOrEmpty(pFileName)) {
        throw new ArgumentException("Invalid file name", "pFilename");
      }
      if (pMaxTailSize < 0) {
        throw new ArgumentException("Invalid tail size", "pMaxTailSize");
      }

      long length = 0;
      if (File.Exists(pFileName)) {
        FileInfo fileInfo = new FileInfo(pFileName);
        // Caps the read at the file size; for example, a 1,000-byte file with pMaxTailSize 256
        // seeks 256 bytes back from the end, and a 100-byte file returns the whole file.
        length = Math.Min(pMaxTailSize, fileInfo.Length);

        using (StreamReader streamReader = new StreamReader(pFileName)) {
          // The offset is counted in bytes of the underlying stream, not characters, and a size of
          // zero yields an empty string.
          streamReader.BaseStream.Seek(-length, SeekOrigin.End);
          logTail = streamReader.ReadToEnd();
        }
      }
      return logTail;
    }
  }
}
