/*
 * Refers to an image or colour resource by group and index, keeping the index non-negative.
 */
using System;

using Vallenex.Core;

namespace Vallenex.Core.Common.Model {
    /// <summary>
    /// Gets all information for a referenced image. 
    /// </summary>
    public class ZoominResourceRef {

        private int _index;

        public ZoominResourceRef() {
            
        }
        public ZoominResourceRef(ZoominResourceGroup group, int index) {
            this.Group = group;
            this.Index = index;
        }

        public ZoominResourceGroup Group {
            get;
            set;
        }

        public int Index {
            get {
                return _index;
            }
            set {
                // Negative input is stored as its absolute value, so -3 becomes 3; int.MinValue
                // makes Math.Abs throw OverflowException.
                _index = Math.Abs(value);
            }
        }
    }
}
