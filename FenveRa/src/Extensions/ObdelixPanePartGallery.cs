/*
 * Floating, stretching container holding a back button, the item strip and a next button in that
 * order. With priorities 2, 0 and 1, UpdateBounds drops the item strip first, then the next
 * button, when room runs short.
 */
namespace FenveRa.Extensions
{
  /// <summary>
  /// 表示一个框架窗体。
  /// </summary>
  internal class ObdelixPanePartGallery : ObdelixPanePart
  {
    #region 成员
    /// <summary>
    /// 保存库窗口。
    /// </summary>
    internal ObdelixPanePartGalleryItems  fGalleryItems;
    #endregion

    #region 方法
    public ObdelixPanePartGallery(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority):
      base(AOwner, AParent, APriority)
    {
    }
    #endregion

    #region 内部方法
    /// <summary>
    /// 初始化。自动调用，请不要直接调用。
    /// </summary>
    internal override void Initialize()
    {
  		base.Initialize();

      fFloating = true;
      // No padding, so the children use the gallery's full bounds.
      SetBoundsOffset(0, 0);
      fGalleryItems = null;
      fStretching = true;
      fDefaultHeight = Owner.HeaderHeight - 5;
    }
    /// <summary>
    /// 创建组件。
    /// </summary>
    protected override void CreateParts()
    {
      base.CreateParts();

		// Kept in a field so the next button's NeedRemove can read how many items are visible; it
		// is added with the part overload so that it sits between the two buttons.
		fGalleryItems = new ObdelixPanePartGalleryItems(Owner, this, 0);
 
      AddPart(typeof(ObdelixPanePartGalleryButtonBack), 2);
      this.AddPart(fGalleryItems);
      AddPart(typeof(ObdelixPanePartGalleryButtonNext), 1);
    }
    #endregion
  }
}
