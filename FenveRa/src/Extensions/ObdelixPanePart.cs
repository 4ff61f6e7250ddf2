/*
 * Divides a container pane's area into a tree of rectangular parts, where each node keeps its
 * children in fParts and the leaves are drawn and hit-tested. Setting Bounds disposes and
 * recreates the children, then UpdateBounds lays them out along the owner's PaneLayout axis and
 * drops the children with the smallest Priority value until the summed default width fits. Width
 * and Height are measured along and across that axis, so in vertical layout they swap the
 * rectangle's sides. Mouse callbacks change State, which asks the owner to repaint, and
 * UpdateState walks the tree between Owner.BeginUpdate and EndUpdate. The constructor runs
 * Initialize before CreateParts, so subclasses set their sizes before any child exists.
 */
namespace FenveRa.Extensions
{
  using System;
  using System.Collections;
  using System.Drawing;
  using System.Windows.Forms;
	
  /// <summary>
  /// <see cref="ObdelixPanePart"/> 类将给定的 <see cref="ObdelixContainerPane"/> 分割成若干区域，从而使可以在同一个 <see cref="ObdelixContainerPane"/> 显示多个窗体。
  /// </summary>
  internal class ObdelixPanePart
  {
    #region 成员变量

    /// <summary>
    /// 保存窗体部件的内部变量数组。
    /// </summary>
    protected ArrayList fParts;
    /// <summary>
    /// 使用该窗体部件的 <see cref="ObdelixContainerPane"/> 成员变量。
    /// </summary>
    private ObdelixContainerPane fOwner;
    /// <summary>
    /// 该窗体部件的所有者窗体。
    /// </summary>
    protected ObdelixPanePart fParent;

    /// <summary>
    /// 窗体部件占据的位置。
    /// </summary>
    internal Rectangle fBounds;
    /// <summary>
    /// 窗体部件的状态。
    /// </summary>
    protected ObdelixTaskPaneButtonState fState;
    /// <summary>
    /// 窗体部件的固定状态。
    /// </summary>
    protected ObdelixTaskPaneButtonState fFixedState;

    /// <summary>
    /// 窗体部件的优先级。
    /// </summary>
    private int fPriority;
    /// <summary>
    /// 窗体部件是否浮动。
    /// </summary>
    protected bool fFloating;
    /// <summary>
    /// 窗体部件的水平偏移。
    /// </summary>
    protected int fBoundsOffsetWidth;
    /// <summary>
    /// 窗体部件的垂直偏移。
    /// </summary>
    protected int fBoundsOffsetHeight;
    /// <summary>
    /// 内部窗体的缺省高度。
    /// </summary>
    protected int fDefaultHeight;
    /// <summary>
    /// 内部窗体的缺省宽度。
    /// </summary>
    protected int fDefaultWidth;
    /// <summary>
    /// 窗体的间隙尺寸。</summary>
    protected int fIntervalOffset;
    /// <summary>
    /// 窗体可否拉伸以填充可用区域。
    /// </summary>
    internal bool fStretching;
    /// <summary>
    /// 是否允许拖放。
    /// </summary>
    protected bool fEnableDrag = true;

    /// <summary>
    /// 一个声明是否允许拖放的标志。</summary>
    internal bool EnableDrag
    {
      get { return fEnableDrag; }
    }

    /// <summary>
    /// 是否已经被释放。
    /// </summary>
    private bool disposed;
    /// <summary>
    /// 保存窗体部件的引用。
    /// </summary>
    private OBDELIXPanePartsCollection partsCollection;

    /// <summary>
    /// Backing delegate for OnClick; DoMouseUp invokes it only while the part is in isPressed.
    /// </summary>
    private EventHandler clickHandler;
    /// <summary>
    /// Backing delegate for OnDblClick; DoMouseDblClick invokes it whatever the state.
    /// </summary>
    private EventHandler dblClickHandler;

    #endregion

    #region 属性

