using System.Diagnostics;
using System.Windows.Controls;
using BelvoNor.Helpers.WPF;
using BelvoNor.Oom;

namespace BelvoNor.Dialog
{
	/// <summary>
	/// Action of the licence-expired notification: purchase (opens the purchase page), check the
	/// licence again, or sign out. The licence checker's answer replaces the notification.
	/// </summary>
	public partial class PurchaseLicenseDialog : UserControl
	{
		private readonly LicenseChecker _licenseChecker;
		private DelegateCommand _purchasecmd;
		private DelegateCommand _checkcmd;
		private DelegateCommand _signoutcmd;

		public PurchaseLicenseDialog(LicenseChecker licenseChecker)
		{
			_licenseChecker = licenseChecker;
			InitializeComponent();
		}

		public string PurchaseText { get { return Properties.Resources.PurchaseDlg_Purchase; } }
		public string CheckAgainText { get { return Properties.Resources.PurchaseDlg_CheckAgain; } }
		public string SignOutText { get { return Properties.Resources.PurchaseDlg_SignOut; } }

		public DelegateCommand PurchaseCommand
		{
			get { return _purchasecmd ?? (_purchasecmd = new DelegateCommand(p => Process.Start(ZoominSettings.PurchaseUrl))); }
		}

		public DelegateCommand CheckAgainCommand
		{
			get { return _checkcmd ?? (_checkcmd = new DelegateCommand(p => _licenseChecker.CheckLicenseManually())); }
		}

		public DelegateCommand SignOutCommand
		{
			get { return _signoutcmd ?? (_signoutcmd = new DelegateCommand(p => _licenseChecker.SignOut())); }
		}
	}
}
