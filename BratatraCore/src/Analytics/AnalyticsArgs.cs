using System.Collections.Generic;

namespace Bratatra.Core.Analytics
{
	/// <summary>
	/// Inherited List methods still add items without this filter.
	/// </summary>
	public class AnalyticsArgs : List<AnalyticsArg>
	{
		#region Public Methods

		//--- A wrapper for List::Add() that filters empty input
		public bool Add(string name, string value)
		{
			// An empty value string is accepted; only a null value or empty name is rejected.
			if (string.IsNullOrEmpty(name) || value == null) return false;
			Add(new AnalyticsArg(name, value));
			return true;
		}

		#endregion
	}
}