    /// <summary>
    /// 获取含有窗体部件的 <see cref="OBDELIXPanePartsCollection"/> 成员变量。
    /// </summary>
    public OBDELIXPanePartsCollection Parts
    {
      get
      {
        // Built on first access from fParts and cached; Dispose disposes it and clears the cache.
        if (partsCollection == null)
          partsCollection = new OBDELIXPanePartsCollection(fParts);
        return partsCollection;
      }
    }
    /// <summary>
    /// 获得使用该窗体部件的 <see cref="ObdelixContainerPane"/> 对象。
    /// </summary>
    internal ObdelixContainerPane Owner
    {
      get { return fOwner; }
    }
    /// <summary>
    /// 获得窗体的索引。
    /// </summary>
    public virtual int IndexOf()
    {
      // -1 marks a part with no parent; otherwise this is the position in the parent's list, which
      // subclasses may redefine.
      int ret = -1;
      if (fParent != null)
      {
        ret = fParent.fParts.IndexOf(this);
      }
      return ret;
    }

    /// <summary>
    /// Base parts are never disabled; an override makes UpdateState, Initialize and the State
    /// setter put the part in isDisabled.
    /// </summary>
    protected virtual bool Disabled()
    {
      return false;
    }
    /// <summary>
    /// 获取或设置窗体部件占据的位置。
    /// </summary>
    internal virtual Rectangle Bounds
    {
      get { return fBounds; }
      set 
      {
        // Every assignment rebuilds the whole subtree: the old children are disposed, new ones are
        // created for the new rectangle, and only then are they laid out.
        fBounds = value;
        DeleteParts();
        CreateParts();
        UpdateBounds();
      }
    }

    /// <summary>
    /// 获取或设置窗体的状态。
    /// </summary>
    internal virtual ObdelixTaskPaneButtonState State
    {
      get { return fState; }
      set 
      {
        // Ignored after Dispose, when the value is unchanged or when the part is disabled, so
        // repeated hover events do not trigger Owner.CanvasChanged.
        if (!this.Disposed && 
          fState != value && 
          !Disabled())
        {
          fState = value;
          Owner.CanvasChanged();
        }
      }
    }
    /// <summary>
    /// 获得窗体显示的优先级。
    /// </summary>
    internal int Priority
    {
      get { return fPriority; }
    }
    /// <summary>
    /// 获行窗体部件是否浮动。
    /// </summary>
    internal bool Floating
    {
      get 
      {
        // A container floats if any child floats, and its own fFloating is ignored; only a leaf
        // uses fFloating.
        bool ret = fFloating;
        if (fParts.Count > 0)
        {
          ret = false;
          foreach (ObdelixPanePart part in fParts)
          {
            if (part.Floating)
            {
              ret = true;
              break;
            }
          }
        }	
        return ret;
      }
    }
    /// <summary>
    /// 获取窗体部件的宽度。
    /// </summary>
    internal int Width
    {
      get
      {
        int ret = 0;
        // Extent along the layout axis: the rectangle's height in vertical layout and its width in
        // horizontal layout; any other layout value gives 0.
        switch (Owner.PaneLayout)
        {
          case ObdelixPaneLayout.plVertical :
            ret = fBounds.Bottom - fBounds.Top;
            break ;
          case ObdelixPaneLayout.plHorizontal :
            ret = fBounds.Right - fBounds.Left;
            break ;
        }
        return ret;
      }
    }
    /// <summary>
    /// 获取窗体部件的高度。
    /// </summary>
    internal int Height
    {
      get
      {
        int ret = 0;
        // Cross-axis extent, the mirror of Width.
        switch (Owner.PaneLayout)
        {
          case ObdelixPaneLayout.plVertical :
            ret = fBounds.Right - fBounds.Left;
            break ;
          case ObdelixPaneLayout.plHorizontal :
            ret = fBounds.Bottom - fBounds.Top;
            break ;
        }
        return ret;
      }
    }
    /// <summary>
    /// 获取窗体部件缺省的高度尺寸。
    /// </summary>
    protected virtual int DefaultHeight
    {
      get
      {
        int ret = 0;
        int cur = 0;
        // A container's default height is its tallest child's default; a leaf uses fDefaultHeight.
        if (fParts.Count > 0)
        {
          foreach (ObdelixPanePart part in fParts)
          {
            if (part != null)
            {
              cur = part.DefaultHeight;
              if (cur > ret) ret = cur;
            }
          }
        }
        else
          ret = fDefaultHeight;
        return ret;
      }
    }
    /// <summary>
    /// 获取窗体部件缺省的宽度尺寸。
    /// </summary>
    public virtual int DefaultWidth
    {
      get
      {
        int ret = 0;
        if (fParts.Count > 0)
        {
          foreach (ObdelixPanePart part in fParts)
          {
            if (part != null)
            {
              ret += part.DefaultWidth;
            }
          }
        
          // Children plus padding on both ends plus one gap between each pair; e.g. three children
          // of 20 in horizontal layout with offset 4 and gap 1 give 4*2+60+1*2 = 70, and vertical
          // layout uses fBoundsOffsetHeight because the axis runs vertically.
          if (Owner.PaneLayout == ObdelixPaneLayout.plVertical)
            ret = fBoundsOffsetHeight * 2 + ret + fIntervalOffset * (fParts.Count - 1);
          else
            ret = fBoundsOffsetWidth * 2 + ret + fIntervalOffset * (fParts.Count - 1);
        }
        else
          ret = fDefaultWidth;
        return ret;
      }
    }
    /// <summary>
    /// 获取窗体部件必需的宽度尺寸。
    /// </summary>
    public virtual int RequiredWidth
    {
      get
      {
        int ret = 0;
        // Same formula as DefaultWidth, but it sums each child's RequiredWidth; a leaf falls back
        // to fDefaultWidth.
        if (fParts.Count > 0)
        {
          foreach (ObdelixPanePart part in fParts)
          {
            if (part != null)
            {
              ret += part.RequiredWidth;
            }
          }
        
          if (Owner.PaneLayout == ObdelixPaneLayout.plVertical)
            ret = fBoundsOffsetHeight * 2 + ret + fIntervalOffset * (fParts.Count - 1);
          else
            ret = fBoundsOffsetWidth * 2 + ret + fIntervalOffset * (fParts.Count - 1);
        }
        else
          ret = fDefaultWidth;
        return ret;
      }
    }

