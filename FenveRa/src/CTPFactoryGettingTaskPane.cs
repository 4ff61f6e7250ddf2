/*
 * A shared instance's callback stores the supplied factory object on
 * FenveRaManager.CurrentInstance.ctpFactory, logging the message of any exception instead of
 * rethrowing it.
 */
using System;

namespace FenveRa{
	public class CTPFactoryGettingTaskPane
	{
		public static CTPFactoryGettingTaskPane Instance = new CTPFactoryGettingTaskPane();

		public void CTPFactoryAvailable(Object CTPFactoryInst)
		{
			try
			{
				FenveRaManager.CurrentInstance.ctpFactory = CTPFactoryInst;
			}
			catch(Exception e)
			{
				Log.AddException(e.Message, "CTPFactoryGettingTaskPane.CTPFactoryAvailable");
			}
		}
	}
}
