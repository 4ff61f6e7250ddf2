/*
 * Represents one gallery entry bound to an item index; IntCreateParts stores the index and builds
 * an optional icon child and a caption child. The whole entry is a single hit target, and IndexOf
 * returns the item index, which the caption and icon use to fetch their content. A click calls
 * Owner.DoActionShowForm, the selected state sticks in the setter, and a window handle in
 * FormHandle lets GetHighlightPart find the entry.
 */
namespace FenveRa.Extensions
{
  using System;

  using System.Drawing;

  /// <summary>
  /// 表示一个库窗体中的项目。
  /// </summary>
  internal class ObdelixPanePartGalleryItem : ObdelixPanePart
  {
    #region 成员
    /// <summary>
    /// 试图显示项目的窗体句柄。
    /// </summary>
    internal System.IntPtr FormHandle = System.IntPtr.Zero;
    /// <summary>
    /// 保存项目索引。
    /// </summary>
    private int fCurrentItemIndex = -1;
    #endregion

    #region 方法
    public ObdelixPanePartGalleryItem(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority):
      base(AOwner, AParent, APriority)
    {
    }
    #endregion

    #region 内部方法
    /// <summary>
    /// 初始化已包含的内部组件。自动调用，请不要直接调用。
    /// </summary>
    internal override void Initialize()
    {
  		base.Initialize();

      fFloating = true;
      fStretching = true;
      fBoundsOffsetWidth = 0;
      fBoundsOffsetHeight = 0;
      // Padding of 4 goes on the layout axis only, and children are spaced 4 apart.
      switch (Owner.PaneLayout)
      {
        case ObdelixPaneLayout.plVertical:
          fBoundsOffsetHeight = 4;
          break;
        case ObdelixPaneLayout.plHorizontal:
          fBoundsOffsetWidth = 4;
          break;
      }
      fIntervalOffset = 4;
      fDefaultHeight = Owner.HeaderHeight - 5;
      OnClick += new EventHandler(Owner.DoActionShowForm);
    }
    #endregion

    #region 资源管理

    /// <summary>
    /// The item index rather than the position in the parent; children call fParent.IndexOf() to
    /// fetch this item's text and icon.
    /// </summary>
    public override int IndexOf()
    {
      return fCurrentItemIndex;
    }

    /// <summary>
    /// 设置或检索项目的状态。
    /// </summary>
    internal override ObdelixTaskPaneButtonState State
    {
      get 
      {
        return base.State;
      }
      set
      {
        // Once the state is isSelected the setter no longer changes it but still calls
        // CanvasChanged; ResetState demotes it through the field to release it.
        if (fState != value && !Disabled())
        {
          if (fState != ObdelixTaskPaneButtonState.isSelected)
            fState = value;
          Owner.CanvasChanged();
        }
      }
    }

    /// <summary>
    /// 返回窗体部件的预设宽度。自动调用，请不要直接调用。
    /// </summary>
    public override int DefaultWidth
    {
      get 
      { 
        int ret = 0;
        // Padding on one side plus the first child's default, the icon when it exists; e.g.
        // horizontal layout with a 16-pixel icon gives 4+16 = 20, and since the caption's default
        // is 0 an item without an icon reports only the padding.
        if (fParts.Count > 0)
        {
          if (Owner.PaneLayout == ObdelixPaneLayout.plVertical )
            ret = fBoundsOffsetHeight + this.Parts[0].DefaultWidth;
          else
            ret = fBoundsOffsetWidth + this.Parts[0].DefaultWidth;
        }
        else
          ret = fDefaultWidth;
        return ret;
      }
    }
    /// <summary>
    /// 按照参数 <c>ACursorPos</c> 查找窗体部件。
    /// </summary>
    internal override ObdelixPanePart FindPart(Point ACursorPos)
    {
      ObdelixPanePart ret = null;
      // Children are not searched, so a hit anywhere in the item returns the item itself.
      if (fBounds.Contains(ACursorPos))
          ret = this;
      return ret;
    }
    /// <summary>
    /// 自动调用。请不要直接调用。
    /// </summary>
    protected override void CreateParts()
    {
      // During construction the index is still -1 from its field initializer, so nothing is built;
      // children appear through IntCreateParts or a later Bounds assignment, which rebuilds from
      // the stored index.
      if (fCurrentItemIndex >= 0)
      {
        base.CreateParts();
        if (Owner.EnableIcon(fCurrentItemIndex)) 
        {
          AddPart(typeof(ObdelixPanePartGalleryItemIcon), 2);
        }

        AddPart(typeof(ObdelixPanePartGalleryItemCaption), 1);
      }
    }
    /// <summary>
    /// 按照参数 <c>index</c> 创建窗体部件。
    /// </summary>
    internal void IntCreateParts(int index)
    {
      // The index must be stored first because CreateParts reads it.
      this.CurrentItemIndex = index;
      CreateParts();
    }
    #endregion

    #region 绘制
    /// <summary>
    /// 绘制处理，自动调用。请不要直接调用。
    /// </summary>
    /// <param name="dc"><see cref="System.Drawing.Graphics"/> 对象。</param>
    internal override void Paint(Graphics dc)
    {
        // The background is drawn first, then the icon and caption on top.
        Owner.DrawGalleryItem(dc, fBounds, fCurrentItemIndex, State, 1.0f);
      base.Paint(dc);
    }
    #endregion

    #region 公共属性
    /// <summary>
    /// 获取或设置窗体部件的索引。
    /// </summary>
    internal int CurrentItemIndex
    {
      get { return fCurrentItemIndex; }
      set 
      {
        fCurrentItemIndex = value;
        // For the active index the state is copied from fFixedState through the field, which skips
        // the setter and its repaint request.
        if (Owner.IsActiveIndex(fCurrentItemIndex))
        {
          fState = fFixedState;
        }
      }
    }

    internal override ObdelixPanePart GetHighlightPart(System.IntPtr formHandle)
    {
      // Matches only this item's own FormHandle.
      if (this.FormHandle == formHandle)
        return this;
      return null;
    }
    #endregion
  }

}
