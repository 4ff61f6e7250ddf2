namespace FenveRa.Extensions {
    using System;

    /// <summary>
    /// Target for a side of the reading pane while the Social Connector pane sits under it: the
    /// area is the reading pane window itself, not the whole subclassed region.
    /// </summary>
    internal class ObdelixDragControlRP : ObdelixDragControl {
        public ObdelixDragControlRP(ObdelixDragCustomControl AParent, ObdelixRegionDragContainer AOwner, ObdelixItemType AItemType,
            OBDELIXWindowLayout ALayout, IntPtr AHandle) : base(AParent, AOwner, AItemType, ALayout, AHandle) {
            subClassRect = windowRect;
            SetBounds();
        }
    }

    /// <summary>The combined reading pane target of the same case, with reading pane pieces.</summary>
    internal class ObdelixDragControlTotalRP : ObdelixDragControlTotal {
        public ObdelixDragControlTotalRP(ObdelixDragCustomControl AParent, ObdelixRegionDragContainer AOwner, ObdelixItemType AItemType,
            OBDELIXWindowLayout ALayout, IntPtr AHandle) : base(AParent, AOwner, AItemType, AHandle) {
            subClassRect = windowRect;
            SetBounds();
            Controls.Clear();
            Controls.Add(new ObdelixDragControlRP(this, AOwner, AItemType, OBDELIXWindowLayout.Left, AHandle));
            Controls.Add(new ObdelixDragControlRP(this, AOwner, AItemType, OBDELIXWindowLayout.Right, AHandle));
            Controls.Add(new ObdelixDragControlRP(this, AOwner, AItemType, OBDELIXWindowLayout.Top, AHandle));
            Controls.Add(new ObdelixDragControlRP(this, AOwner, AItemType, OBDELIXWindowLayout.Bottom, AHandle));
            Controls.Add(new ObdelixDragControlRP(this, AOwner, AItemType, OBDELIXWindowLayout.Client, AHandle));
        }
    }
}
