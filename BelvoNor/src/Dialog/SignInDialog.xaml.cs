/*
 * A WPF user control that handles both signing in and creating an account, switched by `_trial`.
 * Every header, prompt, button text and link visibility is computed from `_trial`, and the `Trial`
 * setter raises change notifications for all of them so the bound view refreshes when the user
 * toggles modes. The sign-in command reads the password box, validates the input, stores the
 * credentials in settings, disables the control and hands the request to the license checker. The
 * checker's callback re-enables the control and either raises the close-notification routed
 * command or shows a message chosen by `SetMessage`.
 */
using System;
using System.Linq.Expressions;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Bratatra.Core.Helpers;
using BelvoNor.Helpers.WPF;
using BelvoNor.LicenseService;
using BelvoNor.Oom;
using BelvoNor.Properties;
using BelvoNor.Commands;
using Vallenex.Core;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;

namespace BelvoNor.Dialog
{
	/// <summary>
	/// Interaction logic for SignInDialog.xaml
	/// </summary>
	public partial class SignInDialog : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// True means account-creation mode and false means sign-in mode; every text and visibility
		/// getter reads this field directly.
		/// </summary>
		private bool _trial;
		private string _email = "";
		private string _password = "";
		/// <summary>
		/// Stays null until a validation failure or a mapped result code sets it.
		/// </summary>
		private string _message;

		/// <summary>
		/// Each command is created on first read of its property and then cached.
		/// </summary>
		private DelegateCommand _signincmd;
		private DelegateCommand _alreadycmd;
		private DelegateCommand _noaccountcmd;
		private DelegateCommand _forgotpasscmd;

		private readonly LicenseChecker _licenseChecker;

		public SignInDialog(bool trial, LicenseChecker licenseChecker)
		{
			_trial = trial;
            _licenseChecker = licenseChecker;

			InitializeComponent();

			// initialize email address field
			Email = ZoominSettings.AuthenticationEmail;
		}

		/// <summary>
		/// Chains to the first constructor, then shows the message for the given code; codes that
		/// `SetMessage` does not map leave `Message` null.
		/// </summary>
		public SignInDialog(bool trial, LicenseChecker licenseChecker, LicenseService.OperationResult.ResultCode rCode) : this(trial, licenseChecker)
		{
            SetMessage(rCode);
		}

		private bool Trial 
		{
			get
			{
				return _trial; 
			}
			set 
			{
				// Raises notifications only on a real change, covering all seven getters derived
				// from `_trial`, since none of them has a setter to raise its own.
				if (value != _trial)
				{
					_trial = value;

					// update related gui elements
					PropertyHelper.Raise(PropertyChanged, this, () => HeaderText);
					PropertyHelper.Raise(PropertyChanged, this, () => EMailPromptText);
					PropertyHelper.Raise(PropertyChanged, this, () => PasswordPromptText);
					PropertyHelper.Raise(PropertyChanged, this, () => SignButtonText);
					PropertyHelper.Raise(PropertyChanged, this, () => AlreadyHaveAccountVisibility);
					PropertyHelper.Raise(PropertyChanged, this, () => DoNotHaveAccountVisibility);
					PropertyHelper.Raise(PropertyChanged, this, () => ForgotPasswordVisibility);
				}
			}
		}

		public string HeaderText 
		{ 
			get 
			{ 
				// These four text getters return an account-creation resource when `_trial` is
				// true and a sign-in resource otherwise.
				if (_trial)
				    return Properties.Resources.SignInDlg_CreateAccount;
				else
					return Properties.Resources.SignInDlg_SignInAccount;
			} 
		}

		public string EMailPromptText
		{
			get 
			{
                if (_trial)
                    return Properties.Resources.SignInDlg_EmailAddressAccount;
                else
                    return Properties.Resources.SignInDlg_EmailAddress;
			}
			
		}

		public string PasswordPromptText
		{
			get 
			{ 
				if (_trial)
				    return Properties.Resources.SignInDlg_PasswordAccount;
				else
					return Properties.Resources.SignInDlg_Password;
			} 
		}

		public string SignButtonText
		{
			get
			{
				if (_trial)
					return Properties.Resources.SignInDlg_SignupButton;
				else
					return Properties.Resources.SignInDlg_SigninButton;
			}
		}

		public string Email 
		{
			get
			{
				return _email;
			}
			set 
			{
				if (_email != value)
				{
					_email = value;
					PropertyHelper.Raise(PropertyChanged, this, () => Email);
				}
			}
		}

		public string Password
		{
			get
			{
				return _password;
			}
			set 
			{
				if (_password == value)
					return;
				_password = value;
				PropertyHelper.Raise(PropertyChanged, this, () => Password);
			}
		}

		public string Message
		{
			get
			{
				return _message;
			}
			set 
			{
				if (_message == value)
					return;
				_message = value;
				PropertyHelper.Raise(PropertyChanged, this, () => Message);
			}
		}

		public Visibility AlreadyHaveAccountVisibility
		{
			get
			{
				// In account-creation mode only the "already have account" link shows; in sign-in
				// mode it collapses and the other two links show.
				if (_trial)
					return Visibility.Visible;
				else
					return Visibility.Collapsed;
			}
		}

		public Visibility DoNotHaveAccountVisibility
		{
			get
			{
				if (_trial)
					return Visibility.Collapsed;
				else
					return Visibility.Visible;
			}
		}

