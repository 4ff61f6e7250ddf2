/*
 * A read-only typed view over an IList of ObdelixPanePart. Every member forwards to the wrapped
 * list without copying, so changes to that list show through. After Dispose clears the reference,
 * any member throws NullReferenceException.
 */
using System;
using System.Collections;

namespace FenveRa.Extensions {
  internal sealed class OBDELIXPanePartsCollection : ICollection {
    private IList sourceList;

    // Constructors
    public OBDELIXPanePartsCollection(IList sourceList) {
      this.sourceList = sourceList;
    }
    // Indexer
    public ObdelixPanePart this[int index] {
      get {
        // The cast throws if the source list holds an element that is not an ObdelixPanePart.
        return (ObdelixPanePart)sourceList[index];
      }
    }

    public int IndexOf(ObdelixPanePart panePart) {
      return sourceList.IndexOf(panePart);
    }

    public bool Contains(ObdelixPanePart panePart) {
      return sourceList.Contains(panePart);
    }

    // Implementation of interface ICollection
    public int Count {
      get {
        return sourceList.Count;
      }
    }

    public bool IsSynchronized {
      get {
        return sourceList.IsSynchronized;
      }
    }

    public object SyncRoot {
      get {
        return sourceList.SyncRoot;
      }
    }

    public IEnumerator GetEnumerator() {
      return sourceList.GetEnumerator();
    }

    internal void Dispose() {
      sourceList = null;
    }

    /// <summary>
    /// Bounds and type checks come from the wrapped list's CopyTo.
    /// </summary>
    public void CopyTo(Array array, int index) {
      sourceList.CopyTo(array, index);
    }


  }
}
