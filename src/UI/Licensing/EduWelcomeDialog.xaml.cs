/*
 * Registration and unlock window for the educational edition. On construction it copies the
 * EduManager's saved school, name and email into its fields and binds the window to itself.
 * Register validates the form through CheckInput and passes the school, name and lowercased email
 * to the manager. Unlock passes an 11-character code to the manager. Either path closes the window
 * with DialogResult true once the manager reports Unlocked, and three failed unlock attempts end
 * the process.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IXRARIX.Core.Utility;
using IXRARIX.Licensing;
using IXRARIX.Core.Licensing;
using System.Windows.Navigation;

namespace IXRARIX.UI.Licensing
{
	public partial class EduWelcomeDialog : System.Windows.Window, INotifyPropertyChanged
	{
		#region Construction / Initial Startup Window
		/// <summary>
		/// Shared by every handler; the enable and visibility properties below recompute from its
		/// State on each read.
		/// </summary>
		readonly EduManager mManager;
		/// <summary>
		/// Starts at 1 so that the check after the third failure trips: 1→2→3→4, and 4 &gt; 3.
		/// </summary>
		int mUnlockAttempts;
		internal EduWelcomeDialog(EduManager manager)
		{
			Debugging.AssertObject(manager, "EduManager cannot be null");
			mManager = manager;
			mUnlockAttempts = 1;

			// Bindings resolve against this window's own properties, so DataContext is set before
			// InitializeComponent.
			this.DataContext = this;
			this.Title = "Welcome to " + Product.Information.Name + " - For Educational Use Only";

			SetMessage("Need assistance? Email us at: edu-support@learning-desk.example", false);

			// Created before InitializeComponent so SchoolList already returns a filled collection
			// when the controls are built.
			mSchoolList = new ObservableCollection<string>(mManager.SchoolList);

			InitializeComponent();

			// Prefers the saved school, then the first list entry, or null when the list is empty,
			// which CheckInput rejects.
			mSchoolComboBox.SelectedItem = !string.IsNullOrEmpty(mManager.School) ? mManager.School : SchoolList.FirstOrDefault();

			if (!string.IsNullOrEmpty(mManager.FullName))
			{
				mUserName.Text = mManager.FullName;
			}
			if (!string.IsNullOrEmpty(mManager.Email))
			{
				mUserEmail.Text = mManager.Email;
			}

			switch (mManager.State)
			{
			case EduState.Unlocked:
				// For faculty, the name field shows a generic label instead of the saved name.
				if (mManager.IsFaculty)
				{
					mUserName.Text = "Students & Faculty";
					mUserEmail.Text = mManager.Email;
				}
				mUnlockCode.Text = "Unlocked";
				SetMessage("For EDUCATIONAL USE ONLY.", false);
				break;

			// Expired falls through to Disabled, so both states show the same error-styled
			// message.
			case EduState.Expired:

			case EduState.Disabled:
				SetMessage(string.IsNullOrEmpty(mManager.LastError) ? "Unknown Failure: e.g., No Internet, expired product, or your time limit as a student was exceeded. Contact edu-support@learning-desk.example for assistance." : mManager.LastError + " Contact edu-support@learning-desk.example for assistance.");
				break;
			}
			UpdateBindings();
		}
		#endregion

		public string ProductName
		{
			get
			{
				return string.Format("{0} {1} Edu", Product.Information.Name, Product.Information.Major);
			}
		}
		public string Copyright
		{
			get
			{
				return string.Format("Copyright © 1994-{0}, IXRARIX, Inc. All rights reserved.", System.DateTime.Today.Year);
			}
		}
		public string InstructionText
		{
			get
			{
				return mManager.State != EduState.Unlocked ? "Please register to use the educational version:" : "Expires: " + mManager.ExpirationDate.ToLongDateString();
			}
		}

		#region Binding support

		private string mMessageText;
		public string MessageText
		{
			get { return mMessageText; }
			private set
			{
				mMessageText = value;
			}
		}
		public bool MessageVisibility
		{
			get
			{
				return !string.IsNullOrEmpty(MessageText);
			}
		}

		private SolidColorBrush mMessageBackgroundColor;
		public SolidColorBrush MessageBackgroundColor
		{
			get { return mMessageBackgroundColor; }
			private set
			{
				mMessageBackgroundColor = value;
			}
		}

		private readonly ObservableCollection<string> mSchoolList;
		public ObservableCollection<string> SchoolList
		{
			get { return mSchoolList; }
		}

		public string RegisterButtonContent
		{
			get { return mManager.State != EduState.Unlocked ? "Register" : "Run"; }
		}

		public bool SchoolDropDownIsEnabled
		{
			get { return mManager.State != EduState.Registered && mManager.State != EduState.Unlocked; }
		}

		public bool UnlockBtnVisible
		{
			get { return mManager.State == EduState.Registered ? true : false; }
		}

		public bool RegisterBtnIsEnabled
		{
			get { return mManager.State != EduState.Expired; }
		}
		
		public bool NameAndEmailEnabled
		{
			get { return mManager.State != EduState.Unlocked; }
		}

		public bool IsUnlockEnabled
		{
			get { return mManager.State != EduState.Unlocked; }
		}
		/// <summary>
		/// Only raises change notifications, so it must run after any mManager.State change or
		/// SetMessage call for bound controls to re-read the computed properties.
		/// </summary>
		private void UpdateBindings()
		{
			OnPropertyChanged("MessageText");
			OnPropertyChanged("MessageVisibility");
			OnPropertyChanged("MessageBackgroundColor");
			OnPropertyChanged("UnlockBtnVisible");
			OnPropertyChanged("RegisterButtonContent");
			OnPropertyChanged("SchoolDropDownIsEnabled");
			OnPropertyChanged("RegisterBtnIsEnabled");
			OnPropertyChanged("NameAndEmailEnabled");
		}
		#endregion

		#region Local
		/// <summary>
		/// An error gets the contact line appended and an orange background; an informational
		/// message keeps its text and gets light blue.
		/// </summary>
		private void SetMessage(string msg, bool isError = true)
		{
			MessageText = isError ? msg + "\n\nContact edu-support@learning-desk.example for assistance." : msg;
			MessageBackgroundColor = isError ? new SolidColorBrush(Colors.Orange) : new SolidColorBrush(Colors.LightBlue);

			UpdateBindings();
		}
		#endregion

		#region Button Handlers
		private void OnGoToWeb(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			Internet.SafeWebSiteVisit(e.Uri.AbsoluteUri);
			e.Handled = true;
		}

		private void RegisterClick(object sender, System.Windows.RoutedEventArgs e)
		{
			UpdateBindings();
			// In the Unlocked state the button reads "Run", so a click just closes the window with
			// a positive result.
			if (mManager.State == EduState.Unlocked)
			{
				DialogResult = true;
				Close();
				return;
			}

			if (CheckInput())
			{
				// If Register succeeds but the state does not reach Unlocked, the dialog stays
				// open so the user can enter the emailed code.
				if (mManager.Register(mSchoolComboBox.SelectedItem as string, mUserName.Text, mUserEmail.Text.ToLower()))
				{
					UpdateBindings();
					if (mManager.State == EduState.Unlocked)
					{
						DialogResult = true;
						Close();
						return;
					}
				}
				else
				{
					SetMessage(string.IsNullOrEmpty(mManager.LastError) ? "Unknown Failure: e.g., No Internet, expired product, or your time limit as a student was exceeded." : "Registration failed: " + mManager.LastError);
				}
			}
		}


		private void UnlockClick(object sender, System.Windows.RoutedEventArgs e)
		{
			UpdateBindings();
			
			string code = mUnlockCode.Text.Trim();
			// A code of any other length skips the manager and counts as a failed attempt.
			if (code.Length == 11)
			{
				mManager.Unlock(code);
				if (mManager.State == EduState.Unlocked)
				{
					DialogResult = true;
					Close();
					return;
				}
			}
			// Reaching this line means the attempt failed, either through a wrong length or
			// because the manager did not reach Unlocked.
			SetMessage("Please type or paste the unlock code you received via email. This code is case-sensitive.", true);
			mUnlockAttempts++;
			if (mUnlockAttempts > 3)
			{
				Environment.Exit(-1);
			}
		}
		private bool CheckInput()
		{
			var school = mSchoolComboBox.SelectedItem as string;
			if (string.IsNullOrEmpty(school))
			{
				SetMessage("Please select your school from the list");
				return false;
			}
			var fullName = mUserName.Text;
			// The name must be non-blank, longer than 4 characters and contain a space: "Al B" (4
			// characters) fails and "Ann Lee" passes.
			if (string.IsNullOrWhiteSpace(fullName) || string.IsNullOrEmpty(fullName) || mUserName.Text.Length <= 4 || !mUserName.Text.Contains(" "))
			{
				// The length hint is appended only when the text exceeds 50 characters.
				var m = (mUserName.Text.Length > 50 ? " Please limit your name to 50 characters." : string.Empty);
				SetMessage("Please enter your full name (first and last) to register." + m);
				return false;
			}
			try
			{
				string email = mUserEmail.Text.ToLower();
				// MailAddress throws on a malformed address, and the catch below turns that into a
				// validation message.
				var addr = new MailAddress(email);
				// The confirmation defaults to No, so dismissing it counts as a rejection.
				if (MessageBox.Show(string.Format("Please verify:\n\nName: {0}\r\nSchool: {1}\r\n\r\nAre these correct?", email, school), ProductName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
				{
					SetMessage("Update your email address and/or school to continue.");
					return false;
				}
			}
			catch
			{
				SetMessage("Please enter a valid email address to use for registration.");
				return false;
			}
			// Set before Register runs, so this message is already showing if registration
			// succeeds without closing the window.
			SetMessage("Please check your email for the Unlock Code.", false);
			return true;
		}
		#endregion

		#region PropertyChanged support
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate first means a handler removed between the null check and the
			// call cannot cause a null invocation.
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

	}
}
