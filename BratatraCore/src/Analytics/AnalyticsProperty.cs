/*
 * Names the app, user, locale, location, operating system, device and network properties known to
 * analytics code.
 */
namespace Bratatra.Core.Analytics
{
	public enum AnalyticsProperty
	{
		AppName,
		AppVersion,
		User,
		Language,
		Country,
		StateProvice,
		City,
		TimeZone,
		OperatingSytemName,
		OperatingSytemVersion,
		DeviceModel,
		DeviceName,
		NetworkProvider,
		NetworkAddress,
		ClientId,
		ApplicationName,
		ApplicationVersion,
		OperatingSystem,
		UserLanguage,
	}
}
