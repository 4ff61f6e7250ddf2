/*
 * Leaf part drawn as a pane button through Owner.DrawPaneButton, using fPaneButton (None after
 * Initialize) and the current State. It has no horizontal padding and is 2 pixels wider by default
 * than the owner's task button.
 */
namespace FenveRa.Extensions
{
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// 表示一个窗体按钮的窗体部件。
  /// </summary>
  internal class ObdelixPanePartButton : ObdelixPanePart
  {
    #region 成员

    /// <summary>
    /// 标明部件的显示类型。
    /// </summary>
    protected ObdelixTaskPaneButton fPaneButton;

    #endregion

    #region 方法

    public ObdelixPanePartButton(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority):
      base(AOwner, AParent, APriority)
		{
		}
    #endregion

    #region 资源管理
    /// <summary>
    /// 设置参数 <c>Rectangle</c> 为边界。使用该函数将重新绘制按钮件。
    /// </summary>
    internal override Rectangle Bounds
    {
      get { return base.Bounds; }
      set 
      {
        // Bounds pass through unchanged in the new design or the minimized state; otherwise the
        // top moves down one pixel and the bottom stays, e.g. Y 10, height 20 becomes Y 11, height
        // 19.
        if (Owner.NewDesign || Owner.IsMinimizedState())
        {
          base.Bounds = value;
          return;
        }

        value.Y += 1;
        value.Height -= 1;
        base.Bounds = value;
      }
    }
    /// <summary>
    /// 初始化已包含的内部组件。自动调用，请不要直接调用。
    /// </summary>
    internal override void Initialize()
    {
  		base.Initialize();

      fBoundsOffsetWidth = 0;
      fDefaultWidth += 2;
      fFloating = false;
      fPaneButton = ObdelixTaskPaneButton.None;
    }
    #endregion

    #region 绘制
    /// <summary>
    /// 绘制处理，自动调用。请不要直接调用。
    /// </summary>
    /// <param name="dc"><see cref="System.Drawing.Graphics"/> 对象。</param>
    internal override void Paint(Graphics dc)
    {
      Owner.DrawPaneButton(
        dc, Bounds,      
        (int)fPaneButton,
        State,
        DockStyle.Fill);
    }
    #endregion
  }

}
