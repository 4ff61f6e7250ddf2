/*
 * Adds to the object wrapper an Outlook item type that is fixed at construction and read back
 * through Type; the parent and the wrapped item pass to the base.
 */
#region

using NetOffice.OutlookApi.Enums;

#endregion

namespace BelvoNor.Oom
{
	#region

	#endregion

	public abstract class OomItemWrapper<TOomItem> : OomObjectWrapper<TOomItem>
	{
		#region Attributes

		private OlItemType _type;

		#endregion

		#region Properties

		public OlItemType Type
		{
			get { return _type; }
		}

		#endregion

		#region Constructors

		public OomItemWrapper(OomObject parent, TOomItem oom, OlItemType type) : base(parent, oom)
		{
			_type = type;
		}

		#endregion
	}
}
