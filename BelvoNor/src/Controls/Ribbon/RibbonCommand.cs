/*
 * Defines the base for ribbon commands: subclasses supply the key, label, tooltip, icons,
 * visibility, enablement and execution. The base lazily wraps the two raw icons in IconImage
 * objects and offers an optional grouping category. Category holds a label, icons and a key
 * derived from the label. ToAnalyticsCategory maps the command context to a fixed string.
 */
using System;
using System.Drawing;
using BelvoNor.Oom;
using Vallenex.Core.Utilities;
using Image = System.Drawing.Image;

namespace BelvoNor.Controls.Ribbon
{
    public abstract class RibbonCommand
    {
        #region Abstract
        public abstract string GetCmdKey();

        public abstract string GetCmdLabel();
        public abstract string GetCmdTooltip();
        public abstract Image GetCmdSmallIcon();
        public abstract Image GetCmdLargeIcon();
        public abstract bool GetCmdVisible(OomExplorerSelections selection);
        public abstract bool GetCmdEnabled(OomExplorerSelections selection);

        public abstract bool ExecuteCmd(OomExplorerSelections selection, OutlookCommandCntx cntx);
        #endregion

        #region Virtual
        /// <summary>
        /// The default is no category; SupportCommand overrides this to return the settings
        /// category.
        /// </summary>
        public virtual Category GetCategory()
        {
            return null;
        }

        private IconImage _smallicon;
        public IconImage SmallIcon
        {
            get
            {
                // The icon is built on first access and cached, so later reads reuse the same
                // IconImage instead of calling GetCmdSmallIcon again.
                return _smallicon ?? (_smallicon = new IconImage(GetCmdSmallIcon()));
            }
        }

        private IconImage _largeicon;
        public IconImage LargeIcon
        {
            get
            {
                return _largeicon ?? (_largeicon = new IconImage(GetCmdLargeIcon()));
            }
        }
        #endregion

        #region Support

        /// <summary>
        /// This reads the add-in's global model on every access, so it requires Globals.ThisAddIn
        /// to be initialised.
        /// </summary>
        protected bool IsUIBlocked
        {
            get { return Globals.ThisAddIn.ZoominModel.IsUIBlocked; }
        }

        public class Category
        {
            private IconImage _smallicon;
            public IconImage SmallIcon
            {
                get
                {
                    // When no small icon has been set, this falls back to the large icon, so a
                    // category given only a large icon still returns one here.
                    return _smallicon ?? _largeicon;
                }
                set
                {
                    _smallicon = value;
                }
            }
            
            private IconImage _largeicon;
            public IconImage LargeIcon
            {
                get { return _largeicon; }
                set { _largeicon = value; }
            }

            private string _label;
            public string Label
            {
                get
                {
                    return _label;
                }
                set
                {
                    _label = value;
                    // Key is the title-cased label with every space removed, and it is recomputed
                    // on each assignment. Key has no setter, so it stays null until Label is set.
                    _key = StringExtensions.ToTitleCase(value).Replace(" ", "");
                }
            }

            private string _key;
            public string Key
            {
                get
                {
                    return _key;
                }
            }
        }

        public static string ToAnalyticsCategory(OutlookCommandCntx cntx)
        {
            switch (cntx)
            {
                case OutlookCommandCntx.ExplorerRibbon:
                    return @"Explorer";
                case OutlookCommandCntx.InspectorRibbon:
                    return "Inspector";
                case OutlookCommandCntx.ContextMenu:
                    return "ContextMenu";
                // Any other context value yields "unknown" rather than throwing.
                default:
                    return "unknown";
            }
        }

        #endregion
        
    }
}
