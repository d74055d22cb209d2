/*
 * Holds the settings a task dialog is built from: texts, icons, flow documents, button choices and
 * three button collections. Each scalar setter passes its backing field, the new value and its own
 * property name to UpdateIfDifferent from the observable base class. The collections are read-only
 * properties, and their CollectionChanged events are forwarded as a change of the collection's
 * property name. The ShouldSerialize methods, along with the DefaultValue and
 * DesignerSerializationVisibility attributes, let designers and serializers write only values that
 * are not empty or default.
 */
using System;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Collections.Specialized;


namespace Melrilix.Windows.Controls.TaskDialog
{
    public class TaskDialogConfig : ComponentModel.ObservableObject
    {
        #region Static Fields

        /// <summary>
        /// Instance backing fields, one for each property below; they are changed only through the
        /// setters or the constructor.
        /// </summary>
        private string fId;
        private string fDescription;

        private bool fIsExpanded;
        private bool fIsChecked;
        private bool fExpandInFooter;
        private object fCustomContent;

        private TaskDialogProgressBar fProgressBarType;

        private Brush fTitleBackground;
        private object fCustomTitleBackground;

        private TaskDialogIcon fMainIcon;
        private TaskDialogIcon fFooterIcon;
        private ImageSource fCustomMainIcon;
        private ImageSource fCustomFooterIcon;

        /// <summary>
        /// The constructor starts these as new empty documents, so a fresh config never returns
        /// null for them, though a setter may later store null.
        /// </summary>
        private FlowDocument fMainContent;
        private FlowDocument fFooter;
        private FlowDocument fExpandedInformation;

        private string fMainInstruction;
        private string fCollapsedControlText;
        private string fExpandedControlText;
        private string fVerificationText;

        private TaskDialogCommonButtons fCommonButtons;
        private TaskDialogCommonButtons fDefaultCommonButton;
        private TaskDialogCommonButtons fCancelCommonButton;

        /// <summary>
        /// Created once in the constructor and never replaced, because the properties have no
        /// setter; the handlers attached there stay bound to these same instances.
        /// </summary>
        private ObservableCollection<TaskDialogButton> fCustomButtons;
        private ObservableCollection<TaskDialogButton> fCommandLinks;
        private ObservableCollection<TaskDialogButton> fRadioButtons;

        #endregion

        #region Constructors

