/*
 * A debug window for drilling from the model to an account, then a stack, a mail collection and
 * finally a mail. Each selection getter falls back to the first available item when nothing is
 * selected. Setting a level clears the levels below it and raises change notifications, so bound
 * lists reload. An account change resets the stack and the collection list, a stack change resets
 * the collection list, and that reset clears the selected collection, which clears the selected
 * mail.
 */
using System.Linq.Expressions;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using Bratatra.Core.Helpers;
using BelvoNor.Model;

namespace BelvoNor.ZoominDebug
{
	public partial class ZoominDebugWindow : Window, INotifyPropertyChanged
	{
		private ZoominModel _model;
		private ZoominAccount _account;
		private ZoominStack _stack;
		private List<ZoominMailCollection> _emailcolls;
		private ZoominMailCollection _selemails;
		private ZoominMail _selmail;

		public ZoominDebugWindow(ZoominModel model)
		{
			_model = model;
			InitializeComponent();
		}

		public ZoominModel Model
		{
			get
			{
				return _model;
			}
		}

		public ZoominAccount SelectedAccount
		{
			get
			{
				// Defaults to the model's first account and returns null when there are none; the
				// default is chosen silently, with no notification.
				if (_account == null && Model.Accounts.Count > 0)
					_account = Model.Accounts[0];
				return _account;
			}
			set
			{
				if (_account == value)
					return;
				_account = value;
				PropertyHelper.Raise(PropertyChanged, this, () => SelectedAccount);
				// Clearing the field lets the stack getter pick the new account's first stack when
				// the notification makes bindings read it again.
				_stack = null;
				PropertyHelper.Raise(PropertyChanged, this, () => SelectedStack);
				EMailCollections = null;
			}
		}

		public ZoominStack SelectedStack
		{
			get
			{
				if (_stack == null && SelectedAccount != null && SelectedAccount.Stacks.Count > 0)
					_stack = SelectedAccount.Stacks[0];
				return _stack;
			}
			set
			{
				if (_stack == value)
					return;
				_stack = value;
				PropertyHelper.Raise(PropertyChanged, this, () => SelectedStack);
				EMailCollections = null;
			}
		}

		public List<ZoominMailCollection> EMailCollections
		{
			get
			{
				// Rebuilt only after a reset: five stack collections in a fixed order, then the
				// account's mails. With no stack and no account the list is empty and
				// `SelectedEMailColl` stays null.
				if(_emailcolls == null)
				{
					_emailcolls = new List<ZoominMailCollection>();
					if (SelectedStack != null)
					{
						_emailcolls.Add(SelectedStack.PriorityEMails);
						_emailcolls.Add(SelectedStack.ThinkEMails);
						_emailcolls.Add(SelectedStack.DoneEMails);
						_emailcolls.Add(SelectedStack.OtherEMails);
						_emailcolls.Add(SelectedStack.EMails);
					}
					if (SelectedAccount != null)
					{
						_emailcolls.Add(SelectedAccount.EMails);
					}
				}
				return _emailcolls;
			}
			set
			{
				// Has no equality check, so it always notifies; assigning null forces a rebuild on
				// the next read.
				_emailcolls = value;
				PropertyHelper.Raise(PropertyChanged, this, () => EMailCollections);
				SelectedEMailColl = null;
			}
		}

		public ZoominMailCollection SelectedEMailColl
		{
			get
			{
				// Falls back to the first collection, which is the stack's priority mails whenever
				// a stack is selected.
				if (_selemails == null && EMailCollections.Count > 0)
					_selemails = EMailCollections[0];
				return _selemails;
			}
			set
			{
				if (_selemails == value)
					return;
				_selemails = value;
				PropertyHelper.Raise(PropertyChanged, this, () => SelectedEMailColl);
				// A different collection invalidates the selected mail, which has no default and
				// stays null until the user picks one.
				SelectedEMail = null;
			}
		}

		public ZoominMail SelectedEMail
		{
			get
			{
				return _selmail;
			}
			set
			{
				if (_selmail == value)
					return;
				_selmail = value;
				PropertyHelper.Raise(PropertyChanged, this, () => SelectedEMail);
			}
		}

		// INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

	}

}