    #endregion

    #region 方法
    public ObdelixPanePart(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority)
    {
      fParts = new ArrayList();
      fOwner = AOwner;
      fParent = AParent;
      fPriority = APriority;
      fState = ObdelixTaskPaneButtonState.isUp;
      // Both calls are virtual and run from the base constructor, so subclass field initializers
      // have already run but subclass constructor bodies have not.
      Initialize();
      CreateParts();
    }

    /// <summary>
    /// 查找包含光标 <c>ACursorPos</c> 的窗体部件。
    /// </summary>
    internal virtual ObdelixPanePart FindPart(Point ACursorPos)
    {
      ObdelixPanePart ret = null;
      // A container never returns itself; it asks each child in order and returns the first leaf
      // whose bounds contain the point, or null.
      if (fParts.Count > 0)
      {
        foreach (ObdelixPanePart part in fParts)
        {
          ret = part.FindPart(ACursorPos);
          if (ret != null) break;
        }
      }
      else if(fBounds.Contains(ACursorPos))
        ret = this;
      return ret;
    }
    /// <summary>
    /// Returns true if the point hits a leaf in this subtree; every child that misses is reset to
    /// isUp or isDisabled, so only the hit path keeps AState, and each recursion level opens its
    /// own BeginUpdate/EndUpdate pair.
    /// </summary>
    internal bool UpdateState(Point ACursorPos, ObdelixTaskPaneButtonState AState)
    {
      bool hit = false;
      Owner.BeginUpdate();
      try
      {
        if (fParts.Count > 0)
        {
          foreach (ObdelixPanePart part in fParts)
          {
            if (part.UpdateState(ACursorPos, AState))
            {
              hit = true;
            }
            else if (part.Disabled())
            {
              part.State = ObdelixTaskPaneButtonState.isDisabled;
            }
            else
            {
              part.State = ObdelixTaskPaneButtonState.isUp;
            }
          }
        }
        else
        {
          hit = fBounds.Contains(ACursorPos);
          if (hit)
          {
            if (this.Disabled())
            {
              State = ObdelixTaskPaneButtonState.isDisabled;
            }
            else
            {
              State= AState;
            }
          }
        }
      }
      finally
      {
        Owner.EndUpdate();
      }
      return hit;
    }

    internal void ResetState(ObdelixTaskPaneButtonState AState, ObdelixPanePart current)
    {
      ResetState(AState, current, false);
    }

