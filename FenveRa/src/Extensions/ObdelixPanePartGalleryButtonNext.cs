/*
 * Leaf button that advances the owner's StartIndex by one when clicked. It asks to be removed
 * during layout once the visible items reach the end of Owner.PaneItems, and it picks its glyph
 * index from the design and the layout.
 */
namespace FenveRa.Extensions
{
  using System;

  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// 表示一个库窗体中的前进按钮。
  /// </summary>
  internal class ObdelixPanePartGalleryButtonNext : ObdelixPanePart
  {
    #region 方法

    public ObdelixPanePartGalleryButtonNext(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority):
      base(AOwner, AParent, APriority)
		{
		}
    #endregion

    #region 内部方法
    private void DoAction(object sender, EventArgs args)
    {
      Owner.StartIndex = (Owner.StartIndex + 1);
    }

    internal override void Initialize()
    {
  		base.Initialize();

      fDefaultWidth = 8;
      if (Owner.NewDesign)
        fDefaultWidth = 11;
      fStretching = true;
      fDefaultHeight = Owner.HeaderHeight - 5;
      OnClick += new EventHandler(DoAction);
    }

    protected override bool NeedRemove()
    {
      bool ret = false;
      // Only a button whose parent is a gallery is ever removed; elsewhere this stays false.
      if (this.fParent is ObdelixPanePartGallery)
      { 
        ObdelixPanePartGalleryItems items = 
        (this.fParent as ObdelixPanePartGallery).fGalleryItems;
        if (items != null && items.Parts !=null && Owner.PaneItems != null)
        {
          // E.g. StartIndex 3 with 4 visible items: with 7 pane items 3+4 >= 7 removes the button,
          // and with 8 items it stays.
          ret = Owner.StartIndex + items.Parts.Count >= Owner.PaneItems.Count; 
        }
      }
 
      return ret;
    }

    #endregion

    #region 资源管理
    /// <summary>
    /// 返回窗体部件的预设宽度。自动调用，请不要直接调用。
    /// </summary>
    public override int DefaultWidth
    {
      get 
      { 
        return base.DefaultWidth;
      }
    }
    #endregion

    #region 绘制
    /// <summary>
    /// 绘制处理，自动调用。请不要直接调用。
    /// </summary>
    /// <param name="dc"><see cref="System.Drawing.Graphics"/> 对象。</param>
    internal override void Paint(Graphics dc)
    {
      
      // The glyph index is 7 in the new design; in the old one it is 11 for vertical layout, 9 for
      // horizontal and 8 for any other layout.
      int i = 8;
      if (Owner.NewDesign)
        i = 7;
      else
      switch (Owner.PaneLayout)
      {
        case ObdelixPaneLayout.plVertical:
          i += 3;
          break;
        case ObdelixPaneLayout.plHorizontal:
          i += 1;
          break;
      }
      Owner.DrawPaneButton(
        dc, Bounds,      
        i,
        State,
        DockStyle.Fill);
    }
    #endregion
  }
}
