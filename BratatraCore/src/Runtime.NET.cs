/*
 * Reports the current run mode, which is Production unless ModeOverride has been set.
 */
namespace Bratatra.Core
{
	public static class Runtime
	{
		#region Public Properties

		public static RuntimeMode Mode { get { return (ModeOverride != null) ? (RuntimeMode)ModeOverride : RuntimeMode.Production; } }

		public static RuntimeMode? ModeOverride { get; set; }

		#endregion
	}
}
