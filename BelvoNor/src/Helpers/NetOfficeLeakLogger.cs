/*
 * A disposable scope marker taking a debug name, whose constructor, Dispose and Close do nothing.
 */
using System;
using Vallenex.Core;

namespace BelvoNor.Helpers
{
  public class NetOfficeLeakLogger : IDisposable
  {
    public NetOfficeLeakLogger(string debugName, int expectedDifference = 0)
    {
    }

    public void Dispose()
    {
    }
    public void Close()
    {
      Dispose();
    }
  }
}
