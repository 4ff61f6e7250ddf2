using System;
using System.Collections;

namespace FenveRa
{
    /// <summary>
    /// Typed list of window handles on top of CollectionBase; items are boxed IntPtr values.
    /// </summary>
    sealed class IntPtrCollection : CollectionBase
    {
        #region Private Member Variables

        // To detect redundant calls
        private bool disposed = false;

        #endregion

        #region Constructors

        #region IntPtrCollection
        /// <summary>
        /// Initialize an IntPtrCollection
        /// </summary>
        public IntPtrCollection()
        {
        }
        #endregion

        #endregion

        #region Private Member Functions

        #region Dispose
        /// <summary>
        /// Releases the resources used by the IntPtrCollection
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if ( !this.disposed )
            {
                // Make sure the list is empty
                this.Clear();

                this.disposed=true;

                // Take yourself off of the Finalization queue 
                // to prevent finalization code for this object
                // from executing a second time.
                GC.SuppressFinalize(this);
            }
        }
        #endregion

        #endregion

        #region Public Member Functions


        #region this

        /// <summary>
        /// Accesses the IntPtr at the specified index
        /// </summary>
        public IntPtr this[Int32 index] 
        { 
            get
            {  
                return (IntPtr)List[index];
            }
            set
            {
                List[index] = value;
            }
        }
        #endregion
        #region Add

        /// <summary>
        /// Adds an IntPtr to the end of the IntPtrCollection
        /// </summary>
        public IntPtr Add(IntPtr value)
        {
            // CollectionBase.Add returns the new index, so IntPtr.Zero comes back only if that
            // index is negative.
            if (List.Add(value) >= 0)
                return value;
            return IntPtr.Zero;
        }

        #endregion

        #region Insert

        /// <summary>
        /// Inserts an IntPtr at the specified index into the
        /// IntPtrCollection
        /// </summary>
        public void Insert(Int32 index, IntPtr value)
        {
            List.Insert(index, value);
        }
        #endregion

        #region Clear

        /// <summary>
        /// Hides the default Clear and removes
        /// the items one by one
        /// </summary>
        public new void Clear()
        {
            // Removing one by one runs the CollectionBase remove hooks for each item, which the
            // base Clear would not do per item.
            while (List.Count > 0)
            {
                RemoveAt(0);
            }
        }
        #endregion

        #endregion
    }
}
