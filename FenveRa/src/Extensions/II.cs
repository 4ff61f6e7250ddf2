/*
 * Keeps the size and display state of a docked region that belongs to an OBDELIXForm, and holds a
 * fixed palette of theme colors. Initialize builds the starting state from the owner's defaults.
 * It then asks the host window through a GetRegionParam message, and reads the registry only when
 * that message fails. Setting State pushes the new value out in one of two ways: a SetRegionParam
 * message to the host window, or, when the owner is injected, showing, hiding or re-laying out the
 * owner directly. Store writes size and state to the registry, where RegistryLoad finds them on a
 * later Initialize.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using Microsoft.Win32;
namespace FenveRa.Extensions
{
    /// <summary>
    /// fSize and fState are the live values. _obdelixRegionParam is the working copy that is
    /// exchanged with the host window and the registry.
    /// </summary>
    internal class ObdelixFormRegion
    {
        private OBDELIXForm Owner;
        private int fSize;
        /// <summary>
        /// Assigning this field directly skips the logging, the owner calls and the host message
        /// that the State setter performs.
        /// </summary>
        internal ObdelixInternalRegionState fState;

        ObdelixRegionParam _obdelixRegionParam = new ObdelixRegionParam();
        /// <summary>
        /// ssUnknown is the marker that Initialize treats as "no state chosen yet", and it then
        /// takes the owner's default state.
        /// </summary>
        public ObdelixFormRegion(OBDELIXForm AOwner)
        {
            Owner = AOwner;
            fSize = 0;
            fState = ObdelixInternalRegionState.ssUnknown;
        }
        /// <summary>
        /// Changing Size only updates the stored value. Nothing is sent to the host or the
        /// registry, and unlike State there are no side effects.
        /// </summary>
        public int Size
        {
            get
            {
                return fSize;
            }
            set
            {
                if (value != fSize)
                {
                    fSize = value;
                }
            }
        }
        public ObdelixInternalRegionState State
        {
            get
            {
                return fState;
            }
            set
            {
                // ReleaseFloating runs and the new value is stored on every set, even when the
                // value is unchanged or the owner is not visible.
                Log.AddMessage("Set State");
                Owner.ReleaseFloating();
                // Change state
                ObdelixInternalRegionState previousState = fState;
                fState = value;
                // While the owner is hidden the new state is only stored, and no host message or
                // owner call is made.
                if (Owner.Visible)
                {
                    ObdelixRegionParam param;
                    if (!Owner.Injected)
                    {
                        param = new ObdelixRegionParam();
                        // Only the state is meaningful in this message. Size is sent as -1 rather
                        // than fSize.
                        param.Size = -1;
                        param.State = fState;
                        SetRegionParam(Owner.AppWindow.Handle, param, Owner.ObdelixLayout);
                    }
                    else
                    {
                        // States with no case here, such as ssUnknown, change nothing on the owner
                        // but still reach the refresh below.
                        switch (value)
                        {
                            case (ObdelixInternalRegionState.ssNormal):
                                {
                                    Owner.UpdateDockLayout(true);
                                    Owner.ShowOnTop(true);
                                    break;
                                }
                            case (ObdelixInternalRegionState.ssHidden):
                                {
                                    Owner.HideOfTop();
                                    break;
                                }
                            case (ObdelixInternalRegionState.ssMinimized):
                                {
                                    // Going from ssNormal to ssMinimized updates the dock layout
                                    // with false and hides the owner. Going to ssMinimized from
                                    // any other state, for example ssHidden, only brings the owner
                                    // back on top, and the dock layout is left alone.
                                    if (previousState == ObdelixInternalRegionState.ssNormal)
                                    {
                                        Owner.UpdateDockLayout(false);
                                        Owner.HideOfTop();
                                    }
                                    else
                                    {
                                        Owner.ShowOnTop(true);
                                    }
                                    break;
                                }
                        }
                        // The refresh runs after every injected change, whatever case was taken.
                        Owner.AppWindow.ObdelixRefresh();
                    }
                }
            }
        }

        public void Initialize()
        {
            // A client layout is never restored from the host or the registry. It always starts as
            // ssNormal with size 0.
            if (Owner.ObdelixLayout == OBDELIXWindowLayout.Client ||
                Owner.IsClientLayout)
            {
                fState = ObdelixInternalRegionState.ssNormal;
                fSize = 0;
            }
            else
            {
                // The default state is only used the first time. Later calls keep the values
                // already in _obdelixRegionParam.
                if (fState == ObdelixInternalRegionState.ssUnknown)
                {
                    // Later calls skip this line because fState is no longer ssUnknown, so the
                    // cached param keeps its previous state.
                    _obdelixRegionParam.State = Owner.GetDefaultRegionState();
                }
                // The owner's user size goes into the param first. The host reply or a stored
                // registry size can still replace it.
                Owner.GetUserSize(ref _obdelixRegionParam.Size);
                // The host window is asked first. The registry is read only when this returns
                // false, which happens on a zero handle or a reply other than resOk.
                if (!GetRegionParam(Owner.fAppWindow.Handle, ref _obdelixRegionParam, Owner.fObdelixLayout))
                {
                    if (RegistryLoad(ref _obdelixRegionParam))
                    {
                        // Only a state loaded from the registry is checked against the owner's
                        // allowed states. A state that came from the host is used as it is.
                        if (Owner != null && !Owner.IsRegionStateAllowed(_obdelixRegionParam.State))
                        {
                            _obdelixRegionParam.State = Owner.DefaultRegionState;
                        }
                    }
                }
                fState = _obdelixRegionParam.State;
                // Only the low two bits are kept, so a stored value of 6 becomes 2.
                fState = (ObdelixInternalRegionState)((int)fState & 3);
                // NeededRegionState is a one-shot override. It wins over the loaded state and is
                // reset to ssUnknown so that it applies to this call only.
                if (Owner.NeededRegionState != ObdelixInternalRegionState.ssUnknown)
                {
                    fState = Owner.NeededRegionState;
                    Owner.NeededRegionState = ObdelixInternalRegionState.ssUnknown;
                }
                fSize = _obdelixRegionParam.Size;
                // This catches an out-of-range NeededRegionState, because that value is assigned
                // after the mask.
                if ((int)fState > 3)
                {
                    fState = ObdelixInternalRegionState.ssNormal;
                }
            }
        }

        /// <summary>
        /// Only fSize is refreshed from the owner. fState and the cached param stay as they are.
        /// </summary>
        public void UpdateParam()
        {
            Owner.GetUserSize(ref fSize);
        }

        /// <summary>
        /// Client layouts are not persisted. Otherwise both values also replace the cached param,
        /// so a later Initialize starts from them unless the owner, the host or the registry
        /// overrides them.
        /// </summary>
        public void Store(int ASize, ObdelixInternalRegionState AState)
        {
            if (Owner.ObdelixLayout == OBDELIXWindowLayout.Client ||
                Owner.IsClientLayout)
                return;
            _obdelixRegionParam.Size = ASize;
            _obdelixRegionParam.State = AState;
            RegistrySave(_obdelixRegionParam);
        }
        /// <summary>
        /// Size and state come from two different keys, the owner's registry key and its local key.
        /// Each is named by the layout key plus a fixed suffix. The result is true only when a
        /// state value was found; a size alone leaves it false.
        /// </summary>
        internal bool RegistryLoad(	ref ObdelixRegionParam ARegion )
        {
            bool bResult = false;
	        RegistryKey pKey = null;
            RegistryKey pStateKey = null;
            object pVal = null;
	        try
	        {
                string sRegionName = Owner.ObdelixLayoutKey();
		        pKey = Owner.ObdelixRegistryKey();
		        // Both keys are closed in the finally block below, so each call to these owner
		        // methods must hand out a key that this method may close.
		        pStateKey = Owner.ObdelixLocalRegistryKey();

		        if(pKey != null)
		        {
			        pVal = pKey.GetValue(sRegionName + OBDELIXForm.SizeKeyValue, null);
			        if(pVal != null)
			        {
				        // The stored value is unboxed as int, so it must be a DWORD. Any other
				        // type throws here, and the keys are still closed.
				        ARegion.Size = (int)pVal;
			        }
		        }

		        if(pStateKey != null)
		        {
			        pVal = pStateKey.GetValue(sRegionName + OBDELIXForm.StateKeyValue, null);
			        if(pVal != null)
			        {
				        ARegion.State = (ObdelixInternalRegionState)pVal;
                        // Without a visible split button there is no way back from ssHidden, so a
                        // stored ssHidden is loaded as ssMinimized.
                        if (!Owner.FSplitButtonVisible && ARegion.State == ObdelixInternalRegionState.ssHidden)
                        {
                            ARegion.State = ObdelixInternalRegionState.ssMinimized;
                        }
				        bResult = true;
			        }
		        }
	        } 
	        finally
	        {
                if (pKey != null)
                {
                    pKey.Close();
                }
		        if(pStateKey != null)
		        {
			        pStateKey.Close();
		        }
	        }

            return bResult;
        }

        /// <summary>
        /// Writes the size to the owner's registry key and the state, as an int, to the local key,
        /// matching what RegistryLoad reads. Returns true if at least one key was available and
        /// written.
        /// </summary>
        private bool RegistrySave(ObdelixRegionParam ARegion)
        {
            RegistryKey pKey = null;
            RegistryKey pStateKey = null;
            bool bResult = false;
            try
            {
                string sRegionName = Owner.ObdelixLayoutKey();
                pKey = Owner.ObdelixRegistryKey();
                pStateKey = Owner.ObdelixLocalRegistryKey();

                if (pKey != null)
                {
                    pKey.SetValue(sRegionName + OBDELIXForm.SizeKeyValue, ARegion.Size);
                    bResult = true;
                }

                if (pStateKey != null)
                {
                    pStateKey.SetValue(sRegionName + OBDELIXForm.StateKeyValue, (int)ARegion.State);
                    bResult = true;
                }
            }
            finally
            {
                if (pKey != null)
                {
                    pKey.Close();
                }
                if (pStateKey != null)
                {
                    pStateKey.Close();
                }
            }
            return bResult;
        }

        /// <summary>
        /// The host writes the struct into unmanaged memory sized to ObdelixRegionParam. The layout
        /// travels in lParam, and the host replies 77 when it has handled the message. For any
        /// other reply, or a zero handle, param is left as it was and false is returned. The buffer
        /// is always freed.
        /// </summary>
        internal static bool GetRegionParam(IntPtr RegionHandle, ref ObdelixRegionParam param, OBDELIXWindowLayout layout)
        {
            bool bResult = false;
            if (RegionHandle != IntPtr.Zero)
            {
                IntPtr handle = Marshal.AllocHGlobal(Marshal.SizeOf(param));
                try
                {
                    if ((int)SubclassMessages.msgGetRegionParam.SendMessage(RegionHandle, handle, (IntPtr)((int)layout)) == SubclassMessages.resOk)
                    {
                        // The host's struct replaces param as a whole, so the state and size put
                        // there before the call are lost on success.
                        param = (ObdelixRegionParam)Marshal.PtrToStructure(handle, typeof(ObdelixRegionParam));
                        bResult = true;
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(handle);
                }
            }
            return bResult;
        }
        /// <summary>
        /// Copies param into a new unmanaged buffer and sends it with the layout in lParam. Returns
        /// true only for a non-zero handle and a resOk reply, and frees the buffer whether or not
        /// the send succeeds.
        /// </summary>
        internal static bool SetRegionParam(IntPtr RegionHandle, ObdelixRegionParam param, OBDELIXWindowLayout layout)
        {
            bool bResult = false;
            if (RegionHandle != IntPtr.Zero)
            {
                IntPtr handle = Marshal.AllocHGlobal(Marshal.SizeOf(param));
                try
                {
                    // fDeleteOld is false because the buffer comes straight from AllocHGlobal and
                    // holds no earlier structure to release.
                    Marshal.StructureToPtr(param, handle, false);
                    if ((int)SubclassMessages.msgSetRegionParam.SendMessage(RegionHandle, handle, (IntPtr)((int)layout)) == SubclassMessages.resOk)
                    {
                        bResult = true;
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(handle);
                }
            }
            return bResult;
        }
    }

    /// <summary>
    /// Per-instance color values, grouped by visual style. Some groups define only a few roles,
    /// such as button focus or pane gradients, so not every style has every color.
    /// </summary>
    internal class OfficeColors
    {
        // Vista Aero
        internal Color clVistaAeroWndFrame = Color.FromArgb(153, 180, 209);
        /// <summary>
        /// Values taken from SystemColors depend on the system color scheme instead of a fixed
        /// ARGB.
        /// </summary>
        internal Color clVistaAeroWndBack = SystemColors.Control;
        internal Color clVistaAeroBtnFrame = Color.FromArgb(105, 187, 227);
        internal Color clVistaAeroBtnFrameShadow = Color.FromArgb(79, 143, 174);
        internal Color clVistaAeroItemFrame = Color.FromArgb(213, 213, 213);
        internal Color clVistaAeroItemBack = Color.FromArgb(247, 247, 247);

        // XP Classic
        internal Color clXPClassicWndFrame = SystemColors.ControlDark;
        internal Color clXPClassicWndBack = SystemColors.ControlLightLight;
        internal Color clXPClassicPaneBegin = Color.FromArgb(247, 243, 247);
        internal Color clXPClassicPaneEnd = Color.FromArgb(214, 211, 206);
        internal Color clXPClassicBtnFrame = Color.FromArgb(8, 36, 107);
        internal Color clXPClassicBtnFocusedBegin = Color.FromArgb(181, 190, 214);
        internal Color clXPClassicBtnFocusedEnd = Color.FromArgb(181, 190, 214);
        internal Color clXPClassicBtnSelectBegin = Color.FromArgb(247, 247, 247);
        internal Color clXPClassicBtnSelectEnd = Color.FromArgb(247, 247, 247);
        internal Color clXPClassicItemFrame = Color.FromArgb(166, 166, 166);
        internal Color clXPClassicItemSelected = Color.FromArgb(182, 189, 210);
        internal Color clXPClassicItemPressed = Color.FromArgb(133, 146, 181);
        internal Color clXPClassicItemBack = Color.FromArgb(236, 234, 231);

        // XP Style
        internal Color clXPStyleBtnFocusedBegin = Color.FromArgb(255, 235, 189);
        internal Color clXPStyleBtnFocusedEnd = Color.FromArgb(255, 211, 148);

        // XP Blue
        internal Color clXPBlueWndFrame = Color.FromArgb(0, 44, 148);
        internal Color clXPBlueWndBack = Color.FromArgb(214, 227, 247);
        internal Color clXPBluePaneBegin = Color.FromArgb(216, 233, 253);
        internal Color clXPBluePaneEnd = Color.FromArgb(123, 164, 224);
        internal Color clXPBlueBtnFrame = Color.FromArgb(0, 44, 148);
        internal Color clXPBlueBtnSelectBegin = Color.FromArgb(231, 239, 255);
        internal Color clXPBlueBtnSelectEnd = Color.FromArgb(156, 190, 239);
        internal Color clXPBlueItemFrame = Color.FromArgb(95, 138, 208);
        internal Color clXPBlueItemSelected = Color.FromArgb(239, 231, 162);
        internal Color clXPBlueItemPressed = Color.FromArgb(237, 158, 47);
        internal Color clXPBlueItemBack = Color.FromArgb(204, 225, 252);

        // XP Homestead
        internal Color clXPHomeSteadWndFrame = Color.FromArgb(99, 130, 90);
        internal Color clXPHomeSteadWndBack = Color.FromArgb(239, 239, 231);
        internal Color clXPHomeSteadPaneBegin = Color.FromArgb(239, 243, 214);
        internal Color clXPHomeSteadPaneEnd = Color.FromArgb(181, 199, 140);
        internal Color clXPHomeSteadBtnFrame = Color.FromArgb(57, 93, 57);
        internal Color clXPHomeSteadBtnSelectBegin = Color.FromArgb(239, 239, 214);
        internal Color clXPHomeSteadBtnSelectEnd = Color.FromArgb(198, 211, 165);
        internal Color clXPHomeSteadItemFrame = Color.FromArgb(166, 177, 137);
        internal Color clXPHomeSteadItemSelected = Color.FromArgb(239, 231, 162);
        internal Color clXPHomeSteadItemPressed = Color.FromArgb(237, 158, 47);
        internal Color clXPHomeSteadItemBack = Color.FromArgb(232, 231, 204);

        //XP Metallic
        internal Color clXPMetallicWndFrame = Color.FromArgb(123, 125, 148);
        internal Color clXPMetallicWndBack = Color.FromArgb(247, 243, 247);
        internal Color clXPMetallicPaneBegin = Color.FromArgb(247, 243, 255);
        internal Color clXPMetallicPaneEnd = Color.FromArgb(148, 146, 181);
        internal Color clXPMetallicBtnFrame = Color.FromArgb(74, 73, 107);
        internal Color clXPMetallicBtnSelectBegin = Color.FromArgb(231, 235, 247);
        internal Color clXPMetallicBtnSelectEnd = Color.FromArgb(198, 195, 214);
        internal Color clXPMetallicItemFrame = Color.FromArgb(171, 171, 189);
        internal Color clXPMetallicItemSelected = Color.FromArgb(239, 231, 162);
        internal Color clXPMetallicItemPressed = Color.FromArgb(237, 158, 47);
        internal Color clXPMetallicItemBack = Color.FromArgb(229, 229, 238);

        // XP Royale
        internal Color clXPRoyalePaneBegin = Color.FromArgb(247, 247, 247);
        internal Color clXPRoyalePaneEnd = Color.FromArgb(239, 235, 239);

        // 2007 Style
        internal Color cl2007StyleBtnFocusedBegin = Color.FromArgb(255, 245, 204);
        internal Color cl2007StyleBtnFocusedEnd = Color.FromArgb(255, 220, 122);
        internal Color cl2007StyleBtnSelectedBegin = Color.FromArgb(252, 151, 61);
        internal Color cl2007StyleBtnSelectedEnd = Color.FromArgb(255, 184, 94);
        internal Color cl2007StyleBtnFrameFocused = Color.FromArgb(255, 189, 105);
        internal Color cl2007StyleBtnFrameSelected = Color.FromArgb(251, 203, 60);

        // 2007 Blue
        internal Color cl2007BluePaneBegin = Color.FromArgb(227, 239, 255);
        internal Color cl2007BluePaneEnd = Color.FromArgb(179, 212, 255);
        internal Color cl2007BlueWndFrame = Color.FromArgb(101, 147, 207);
        internal Color cl2007BlueWndBackBegin = Color.FromArgb(227, 239, 255);
        internal Color cl2007BlueWndBackEnd = Color.FromArgb(101, 145, 205);
        internal Color cl2007BlueItemSelected = Color.FromArgb(239, 231, 162);
        internal Color cl2007BlueItemPressed = Color.FromArgb(251, 140, 60);
        internal Color cl2007BlueItemBack = Color.FromArgb(213, 228, 242);

        // 2007 Silver
        internal Color cl2007SilverPaneBegin = Color.FromArgb(242, 242, 249);
        internal Color cl2007SilverPaneEnd = Color.FromArgb(153, 151, 181);
        internal Color cl2007SilverWndFrame = Color.FromArgb(111, 112, 116);
        internal Color cl2007SilverWndBackBegin = Color.FromArgb(240, 241, 242);
        internal Color cl2007SilverWndBackEnd = Color.FromArgb(155, 159, 166);
        internal Color cl2007SilverItemSelected = Color.FromArgb(255, 238, 194);
        internal Color cl2007SilverItemPressed = Color.FromArgb(251, 140, 60);
        internal Color cl2007SilverItemBack = Color.FromArgb(230, 230, 237);

        // 2007 Black
        internal Color cl2007BlackPaneBegin = Color.FromArgb(255, 255, 255);
        internal Color cl2007BlackPaneEnd = Color.FromArgb(189, 193, 200);
        internal Color cl2007BlackWndFrame = Color.FromArgb(76, 83, 92);
        internal Color cl2007BlackWndBackBegin = Color.FromArgb(240, 241, 242);
        internal Color cl2007BlackWndBackEnd = Color.FromArgb(15, 15, 15);
        internal Color cl2007BlackItemSelected = Color.FromArgb(239, 231, 162);
        internal Color cl2007BlackItemPressed = Color.FromArgb(251, 140, 60);
        internal Color cl2007BlackItemBack = Color.FromArgb(235, 235, 235);

        // 2010 Blue
        internal Color cl2010BluePaneBegin = Color.FromArgb(219, 225, 231);
        internal Color cl2010BluePaneEnd = Color.FromArgb(219, 225, 231);
        internal Color cl2010BlueWndFrame = Color.FromArgb(187, 200, 216);
        internal Color cl2010BlueWndBackEnd = Color.FromArgb(194, 212, 232);
        internal Color cl2010BlueItemSelected = Color.FromArgb(253, 244, 183);
        internal Color cl2010BlueItemPressed = Color.FromArgb(255, 216, 108);
        internal Color cl2010BlueItemBack = Color.FromArgb(219, 225, 231);

        // 2010 Silver
        internal Color cl2010SilverPaneBegin = Color.FromArgb(219, 225, 231);
        internal Color cl2010SilverPaneEnd = Color.FromArgb(219, 225, 231);
        internal Color cl2010SilverWndFrame = Color.FromArgb(211, 215, 234);
        internal Color cl2010SilverWndBackEnd = Color.FromArgb(218, 222, 227);
        internal Color cl2010SilverItemSelected = Color.FromArgb(253, 244, 183);
        internal Color cl2010SilverItemPressed = Color.FromArgb(255, 216, 108);
        internal Color cl2010SilverItemBack = Color.FromArgb(219, 225, 231);

        // 2010 Black
        internal Color cl2010BlackPaneBegin = Color.FromArgb(189, 189, 189);
        internal Color cl2010BlackPaneEnd = Color.FromArgb(145, 145, 145);
        internal Color cl2010BlackWndFrame = Color.FromArgb(117, 117, 117);
        internal Color cl2010BlackWndBackEnd = Color.FromArgb(72, 72, 72);
        internal Color cl2010BlackItemSelected = Color.FromArgb(189, 189, 189);
        internal Color cl2010BlackItemPressed = Color.FromArgb(128, 128, 128);
        internal Color cl2010BlackItemBorder = Color.FromArgb(106, 106, 106);
        internal Color cl2010BlackItemBack = Color.FromArgb(89, 89, 89);
        internal Color cl2010BlackBtnBorder = Color.FromArgb(53, 53, 53);

        /// <summary>
        /// These are the gradient start colors for the three 2010 window backgrounds. The matching
        /// end colors are in the 2010 groups above.
        /// </summary>
        internal Color cl2010BlueWndBackBegin = Color.FromArgb(207, 221, 238);
        internal Color cl2010SilverWndBackBegin = Color.FromArgb(233, 237, 241);
        internal Color cl2010BlackWndBackBegin = Color.FromArgb(131, 131, 131);

        //2013 colors
        internal Color cl2013WhiteWndBack = Color.White;
        internal Color cl2013LightWndBack = Color.FromArgb(241, 241, 241);
        internal Color cl2013DarkWndBack = Color.FromArgb(222, 222, 222);
    }
}
