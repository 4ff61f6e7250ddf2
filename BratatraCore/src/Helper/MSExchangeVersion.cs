using System.Collections.Generic;

namespace Bratatra.Core.Helper
{
	/// <summary>
	/// List of popular Microsoft Exchange versions. Note that exchange does not make a clear
	/// distinction between major breaking versions such as Exchange 2007 and 2010 as well as minor
	/// version such as Exchange 2010 SP1, 2010 SP2 ... 
	/// </summary>
	public enum MSExchangeVersion
	{
		Unknown,
		Exchange2007,
		Exchange2007_SP1,
		Exchange2007_SP2,
		Exchange2007_SP3,
		Exchange2010,
		Exchange2010_SP1,
		Exchange2010_SP2,
		Exchange2010_SP2_RU4,
		Exchange2010_SP3,
		Exchange2013,
	}
}
