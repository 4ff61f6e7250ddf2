namespace Bratatra.Core.Analytics
{
	/// <summary>
	/// A measured value; no back end sends metrics yet.
	/// </summary>
	public class AnalyticsMetric
	{
	}
}