        public TaskDialogConfig()
        {
            // Assigned through the properties rather than the fields, so the starting values pass
            // through UpdateIfDifferent just like later changes.
            Footer = new FlowDocument();
            MainContent = new FlowDocument();
            ExpandedInformation = new FlowDocument();

            // Enum fields already start at their zero value; setting None explicitly makes the
            // start state match the DefaultValue attributes whatever number None has.
            ProgressBarType = TaskDialogProgressBar.None;

            CommonButtons = TaskDialogCommonButtons.None;
            CancelCommonButton = TaskDialogCommonButtons.None;
            DefaultCommonButton = TaskDialogCommonButtons.None;

            // Assigned to the fields directly because the collection properties have no setters.
            fCustomButtons = new ObservableCollection<TaskDialogButton>();
            fCommandLinks = new ObservableCollection<TaskDialogButton>();
            fRadioButtons = new ObservableCollection<TaskDialogButton>();

            // Adding, removing or replacing a button then raises a change for the collection's
            // property name, so listeners bound to that property learn that its contents changed.
            CustomButtons.CollectionChanged += CustomButtons_CollectionChanged;
            CommandLinks.CollectionChanged += CommandLinks_CollectionChanged;
            RadioButtons.CollectionChanged += RadioButtons_CollectionChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Localizable(false) tells localization tools to leave this value out of translation; the
        /// text and document properties further down are marked true.
        /// </summary>
        [Localizable(false)]
        public string Id
        {
            get { return fId; }
            set { UpdateIfDifferent(ref fId, value, "Id"); }
        }

        [Localizable(false)]
        public string Description 
        {
            get { return fDescription; }
            set { UpdateIfDifferent(ref fDescription, value, "Description"); }
        }

        /// <summary>
        /// DefaultValue(null) lets a designer treat an unset brush as the default and skip writing
        /// it.
        /// </summary>
        [DefaultValue(null)]
        [Localizable(false)]
        public Brush TitleBackground
        {
            get { return fTitleBackground; }
            set { UpdateIfDifferent(ref fTitleBackground, value, "TitleBackground"); }
        }

        [DefaultValue(null)]
        [Localizable(false)]
        public object CustomTitleBackground
        {
            get { return fCustomTitleBackground; }
            set { UpdateIfDifferent(ref fCustomTitleBackground, value, "CustomTitleBackground"); }
        }

        [DefaultValue(TaskDialogIcon.None)]
        [Localizable(false)]
        public TaskDialogIcon MainIcon
        {
            get { return fMainIcon; }
            set { UpdateIfDifferent(ref fMainIcon, value, "MainIcon"); }
        }

        [DefaultValue(TaskDialogIcon.None)]
        [Localizable(false)]
        public TaskDialogIcon FooterIcon
        {
            get { return fFooterIcon; }
            set { UpdateIfDifferent(ref fFooterIcon, value, "FooterIcon"); }
        }

        [DefaultValue(null)]
        [Localizable(false)]
        public ImageSource CustomMainIcon
        {
            get { return fCustomMainIcon; }
            set { UpdateIfDifferent(ref fCustomMainIcon, value, "CustomMainIcon"); }
        }

        [DefaultValue(null)]
        [Localizable(false)]
        public ImageSource CustomFooterIcon
        {
            get { return fCustomFooterIcon; }
            set { UpdateIfDifferent(ref fCustomFooterIcon, value, "CustomFooterIcon"); }
        }

        [DefaultValue(null)]
        [Localizable(false)]
        public object CustomContent
        {
            get { return fCustomContent; }
            set { UpdateIfDifferent(ref fCustomContent, value, "CustomContent"); }
        }

        [DefaultValue(TaskDialogProgressBar.None)]
        [Localizable(false)]
        public TaskDialogProgressBar ProgressBarType
        {
            get { return fProgressBarType; }
            set { UpdateIfDifferent(ref fProgressBarType, value, "ProgressBarType"); }
        }

        [DefaultValue(false)]
        [Localizable(false)]
        public bool IsChecked
        {
            get { return fIsChecked; }
            set { UpdateIfDifferent(ref fIsChecked, value, "IsChecked"); }
        }

        [DefaultValue(false)]
        [Localizable(false)]
        public bool IsExpanded
        {
            get { return fIsExpanded; }
            set { UpdateIfDifferent(ref fIsExpanded, value, "IsExpanded"); }
        }

        [DefaultValue(false)]
        [Localizable(false)]
        public bool ExpandInFooter
        {
            get { return fExpandInFooter; }
            set { UpdateIfDifferent(ref fExpandInFooter, value, "ExpandInFooter"); }
        }

        /// <summary>
        /// The constructor supplies an empty document, so content can be added without assigning a
        /// new one first.
        /// </summary>
        [Localizable(true)]
        public FlowDocument MainContent
        {
            get { return fMainContent; }
            set { UpdateIfDifferent(ref fMainContent, value, "MainContent"); }
        }

        /// <summary>
        /// Marked for localization and given a custom type converter that is used when the value is
        /// set from text.
        /// </summary>
        [Localizable(true)]
        [TypeConverter(typeof(ComponentModel.StringEndLineConverter))]
        public string MainInstruction
        {
            get { return fMainInstruction; }
            set { UpdateIfDifferent(ref fMainInstruction, value, "MainInstruction"); }
        }

        [Localizable(true)]
        [TypeConverter(typeof(ComponentModel.StringEndLineConverter))]
        public string CollapsedControlText
        {
            get { return fCollapsedControlText; }
            set { UpdateIfDifferent(ref fCollapsedControlText, value, "CollapsedControlText"); }
        }

        [Localizable(true)]
        [TypeConverter(typeof(ComponentModel.StringEndLineConverter))]
        public string ExpandedControlText
        {
            get { return fExpandedControlText; }
            set { UpdateIfDifferent(ref fExpandedControlText, value, "ExpandedControlText"); }
        }

        [Localizable(true)]
        [TypeConverter(typeof(ComponentModel.StringEndLineConverter))]
        public string VerificationText
        {
            get { return fVerificationText; }
            set { UpdateIfDifferent(ref fVerificationText, value, "VerificationText"); }
        }

        [Localizable(true)]
        public FlowDocument ExpandedInformation
        {
            get { return fExpandedInformation;}
            set { UpdateIfDifferent(ref fExpandedInformation, value, "ExpandedInformation"); }
        }

        [Localizable(true)]
        public FlowDocument Footer
        {
            get { return fFooter; }
            set { UpdateIfDifferent(ref fFooter, value, "Footer"); }
        }

        /// <summary>
        /// With None as the default in both the attribute and the constructor, a designer writes
        /// these values only when they are changed.
        /// </summary>
        [DefaultValue(TaskDialogCommonButtons.None)]
        public TaskDialogCommonButtons CommonButtons
        {
            get { return fCommonButtons; }
            set { UpdateIfDifferent(ref fCommonButtons, value, "CommonButtons"); }
        }

        [DefaultValue(TaskDialogCommonButtons.None)]
        public TaskDialogCommonButtons CancelCommonButton
        {
            get { return fCancelCommonButton; }
            set { UpdateIfDifferent(ref fCancelCommonButton, value, "CancelCommonButton"); }
        }

        [DefaultValue(TaskDialogCommonButtons.None)]
        public TaskDialogCommonButtons DefaultCommonButton
        {
            get { return fDefaultCommonButton; }
            set { UpdateIfDifferent(ref fDefaultCommonButton, value, "DefaultCommonButton"); }
        }

        /// <summary>
        /// Content visibility makes a designer serializer write the items into the existing
        /// collection, which suits a property with no setter.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ObservableCollection<TaskDialogButton> CommandLinks { get { return fCommandLinks; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ObservableCollection<TaskDialogButton> CustomButtons{ get { return fCustomButtons; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ObservableCollection<TaskDialogButton> RadioButtons{ get { return fRadioButtons; } }

        #endregion

        #region Methods

        /// <summary>
        /// Designers and serializers call this by name under the ShouldSerialize convention; null
        /// and "" both mean nothing is written.
        /// </summary>
        public bool ShouldSerializeId()
        {
            return !String.IsNullOrEmpty(Id);
        }

        public bool ShouldSerializeDescription()
        {
            return !String.IsNullOrEmpty(Description);
        }

        public bool ShouldSerializeCollapsedControlText()
        {
            return !String.IsNullOrEmpty(CollapsedControlText);
        }

        public bool ShouldSerializeExpandedControlText()
        {
            return !String.IsNullOrEmpty(ExpandedControlText);
        }

        public bool ShouldSerializeVerificationText()
        {
            return !String.IsNullOrEmpty(VerificationText);
        }

        public bool ShouldSerializeMainInstruction()
        {
            return !String.IsNullOrEmpty(MainInstruction);
        }

        /// <summary>
        /// A null document and one that IsEmpty reports as empty are both skipped, so the empty
        /// documents made in the constructor are not written out.
        /// </summary>
        public bool ShouldSerializeExpandedInformation()
        {
            return ExpandedInformation != null && !ExpandedInformation.IsEmpty();
        }

        public bool ShouldSerializeMainContent()
        {
            return MainContent != null && !MainContent.IsEmpty();
        }

        public bool ShouldSerializeFooter()
        {
            return Footer != null && !Footer.IsEmpty();
        }

        /// <summary>
        /// A collection is written only when it holds at least one button; an empty one is skipped.
        /// </summary>
        public bool ShouldSerializeCommandLinks()
        {
            return CommandLinks.Count > 0;
        }

        public bool ShouldSerializeCustomButtons()
        {
            return CustomButtons.Count > 0;
        }

        public bool ShouldSerializeRadioButtons()
        {
            return RadioButtons.Count > 0;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The event arguments are not inspected, so every kind of change, including a reset,
        /// produces the same notification for the whole property.
        /// </summary>
        private void CustomButtons_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("CustomButtons");
        }

        private void CommandLinks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("CommandLinks");
        }

        private void RadioButtons_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("RadioButtons");
        }

        #endregion
    }
}