    /// <summary>
    /// Sets every child except current to AState; a selected child is first demoted to isPressed
    /// through the field, bypassing the setter, so parts whose setter holds isSelected can still
    /// change, and detail extends this to grandchildren.
    /// </summary>
    internal void ResetState(ObdelixTaskPaneButtonState AState, ObdelixPanePart current, bool detail)
    {
      foreach (ObdelixPanePart part in fParts)
      {
        if (part != current)
        {
          if (part.State == ObdelixTaskPaneButtonState.isSelected)
          {
            part.fState = ObdelixTaskPaneButtonState.isPressed;
          }
          part.State = AState;
          if (detail)
            part.ResetState(AState, current, detail);
        }
      }
    }

    /// <summary>
    /// Width sums the children along the axis with padding and gaps, as DefaultWidth does, and
    /// height is the tallest child; null entries are skipped.
    /// </summary>
    protected void GetDefaultSize(out int width, out int height)
    {
      width = 0;
      height = 0;
      if (fParts.Count > 0)
      {
        int w, h;
        foreach (ObdelixPanePart part in fParts)
        {
          if (part != null)
          {
            part.GetDefaultSize(out w, out h);
            width += w;
            if (h > height)
              height = h;
          }
        }

        if (Owner.PaneLayout == ObdelixPaneLayout.plVertical)
          width = fBoundsOffsetHeight * 2 + width + fIntervalOffset * (fParts.Count - 1);
        else
          width = fBoundsOffsetWidth * 2 + width + fIntervalOffset * (fParts.Count - 1);
      }
      else
      {
        width = fDefaultWidth;
        height = fDefaultHeight;
      }
    }

    /// <summary>
    /// Same as GetDefaultSize, but it recurses through GetRequiredSize, so overrides such as the
    /// caption's text width take part.
    /// </summary>
    internal virtual void GetRequiredSize(out int width, out int height)
    {
      width = 0;
      height = 0;
      if (fParts.Count > 0)
      {
        int w, h;
        foreach (ObdelixPanePart part in fParts)
        {
          part.GetRequiredSize(out w, out h);
          width += w;
          if (h > height)
            height = h;
        }

        if (Owner.PaneLayout == ObdelixPaneLayout.plVertical)
          width = fBoundsOffsetHeight * 2 + width + fIntervalOffset * (fParts.Count - 1);
        else
          width = fBoundsOffsetWidth * 2 + width + fIntervalOffset * (fParts.Count - 1);
      }
      else
      {
        width = fDefaultWidth;
        height = fDefaultHeight;
      }
    }

    /// <summary>
    /// Depth-first search for the first descendant whose override matches formHandle; base leaves
    /// with no children return null.
    /// </summary>
    internal virtual ObdelixPanePart GetHighlightPart(System.IntPtr formHandle)
    {
      ObdelixPanePart ret = null;
      foreach (ObdelixPanePart part in Parts)
      {
        ret = part.GetHighlightPart(formHandle);
        if (ret != null)
          break;
      }
      return ret;
    }

    #endregion

    #region 资源管理
    /// <summary>
    /// 初始化。
    /// </summary>
    internal virtual void Initialize()
    {
      // Runs before CreateParts; subclasses call this first and then override these defaults.
      fBounds = new Rectangle();
      fDefaultWidth = Owner.TaskButtonWidth;
      fDefaultHeight = Owner.TaskButtonHeight;
      
      // The XP preset fixes the default height at 20 whatever TaskButtonHeight holds.
      if (Owner.Preset == ObdelixTaskPanePreset.tpsXP )
      {
        fDefaultHeight = 20;
      }

      fBoundsOffsetWidth = Owner.TaskButtonOffset;
      fBoundsOffsetHeight = 0;
      fIntervalOffset = 1;
      fFloating = false;
      fState = ObdelixTaskPaneButtonState.isUp;
      if (Disabled())
      {
        fState = ObdelixTaskPaneButtonState.isDisabled;
      }
    }
    /// <summary>
    /// 创建窗体部件。
    /// </summary>
    protected virtual void CreateParts()
    {
    }

