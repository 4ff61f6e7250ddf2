namespace FenveRa.Extensions
{
  using System;

  using System.Drawing;

  /// <summary>
  /// 表示一个库项目的图标。
  /// </summary>
  internal class ObdelixPanePartGalleryItemIcon : ObdelixPanePart
  {
    /// <summary>
    /// 创建 <see cref="ObdelixPanePartGalleryItemIcon"/> 的一个实例。
    /// </summary>
    /// <param name="AOwner">内容窗体。</param>
    /// <param name="AParent">父窗体。</param>
    /// <param name="APriority">显示的优先级。</param>
    public ObdelixPanePartGalleryItemIcon(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority):
      base(AOwner, AParent, APriority)
		{
		}
    #region 内部方法
    internal override void Initialize()
    {
  		base.Initialize();

      // The icon size comes from the owner's icon size, not from the task button size.
      fDefaultHeight = Owner.TaskIconHeight;
      fDefaultWidth = Owner.TaskIconWidth;
    }
    #endregion

    #region 绘制
    /// <summary>
    /// 绘制处理，自动调用。请不要直接调用。
    /// </summary>
    /// <param name="dc"><see cref="System.Drawing.Graphics"/> 对象。</param>
    internal override void Paint(Graphics dc)
    {
      // The parent item's IndexOf gives the gallery item index used to pick the icon.
      Owner.DrawIconIndex(dc, fBounds, fParent.IndexOf());
    }
    #endregion
  }
}
