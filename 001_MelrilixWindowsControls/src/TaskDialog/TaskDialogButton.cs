using System;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;

using S = System;
using MelriLixD = Melrilix.Data;
using MelriLixCM = Melrilix.ComponentModel;
using MelriLixWI = Melrilix.Windows.Input;

namespace Melrilix.Windows.Controls.TaskDialog
{
	/// <summary>
	/// Represents an actionable button of task dialog.
	/// </summary>
	public class TaskDialogButton : MelriLixCM.ObservableObject
	{
		/// <summary>
		/// This is the full text. The two fields after it hold the parts derived from it and are
		/// never set on their own from outside.
		/// </summary>
		private string fMainText;
		private string fMainText1;
		private string fMainText2;

		/// <summary>
		/// Id and Handler have no fields of their own. Both are read from and written to this
		/// command.
		/// </summary>
		private MelriLixWI.DelegateCommand fDelegateCommand; 
		private bool fIsDefault;
		private bool fIsCancel;
		private FlowDocument fMainContent;
		private ImageSource fIcon;


		/// <summary>The constructor.</summary>
		public TaskDialogButton() : this(null, null, null, new FlowDocument(), null, false, false) { }

		/// <summary>The constructor.</summary>
		public TaskDialogButton(object id, S.Action<object> handler, string mainText, bool isDefault, bool isCancel)
			: this(id, handler, mainText, new FlowDocument(), null, isDefault, isCancel) { }

		/// <summary>The constructor.</summary>
		public TaskDialogButton(object id, S.Action<object> handler, string mainText, FlowDocument content, ImageSource icon)
			: this(id, handler, mainText, content, icon, false, false) { }

		/// <summary>The constructor.</summary>
		public TaskDialogButton(object id, S.Action<object> handler, string mainText, FlowDocument content, ImageSource icon, bool isDefault, bool isCancel)
		{
			// The command must exist before anything else is assigned, because Id and Handler go
			// through it.
			fDelegateCommand = new MelriLixWI.DelegateCommand(handler, id);
			// Assigning MainText also fills MainText1 and MainText2 by splitting it.
			MainText = mainText;
			MainContent = content;
			Icon = icon;
			IsDefault = isDefault;
			IsCancel = isCancel;
		}

		/// <summary>The constructor.</summary>
		public TaskDialogButton(TaskDialogButton button)
			: this(button.Id, button.Handler, button.MainText, button.MainContent, button.Icon, button.IsDefault, button.IsCancel) { }


		#region properties

		/// <summary>Gets or sets the main text of a task dialog button control.</summary>
		/// <value>The main text of a task dialog button control.</value>
		[Localizable(true)]
		[TypeConverter(typeof(MelriLixCM.StringEndLineConverter))]
		[Browsable(false)]
		public string MainText
		{
			get { return fMainText; }
			set 
			{
				// The text is split again only when it actually changes. Setting the same text
				// raises no notifications for any of the three properties.
				if (UpdateIfDifferent(ref fMainText, value, "MainText")) 
				{
					MelriLixD.StringPair parts = MelriLixD.StringPair.Split(fMainText);
					MainText1 = parts.First;
					MainText2 = parts.Second;
				}
			}
		}

		/// <summary>Gets or sets the first part of the main text of the button.</summary>
		/// <value>The first part of the main text of the button.</value>
		[Localizable(false)]
		public string MainText1
		{
			get { return fMainText1; }
			// The setter is private so that this part always matches the split of MainText.
			private set { UpdateIfDifferent(ref fMainText1, value, "MainText1"); }
		}

		/// <summary>Gets or sets the second part of the main text of the button.</summary>
		/// <value>The second part of the main text of the button.</value>
		[Localizable(false)]
		public string MainText2
		{
			get { return fMainText2; }
			// The setter is private so that this part always matches the split of MainText.
			private set { UpdateIfDifferent(ref fMainText2, value, "MainText2"); }
		}

		#endregion

		#region Id property