    /// <summary>
    /// 删除窗体部件。
    /// </summary>
    protected virtual void DeleteParts()
    {
      // Each child disposes its own subtree before the list is cleared; after Dispose fParts is
      // null and this does nothing.
      if (fParts != null)
      {
        for (int i = 0; i < fParts.Count; i++)
        {
          if (fParts[i] is ObdelixPanePart)
            (fParts[i] as ObdelixPanePart).Dispose();
        }
		 
        fParts.Clear();
      }
    }

    /// <summary>
    /// UpdateBounds consults this; true removes the part and forces another layout pass.
    /// </summary>
    protected virtual bool NeedRemove()
    {
      return false;
    }
    /// <summary>
    /// 设置窗体部件的边界。
    /// </summary>
    protected virtual void UpdateBounds()
    {
      // The outer loop repeats the whole layout when a part reports NeedRemove, because removing
      // it changes the space left for the others.
      bool reUpdate = true;
      ObdelixPanePart curRemove = null;
      while (reUpdate)
      {
        reUpdate = false;
        int neededWidth = 0;
        int iFixed = 0;
        int iFloat = 0;
        ObdelixPanePart anchor;
        // Each pass recounts the fixed widths and floating parts and picks the child with the
        // smallest Priority, the first one on a tie, as the one to drop if the row is too long.
        do
        {
          anchor = null;
          iFixed = 0;
          iFloat = 0;
          foreach (ObdelixPanePart part in fParts)
          {
            if (anchor == null)
            {
              anchor = part;
            }
            else if (part.Priority < anchor.Priority)
            {
              anchor = part;
            }
            if (part.Floating)
            {
              iFloat += 1;
            }
            else
            {
              iFixed += part.DefaultWidth;
            }
          }

          // DefaultWidth is recomputed from the current list, so each removal shrinks it until it
          // fits or the list is empty.
          neededWidth = DefaultWidth;
          if (neededWidth > Width && anchor != null)
          {
            fParts.Remove(anchor);
            if (anchor.Floating)
            {
              iFloat--;
            }
            anchor.Dispose();
            anchor = null;
          }
        } while((neededWidth > Width) && (fParts.Count > 0));

        // Nothing is laid out once every child has been dropped.
        if (fParts.Count <= 0)
          return;
        
        int h, v;
        int cur;
        int avg;
        // Space left for floating parts; e.g. Width 100 in horizontal layout with fixed widths
        // 8+8, padding 0 and three children gives 100-16-0-2 = 82.
        if(Owner.PaneLayout == ObdelixPaneLayout.plVertical)
          avg = Width - iFixed - fBoundsOffsetHeight * 2 - fIntervalOffset * (fParts.Count - 1);
        else
          avg = Width - iFixed - fBoundsOffsetWidth * 2 - fIntervalOffset * (fParts.Count - 1);

        // Each floating part but the last gets avg/iFloat and the last takes what is left, so
        // integer division loses no pixels: 82 over three gives 27, 27, 28.
        cur = avg;
        if (iFloat > 0)
          cur = avg / iFloat;
        // The cursor starts inside the padding, with fBoundsOffsetWidth on X and
        // fBoundsOffsetHeight on Y in both layouts.
        int left = fBounds.Left + fBoundsOffsetWidth;
        int top = fBounds.Top + fBoundsOffsetHeight;
        
        bool floating;

        Rectangle rc;
        foreach (ObdelixPanePart part in fParts)
        {
          // h is the default size along the axis and v the size across it.
          part.GetDefaultSize(out h, out v);
          floating = part.Floating;

          rc = new Rectangle();
          switch (Owner.PaneLayout)
          {
            case ObdelixPaneLayout.plVertical :
              // A stretching part fills the cross axis minus padding; any other part is centred,
              // e.g. bounds width 30 and v 16 place it 7 pixels in.
              if (part.fStretching)
              {
                v = fBounds.Width - fBoundsOffsetWidth * 2;
                rc.X = left;
              }
              else
                rc.X = left + (fBounds.Width - v) / 2;
              rc.Y = top;
              rc.Width = v;
              if (floating)
              {
                if (iFloat == 1)
                  rc.Height = avg;
                else
                {
                  rc.Height = cur;
                  avg -= cur;
                  iFloat--;
                }
              }
              else
                rc.Height = h;
              // A part of zero length does not move the cursor, so no gap is left for it.
              if (rc.Height > 0)
                top = rc.Bottom + fIntervalOffset;
              break;
            case ObdelixPaneLayout.plHorizontal :
              rc.X = left;
              if (part.fStretching)
              {
                v = fBounds.Height - fBoundsOffsetHeight * 2;
                rc.Y = top;
              }
              else
                rc.Y = top + (fBounds.Height - v) / 2;
              rc.Height = v;
              if (floating)
              {
                if (iFloat == 1)
                  rc.Width = avg;
                else
                {
                  rc.Width = cur;
                  avg -= cur;
                  iFloat--;
                }
              }
              else
                rc.Width = h;
              if (rc.Width > 0)
                left = rc.Right + fIntervalOffset;
              break;
          }

          // In both layouts this tests rc.Width; such parts get no bounds, only the last one is
          // remembered for removal after the loop because the list cannot change inside foreach,
          // and only NeedRemove forces another pass.
          if (rc.Width == 0 || part.NeedRemove())
          {
            if (part.NeedRemove())
            {
              reUpdate = true;
            }
            curRemove = part;
            continue;
          }

          // A lone fixed child in horizontal layout is right-aligned so that its right edge sits
          // at fBounds.Right minus the padding; the second line yields the same width.
          if (fParts.Count==1 && !floating && this.Owner.PaneLayout == ObdelixPaneLayout.plHorizontal)
          {
              rc.X = fBounds.Right - rc.Width - fBoundsOffsetWidth;
              rc.Width = fBounds.Right - fBoundsOffsetWidth - rc.Left;
  
          }

          // Assigning Bounds makes the child rebuild and lay out its own subtree.
          part.Bounds = rc;
        }

        if (curRemove != null)
        {
          fParts.Remove(curRemove);
          curRemove.Dispose();
          curRemove = null;
        }
      }
    }
    /// <summary>
    /// Padding used by the size sums and by UpdateBounds, so call it before layout, e.g. from
    /// Initialize.
    /// </summary>
    internal void SetBoundsOffset(int wOffset, int hOffset)
    {
      fBoundsOffsetWidth = wOffset;
      fBoundsOffsetHeight = hOffset;
    }
    
