/*
 * Holds one analytics name/value pair; AnalyticsArgs refuses pairs with an empty name or a null
 * value.
 */
namespace Bratatra.Core.Analytics
{
	public class AnalyticsArg
	{
		#region Constructor

		public AnalyticsArg()
		{
		}

		public AnalyticsArg(string name, string value)
		{
			Name = name;
			Value = value;
		}

		#endregion

		#region Public Data

		public string Name { get; set; }
		public string Value { get; set; }

		#endregion
	}
}