		/// <summary>Gets or sets a value that uniquely identifies every task dialog button control.</summary>
		/// <value>A value that uniquely identifies every task dialog button control.</value>
		/// <remarks>The default value is null. The value of this property is optional, but must be unique, if specified.</remarks>
		[DefaultValue(null)]
		[Localizable(false)]
		public object Id
		{
			// The Id is stored as the command's ParameterOverride, so it is the value the command
			// hands to its handler.
			get { return fDelegateCommand.ParameterOverride; }
			set
			{
				// Uses object.Equals, so an equal boxed value raises no Changing or Changed
				// events.
				if (!object.Equals(fDelegateCommand.ParameterOverride, value))
				{
					// Changing is raised before the value is stored and Changed after it. Keep
					// that order for listeners.
					OnPropertyChanging("Id");
					fDelegateCommand.ParameterOverride = value;
					OnPropertyChanged("Id");
				}
			}
		}

		#endregion

		#region handler

		/// <summary>Gets or sets a reference to a method that is executed when the user selects the button control.</summary>
		/// <value>A reference to a method that is executed when the user selects the button control.</value>
		/// <remarks>The default value is null. The value of this property is optional.</remarks>
		[Localizable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public S.Action<object> Handler
		{
			get { return fDelegateCommand.Handler; }
			set
			{
				// Events are raised only when the delegate differs from the command's current one.
				if (!object.Equals(fDelegateCommand.Handler, value))
				{
					OnPropertyChanging("Handler");
					fDelegateCommand.Handler = value;
					OnPropertyChanged("Handler");
				}
			}
		}

		/// <summary>
		/// Gets the command of the task button.
		/// </summary>
		public ICommand Command 
		{ 
			// This always returns the same command instance, which was created in the constructor.
			get { return fDelegateCommand; }
		}

		#endregion

		/// <summary>Gets or sets the main content of a task dialog button control.</summary>
		/// <value>The main content of a task dialog button control.</value>
		[Localizable(true)]
		public FlowDocument MainContent
		{
			get { return fMainContent; }
			// The document reference is stored as given, without copying it.
			set { UpdateIfDifferent(ref fMainContent, value, "MainContent"); }
		}

		/// <summary>Gets or sets a collection, that contains the icon of a task dialog button.</summary>
		/// <value>A reference to an object that contains the icon of a task dialog button.</value>
		/// <remarks>The default value is Null</remarks>
		[DefaultValue(null)]
		[Localizable(false)]
		public ImageSource Icon
		{
			get { return fIcon; }
			set { UpdateIfDifferent(ref fIcon, value, "Icon"); }
		}

		/// <summary>Gets or sets a value that indicates whether this task dialog button is the default.</summary>
		/// <value>True if this task dialog button is the default; otherwise, false.</value>
		/// <remarks>The default value is false.</remarks>
		[DefaultValue(false)]
		[Localizable(false)]
		public bool IsDefault
		{
			get { return fIsDefault; }
			set { UpdateIfDifferent(ref fIsDefault, value, "IsDefault"); }
		}

		/// <summary>Gets or sets a value that indicates whether this task dialog button is the cancel button.</summary>
		/// <value>True if this task dialog button is the cancel button; otherwise, false.</value>
		/// <remarks>The default value is false.</remarks>
		[DefaultValue(false)]
		[Localizable(false)]
		public bool IsCancel
		{
			get { return fIsCancel; }
			set { UpdateIfDifferent(ref fIsCancel, value, "IsCancel"); }
		}


		/// <summary>
		/// Determines whether the MainText property should be serialized.
		/// </summary>
		/// <returns>True if the property should be serialized, otherwise false.</returns>
		public bool ShouldSerializeMainText()
		{
			// Null and empty text are both left out of serialized output.
			return !string.IsNullOrEmpty(MainText);
		}

		/// <summary>
		/// Determines whether the MainContent property should be serialized.
		/// </summary>
		/// <returns>True if the property should be serialized, otherwise false.</returns>
		public bool ShouldSerializeMainContent()
		{
			FlowDocument content = MainContent;
			// A null document is treated the same as an empty one and is not serialized.
			return content != null && !content.IsEmpty();
		}
	}
}
