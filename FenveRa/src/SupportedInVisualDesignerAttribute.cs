/*
 * Attribute with one read-only Visible flag, which is true when applied without arguments and
 * otherwise takes the given bool; ComVisible(false) keeps the class hidden from COM.
 */
using System;
using System.Runtime.InteropServices;


namespace FenveRa
{
    [ComVisible(false)]
    public class SupportedInVisualDesignerAttribute : Attribute
    {
        private bool visible = true;

        public SupportedInVisualDesignerAttribute()
            : base()
        { }

        public SupportedInVisualDesignerAttribute(bool visible)
            : base()
        {
            this.visible = visible;
        }

        public bool Visible
        {
            get { return this.visible; }
        }
    }
}
