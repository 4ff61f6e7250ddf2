using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Bratatra.Core.Helpers;
using Vallenex.Core;
using Vallenex.Core.Common.Model;
using BelvoNor.Helpers.WPF;
using BelvoNor.Model;
using BelvoNor.Oom;

namespace BelvoNor.Views
{
	/// <summary>
	/// Content of AddStackForm: for the selected message of the active account, the sender filters a
	/// new stack can be made of, less those a stack already has. The message must be one the model
	/// holds (received after the account's cutoff date).
	/// </summary>
	public partial class AddStackView : UserControl, INotifyPropertyChanged
	{
		private string _message;
		private List<AddStackFilter> _candidates = new List<AddStackFilter>();
		private AddStackFilter _selected;
		private DelegateCommand _addcmd;

		public AddStackView()
		{
			InitializeComponent();
			Message = Properties.Resources.AddStackMessage;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Message
		{
			get { return _message; }
			private set { _message = value; PropertyHelper.Raise(PropertyChanged, this, () => Message); }
		}

		public List<AddStackFilter> Candidates
		{
			get { return _candidates; }
			private set { _candidates = value; PropertyHelper.Raise(PropertyChanged, this, () => Candidates); }
		}

		public AddStackFilter SelectedCandidate
		{
			get { return _selected; }
			set
			{
				_selected = value;
				PropertyHelper.Raise(PropertyChanged, this, () => SelectedCandidate);
				AddStackCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Shows the candidates for the message with this entry id; null clears them.
		/// </summary>
		public void ShowMail(string entryid)
		{
			var candidates = new List<AddStackFilter>();
			var message = Properties.Resources.AddStackMessage;
			var account = Globals.ThisAddIn.ZoominModel.ActiveAccount;
			ZoominMail mail;
			if (entryid != null && account != null)
			{
				if (!account.EMails.TryGetValue(entryid, out mail))
					message = Properties.Resources.AddStackTooOldMessage;
				else
				{
					var senders = mail.EvaluationParameters == null ? new List<SmtpAddress>() : mail.SenderAddresses.ToList();
					if (senders.Count != 0)
						candidates = new CreateStackHelper(senders[0], senders.Skip(1).FirstOrDefault(), new List<string>()).FromFilters
							.Where(f => account.Stacks.FindStackWithFilterKey(CreateFilter(f).GetFilterKey()) == null).ToList();
					if (candidates.Count == 0)
						message = Properties.Resources.NoSuggestedStack;
				}
			}
			Message = message;
			Candidates = candidates;
			SelectedCandidate = candidates.FirstOrDefault();
		}

		public DelegateCommand AddStackCommand
		{
			get { return _addcmd ?? (_addcmd = new DelegateCommand(ExecuteAddStackCommand, p => SelectedCandidate != null)); }
		}

		private void ExecuteAddStackCommand(object parameter)
		{
			var account = Globals.ThisAddIn.ZoominModel.ActiveAccount;
			if (account == null)
				return;
			var filter = CreateFilter(SelectedCandidate);
			// Stored as a stack item; the stacks folder's monitor brings it into the model.
			OomStacksFolder.CreateStack(account, new ZoominStack(Guid.NewGuid(), filter)
			{
				FromText = MessageFilterHelper.GetDefaultFromText(filter),
				AboutText = MessageFilterHelper.GetDefaultAboutText(filter),
				Style = StackStyle.Accordion,
				Visibility = StackVisibility.DefaultFlags,
				Source = StackSource.Custom
			});
			Candidates = Candidates.Where(c => c != SelectedCandidate).ToList();
			SelectedCandidate = null;
		}

		private static StackFilterBase CreateFilter(AddStackFilter candidate)
		{
			return CreateStackHelper.MergeFilters(new List<StackFilterBase> { candidate.Filter }, new List<StackFilterBase>());
		}
	}
}
