/*
 * Provides the base for support-only ribbon commands, shown only when the user's audience flags
 * overlap the command's. The user's audience combines Windows group memberships, checked only when
 * the user's domain matches a fixed name, with flags parsed from a settings value. Subclasses
 * supply the label, audience and execution. The key and tooltip default to the runtime type name,
 * and every support command shares the same icons and category.
 */
using System;
using System.Security.Principal;
using FenveRa;
using BelvoNor.Oom;
using BelvoNor.Properties;
using Bratatra.Core.Helper;
using Vallenex.Core.Common.Helper;

namespace BelvoNor.Controls.Ribbon
{
    public abstract class SupportCommand : RibbonCommand
    {
        #region Abstract

        public abstract SupportCommandAudience GetAudience();
        #endregion

        public static SupportCommandAudience GetCurrentUserAudience()
        {
            var result = SupportCommandAudience.None;
            // String.Compare here is case-sensitive, so a domain name that differs only in case
            // skips all group checks.
            if (String.Compare(Environment.UserDomainName, "BRATATRA") == 0)
            {
                var windowsIdentity = WindowsIdentity.GetCurrent();
                if (windowsIdentity == null)
                {
                    return result;
                }
                var currentPrincipal = new WindowsPrincipal(windowsIdentity);
                if (currentPrincipal == null)
                {
                    return result;
                }
                // Each group adds its own flag, so membership in several groups combines them.
                if (currentPrincipal.IsInRole("G_DEV"))
                {
                    result |= SupportCommandAudience.Dev;
                }
                if (currentPrincipal.IsInRole("G_QA"))
                {
                    result |= SupportCommandAudience.QA;
                }
                if (currentPrincipal.IsInRole("G_Marketing"))
                {
                    result |= SupportCommandAudience.Marketing;
                }
            }
            var settingsAudience = ZoominSettings.SupportCommandAudience;
            // The setting is OR-ed in whatever the domain, so it can grant audiences outside group
            // membership; None is passed as the default for the parse.
            result |= EnumHelper.FromString<SupportCommandAudience>(settingsAudience, SupportCommandAudience.None);
            return result;
        }

        public override string GetCmdKey()
        {
            // The key comes from the runtime type name, so each subclass's key is distinct only if
            // the class names differ.
            return GetType().Name;
        }

        public override string GetCmdTooltip()
        {
            return GetType().Name;
        }

        public override System.Drawing.Image GetCmdSmallIcon()
        {
            return Properties.Resources.MarkAsDone_16;
        }

        public override System.Drawing.Image GetCmdLargeIcon()
        {
            return Properties.Resources.MarkAsDone_32;
        }

        public override Category GetCategory()
        {
            return RibbonCommandCollection.SettingsCategory;
        }
        
        public override bool GetCmdVisible(OomExplorerSelections selection)
        {
            // The audience is recomputed on each visibility query. For example, a user holding
            // only QA against a Dev|QA|Marketing command gives QA, which is not None, so the
            // command is visible.
            var userAudience = GetCurrentUserAudience();
            var commandAudience = GetAudience();
            if ((userAudience & commandAudience) == SupportCommandAudience.None)
            {
                return false;
            }
            return true;
        }

        public override bool GetCmdEnabled(OomExplorerSelections selection)
        {
            // The command is always enabled, because access is controlled only through visibility.
            return true;
        }
    }
}
