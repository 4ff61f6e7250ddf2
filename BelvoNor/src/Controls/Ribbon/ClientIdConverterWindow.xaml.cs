using System.ComponentModel;
using System.Windows;
using Bratatra.Core.Helpers;
using Vallenex.Core.Analytics;
using BelvoNor.Helpers.WPF;

namespace BelvoNor.Controls.Ribbon
{
	/// <summary>
	/// Support tool: turns an email address into the ClientID the analytics hits carry, and back.
	/// </summary>
	public partial class ClientIdConverterWindow : Window, INotifyPropertyChanged
	{
		private string _email;
		private string _clientid;
		private DelegateCommand _toclientid;
		private DelegateCommand _toemail;

		public ClientIdConverterWindow()
		{
			InitializeComponent();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string EMail
		{
			get { return _email; }
			set { _email = value; PropertyHelper.Raise(PropertyChanged, this, () => EMail); }
		}

		public string ClientID
		{
			get { return _clientid; }
			set { _clientid = value; PropertyHelper.Raise(PropertyChanged, this, () => ClientID); }
		}

		public DelegateCommand ToClientIdCommand
		{
			get { return _toclientid ?? (_toclientid = new DelegateCommand(p => ClientID = GASettings.EncryptUserPropertyValue(EMail ?? string.Empty))); }
		}

		public DelegateCommand ToEMailCommand
		{
			get
			{
				return _toemail ?? (_toemail = new DelegateCommand(p =>
				{
					string email;
					EMail = GASettings.DecryptUserPropertyValue(ClientID ?? string.Empty, out email) ? email : "(not a ClientID)";
				}));
			}
		}
	}
}
