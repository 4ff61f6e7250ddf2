/*
 * Leaf button that moves the owner's StartIndex back by one when clicked. It draws through
 * Owner.DrawPaneButton and asks to be removed during layout once StartIndex is 0 or less.
 */
namespace FenveRa.Extensions
{
  using System;

  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// 表示一个库窗体中的后退按钮。
  /// </summary>
  internal class ObdelixPanePartGalleryButtonBack : ObdelixPanePart
  {
    #region 方法

    public ObdelixPanePartGalleryButtonBack(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority):
    base(AOwner, AParent, APriority)
		{
		}
    #endregion

    #region 内部方法
    private void DoAction(object sender, EventArgs args)
    {
      Owner.StartIndex -= 1;
    }

    internal override void Initialize()
    {
  		base.Initialize();

      // 8 pixels wide by default, 11 in the new design.
      fDefaultWidth = 8;
      if (Owner.NewDesign)
        fDefaultWidth = 11;

      fStretching = true;
      fDefaultHeight = Owner.HeaderHeight - 5;
      // Subscribed in Initialize, which the base constructor calls once per instance.
      OnClick += new EventHandler(DoAction);
    }

    protected override bool NeedRemove()
    {
      // True makes the parent's UpdateBounds remove this button and lay the rest out again.
      return Owner.StartIndex <= 0;      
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
      
      // The glyph index is 10 in the old design with vertical layout and 8 in every other case.
      int i = 8;
      if (Owner.NewDesign)
        i = 8;
      else
        if (Owner.PaneLayout == ObdelixPaneLayout.plVertical)
          i += 2;

      Owner.DrawPaneButton(
        dc, Bounds,      
        i,
        State,
        DockStyle.Fill);
    }
    #endregion
  }
}
