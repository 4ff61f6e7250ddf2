/*
 * Leaf part with a default width of 6 and no horizontal padding, drawn as dots by Owner.DrawDots
 * inside its bounds.
 */
namespace FenveRa.Extensions
{
  using System.Drawing;

  /// <summary>
  /// 表示一个状态图标窗体部件。
  /// </summary>
  internal class ObdelixPanePartDots : ObdelixPanePart
  {
    #region 方法

    public ObdelixPanePartDots(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority):
    base(AOwner, AParent, APriority)
		{
		}
    #endregion

    #region 资源管理
    /// <summary>
    /// 初始化。自动调用，请不要直接调用。
    /// </summary>
    internal override void Initialize()
    {
  		base.Initialize();
      fBoundsOffsetWidth = 0;
      fDefaultWidth = 6;
    }
    /// <summary>
    /// 设置参数 <c>Rectangle</c> 为边界。使用该函数将重新绘制状态图标。
    /// </summary>
    internal override Rectangle Bounds
    {
      get { return base.Bounds; }
      set 
      {
        // Passes through only when both conditions hold; otherwise the rectangle moves down one
        // pixel with its height kept, so the bottom edge moves too.
        if (Owner.NewDesign && Owner.IsMinimizedState())
        {
          base.Bounds = value;
          return;
        }
        base.Bounds = new Rectangle(
          value.X, value.Y + 1, value.Width, value.Height);
        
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
      Owner.DrawDots(dc, Bounds);
    }
    #endregion
  }

}
