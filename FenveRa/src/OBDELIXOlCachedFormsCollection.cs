using System;
using System.Collections;
using System.Collections.Generic;

namespace FenveRa
{
    /// <summary>A custom forms collection type. This type defines a collection of forms.</summary>
    internal sealed class OBDELIXOlCachedFormsCollection : CollectionBase
    {
        #region Fields
        private bool disposed = false;
        #endregion

        #region Public Indexers
        public OBDELIXOlCachedFormsCollection()
        {
        }
        #endregion

        /// <summary>
        /// Safe to call more than once; the flag makes later calls do nothing, and Clear disposes
        /// every cached form.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                // Empty the list - all controls will be disposed.
                Clear();

                disposed = true;

                // Take this object off the finalization queue and prevent
                // finalization code for this object from executing a second time
                GC.SuppressFinalize(this);
            }
        }

        public OBDELIXOlForm this[int index]
        {
            get
            {
                // List is a protected property of CollectionBase.
                // It is a list that stores the actual elements of the collection
                return (OBDELIXOlForm)List[index];
            }
        }

        /// <summary>
        /// A form already in the list is returned unchanged rather than added twice, so every form
        /// sits in the list at most once. Null is returned only if the list reports a negative
        /// index.
        /// </summary>
        public OBDELIXOlForm Add(OBDELIXOlForm control)
        {
            // Check to see if this control is already in the list.  If it is don't add it to the list again.
            // If the Add section does not check for duplicates, it would be possible to add the same control
            // to this custom control collection multiple times.
            if (List.Contains(control)) return control;

            // Add the control to the list since the list does not already contain the control.
            // The method List.Add is implicitly using the Object.Equals method to determine if a value is already in the list.
            // The Add method returns the added items position in the list.
            if (List.Add(control) >= 0) return control;

            // The control could not be added to the list as the index which was returned is less than zero.
            return null;
        }

        /// <summary>
        /// This hides CollectionBase.Clear, so a call through a base-class reference empties the
        /// list without closing or disposing the forms.
        /// </summary>
        public void Clear()
        {
            // Continually remove the first control in the collection until the count
            // reaches zero which indicates the collection is empty.
            while (List.Count > 0)
            {
                // Always taking index 0 avoids skipping entries as the list shifts down after each
                // removal.
                RemoveAt(0);
            }
        }

        /// <summary>
        /// Order matters: inspector forms are told about the close while still intact, then hidden,
        /// then disposed. The entry leaves the list last, so this[index] stays valid for every
        /// step.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (this[index].IsInspectorForm) this[index].RaiseOBDELIXBeforeInspectorSubpaneClose();
            if (this[index].Visible) this[index].HideByManager();
            this[index].Dispose();
            List.RemoveAt(index);
        }

        internal int IndexOf(OBDELIXOlForm control)
        {
            // Find the 0 based index of the requested entry.  A -1 is returned if the entry is not found in the list.
            return List.IndexOf(control);
        }

        public bool Contains(object control)
        {
            // Find out if the requested entry is present.
            return List.Contains(control);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            // Perform further processing after the list has been modified.
            base.OnInsertComplete(index, value);
            // Gives each inserted form a back-reference to this collection.
            if (value is OBDELIXOlForm) ((OBDELIXOlForm)value).SetCollection(this);
        }

        public void Remove(OBDELIXOlForm control)
        {
            // Find the 0 based index of the control.
            int index = IndexOf(control);

            // Remove the control from the list if it was previously found.
            if (index != -1) RemoveAt(index);
        }

    }
}