		public Visibility ForgotPasswordVisibility
		{
			get
			{
				if (_trial)
					return Visibility.Collapsed;
				else
					return Visibility.Visible;
			}
		}

		public DelegateCommand SignInCommand
		{
			get
			{
				return _signincmd ?? (_signincmd = new DelegateCommand(ExecuteSignInCommand));
			}
		}

		/// <summary>
		/// The password comes from the password box's `SecurePassword`, not from the `Password`
		/// property. The email is checked first, and the password only in creation mode. Any
		/// failure sets `Message` and returns with the control still enabled.
		/// </summary>
		private void ExecuteSignInCommand(object parameter)
		{
			var pass = ConvertToUnsecureString(xm_password.SecurePassword);

			// validate email address
			if (!SmtpAddress.IsValidSmtpAddress(Email))
			{
				Message = Properties.Resources.SignInDlg_MalformedEmailMessage;
				return;
			}

			// if account creation, validate password
			if (Trial)
				if (!IsPasswordValid(pass))
				{
					Message = Properties.Resources.SignInDlg_InvalidPasswordMessage;
					return;
				}

			// save entered credentials for convenience
			ZoominSettings.SetCredentials(Email, pass);

			// disable dialog while processing	
			IsEnabled = false;

			// process request
			if(Trial) 
				_licenseChecker.CreateAccount(Email, pass, OnOperationResult);
			else
				_licenseChecker.Authenticate(Email, pass, OnOperationResult);
		}

		/// <summary>
		/// Copies the secure string into an unmanaged Unicode buffer and reads it back as a managed
		/// string. Returns null for null input or for any exception during the copy.
		/// </summary>
		private static string ConvertToUnsecureString(SecureString securestr)
		{
			if (securestr == null)
				return null;

			IntPtr unmanagedString = IntPtr.Zero;
			try
			{
				unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securestr);
				return Marshal.PtrToStringUni(unmanagedString);
			}
			catch(Exception e)
			{
				e.NOOP();
				return null;
			}
			finally
			{
				// Runs on both the success and exception paths, so the unmanaged copy is zeroed
				// and freed before the method returns.
				Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
			}
		}

		/// <summary>
		/// Requires at least 8 characters with at least one letter and one digit: "abcdefg1"
		/// passes, "abcdefgh" fails for lack of a digit, and "abc123" fails on length.
		/// </summary>
		private bool IsPasswordValid(string password)
		{
            return (password.Length >= 8) && HasACombinationOfLettersAndNumbers(password);
		}

		private bool HasACombinationOfLettersAndNumbers(string password)
		{
            var foundLetter = false;
            var foundNumber = false;
            foreach (var c in password)
            {
                // OR-assignment keeps each flag set once found; the loop scans every character
                // without stopping early. `IsLetter` accepts any Unicode letter.
                foundLetter |= Char.IsLetter(c);
                foundNumber |= Char.IsDigit(c);
            }
			return foundLetter && foundNumber;
		}

		public DelegateCommand AlreadyHaveAccountCommand
		{
			get
			{
				return _alreadycmd ?? (_alreadycmd = new DelegateCommand(ExecuteAlreadyHaveAccountCommand));
			}
		}

		private void ExecuteAlreadyHaveAccountCommand(object parameter)
		{
			// The `Trial` setter refreshes the bound texts; the current `Message` is left as it
			// is.
			Trial = false;
		}

		public DelegateCommand DoNotHaveAccountCommand
		{
			get
			{
				return _noaccountcmd ?? (_noaccountcmd = new DelegateCommand(ExecuteDoNotHaveAccountCommand));
			}
		}

		private void ExecuteDoNotHaveAccountCommand(object parameter)
		{
			Trial = true;
		}

		public DelegateCommand ForgotPasswordCommand
		{
			get
			{
				return _forgotpasscmd ?? (_forgotpasscmd = new DelegateCommand(ExecuteForgotPasswordCommand));
			}
		}

		private void ExecuteForgotPasswordCommand(object parameter)
		{
			// open browser window after filling email
			var email = ZoominSettings.AuthenticationEmail ?? "";
			Process.Start(ZoominSettings.ForgotPasswordUrl + "?email_address=" + Uri.EscapeDataString(email));
		}

		// INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		// LicenseChecker callback
		private void OnOperationResult(OperationResult.ResultCode rCode)
		{
			// Success raises the close-notification routed command from this control; any other
			// code goes to `SetMessage`.
			if (rCode == OperationResult.ResultCode.Success)
				ZoominCommands.RaiseRoutedCommand(this, ZoominCommands.CloseNotification, null);
			else
				SetMessage(rCode);
            IsEnabled = true;
		}

		// set gui feedback message according to resultcode
		private void SetMessage(OperationResult.ResultCode rCode)
		{
			// Codes not listed here leave the current `Message` unchanged.
			if (rCode == OperationResult.ResultCode.UserAlreadyExists)
				Message = Properties.Resources.SignInDlg_AccountAlreadyTakenMessage;
			else if (rCode == OperationResult.ResultCode.InvalidMailAddress)
				Message = Properties.Resources.SignInDlg_MalformedEmailMessage;
            else if (rCode == OperationResult.ResultCode.InvalidUserOrPassword)
                Message = Properties.Resources.SignInDlg_InvalidCredentialsMessage;
		}
	}
}
