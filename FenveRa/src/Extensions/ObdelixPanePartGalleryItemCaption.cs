/*
 * Floating, stretching text leaf whose default width of 0 lets it take the space its item has
 * left. It draws the parent item's text, looked up by the parent's index and drawn with the
 * parent's state.
 */
namespace FenveRa.Extensions
{
  using System;

  using System.Drawing;

  /// <summary>
  /// 表示一个库项目中的文本。
  /// </summary>
  internal class ObdelixPanePartGalleryItemCaption : ObdelixPanePart
  {
    #region 方法
    public ObdelixPanePartGalleryItemCaption(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority):
    base(AOwner, AParent, APriority)
		{
		}
    #endregion

    #region 内部方法
    internal override void Initialize()
    {
  		base.Initialize();

      fFloating = true;
      fStretching = true;
      fDefaultWidth = 0;
      fDefaultHeight = Owner.HeaderHeight - 5;
    }
    #endregion

    #region 资源管理
    /// <summary>
    /// 获得窗体部件必需的宽度尺寸。
    /// </summary>
    public override int RequiredWidth
    {
      // Measured text width plus the 1-pixel gap from base Initialize, e.g. text 40 wide gives 41.
      get { return Owner.GetItemTextSize(fParent.IndexOf()).Width + fIntervalOffset; }
    }

    /// <summary>
    /// 获取窗体部件必需的尺寸。
    /// </summary>
    internal override void GetRequiredSize(out int width, out int height)
    {
      // The base call only assigns the out parameters, and both are then overwritten.
      base.GetRequiredSize(out width, out height);
      width = this.RequiredWidth;
      height = fDefaultHeight;
    }
    #endregion

    #region 绘制
    /// <summary>
    /// 绘制处理，自动调用。请不要直接调用。
    /// </summary>
    /// <param name="dc"><see cref="System.Drawing.Graphics"/> 对象。</param>
    internal override void Paint(Graphics dc)
    {
      Owner.DrawPaneTextIndex(dc, fBounds, fParent.IndexOf(), fParent.State);
    }
    #endregion
  }
}