    /// <summary>
    /// Passes the call to every child; base leaves add nothing.
    /// </summary>
    internal virtual void UpdateRegion(Region ARegion, int X, int Y)
    {
      foreach (ObdelixPanePart part in fParts)
      {
        part.UpdateRegion(ARegion, X, Y);
      }
    }
    /// <summary>
    /// 增加窗体部件对象。
    /// </summary>
    /// <param name="ClassPart">试图创建的部件类型。</param>
    /// <param name="Priority">显示的优先次序。</param>
    protected ObdelixPanePart AddPart(Type ClassPart, int Priority)
    {
      // The part type must have a public constructor taking (ObdelixContainerPane, ObdelixPanePart, int),
      // or GetConstructor returns null.
      System.Reflection.ConstructorInfo myInfo =
        ClassPart.GetConstructor(new Type[] { typeof(ObdelixContainerPane),
                                         typeof(ObdelixPanePart), 
                                         typeof(int)});
      // The new part runs its own Initialize and CreateParts before it is added; a type that is
      // not an ObdelixPanePart makes the cast yield null, which is still added.
      ObdelixPanePart ret =
        myInfo.Invoke(new object[] { 
                        Owner,   this, Priority}) as ObdelixPanePart;
      fParts.Add(ret);
      return ret;
    }
    /// <summary>
    /// 增加窗体部件对象。
    /// </summary>
    /// <param name="part">试图创建的部件。</param>
    protected void AddPart(ObdelixPanePart part)
    {
      // Appends an already built part at the end of the list; null is ignored.
      int index = this.Parts.Count;
      if (part != null)
        fParts.Add(part);
    }
    /// <summary>
    /// 按照参数 <c>dc</c> 绘制当前窗体部件。
    /// </summary>
    internal virtual void Paint(Graphics dc)
    {
      // A container draws only its children, in list order; parts that draw themselves override
      // this.
      foreach (ObdelixPanePart part in fParts)
      {
        part.Paint(dc);
      }
    }
    /// <summary>
    /// 按照参数 <c>cl</c> 绘制当前窗体部件的外部框架。
    /// </summary>
    internal void DrawFrame(System.Drawing.Graphics dc, Color cl)
    {
      Pen p = new Pen(cl);
      // Width and height are reduced by one because DrawRectangle includes the far edge pixel,
      // which keeps the frame inside fBounds.
      Rectangle rc = new Rectangle(fBounds.Left, fBounds.Top, fBounds.Width - 1, fBounds.Height - 1);
      dc.DrawRectangle(p, rc);
      p.Dispose();
    }

    /// <summary>
    /// 释放。
    /// </summary>
    public bool Disposed { get { return disposed; } }
    public void Dispose()
    {
      // Clears the owner's selection if it points here, so the owner is not left holding a
      // disposed part; afterwards Disposed is true and the State setter ignores changes.
      if (this.fOwner != null && this.fOwner.SelectedPart == this)
        this.fOwner.SelectedPart = null;
      DeleteParts();
      if (fParts != null)
      {
        fParts.Clear();
        fParts = null;
      }
      if (partsCollection != null) 
      {
        this.partsCollection.Dispose();
        partsCollection = null;
      }
      disposed = true;
    }
    #endregion

    #region 回调方法
    /// <summary>
    /// 鼠标 OnMouseUp 处理自动调用。请不要直接调用。
    /// </summary>
    internal virtual void DoMouseUp(object Sender, int Param, Point MousePt)
    {
      if (clickHandler != null)
      {
        // A click fires only if the part is still pressed at release, that is, DoMouseDown set
        // isPressed and nothing has reset it since.
        if (fState == ObdelixTaskPaneButtonState.isPressed)
          clickHandler(this, new EventArgs());
      }
    }
    /// <summary>
    /// 鼠标 OnMouseDown 处理自动调用。请不要直接调用。
    /// </summary>
    internal virtual void DoMouseDown(object Sender, int Param, Point MousePt)
    {
      // Goes through the State setter, so disabled or disposed parts keep their state.
      this.State = ObdelixTaskPaneButtonState.isPressed;
    }
    /// <summary>
    /// 鼠标 OnMouseHover 处理自动调用。请不要直接调用。
    /// </summary>
    internal virtual void DoMouseHover(object Sender, int Param, Point MousePt)
    {
      this.State = ObdelixTaskPaneButtonState.isFocused;
    }
    /// <summary>
    /// 鼠标 OnMouseDblClick 处理自动调用。请不要直接调用。
    /// </summary>
    internal virtual void DoMouseDblClick(object Sender, int Param, Point MousePt)
    {
      if (dblClickHandler != null)
      {
        dblClickHandler(this, new EventArgs());
      }
    }
    #endregion

    #region
    public event EventHandler OnClick 
    {
      add
      {
        // Lock-free subscription: combine with a snapshot, publish it only if the field still
        // holds that snapshot, and otherwise retry with the newer value so that concurrent changes
        // are not lost.
        EventHandler current = clickHandler;
        EventHandler expected;
        do
        {
          expected = current;
          EventHandler combined = (EventHandler)System.Delegate.Combine(expected, value);
          current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref clickHandler, combined, expected);
        }
        while (current != expected);
      }
      remove
      {
        EventHandler current = clickHandler;
        EventHandler expected;
        do
        {
          expected = current;
          EventHandler combined = (EventHandler)System.Delegate.Remove(expected, value);
          current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref clickHandler, combined, expected);
        }
        while (current != expected);
      }
    }
    public event EventHandler OnDblClick
    {
      add
      {
        // Same compare-and-swap loop as OnClick, applied to the double-click handler.
        EventHandler current = dblClickHandler;
        EventHandler expected;
        do
        {
          expected = current;
          EventHandler combined = (EventHandler)System.Delegate.Combine(expected, value);
          current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref dblClickHandler, combined, expected);
        }
        while (current != expected);
      }
      remove
      {
        EventHandler current = dblClickHandler;
        EventHandler expected;
        do
        {
          expected = current;
          EventHandler combined = (EventHandler)System.Delegate.Remove(expected, value);
          current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref dblClickHandler, combined, expected);
        }
        while (current != expected);
      }
    }
    #endregion
  }

}
