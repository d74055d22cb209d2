/*
 * Defines a templated WPF control whose dependency properties hold a task-dialog configuration,
 * the checkbox state, a progress value and a read-only view of radio buttons. Setting Config runs
 * OnConfigChanged, which builds a new typed view over the configuration's radio buttons and copies
 * the configuration's checkbox state into IsChecked. Before any Config is set, the constructor
 * supplies a view over an empty collection, so bindings find an empty view rather than null.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Melrilix.ComponentModel;
using Melrilix.Windows.Controls.TaskDialog;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// The task dialog control: shows a TaskDialogConfig, with a view of its radio buttons, the
    /// state of its checkbox and the progression of its progress bar.
    /// </summary>
    public class UXTaskDialog : Control
    {
        public static readonly DependencyProperty ConfigProperty =
            DependencyProperty.Register("Config", typeof(TaskDialogConfig), typeof(UXTaskDialog),
                new PropertyMetadata(null, (d, e) => ((UXTaskDialog)d).OnConfigChanged((TaskDialogConfig)e.NewValue)));

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(UXTaskDialog), new PropertyMetadata(false));

        /// <summary>
        /// The property is registered read-only, so only code holding this key can replace the
        /// view; outside code reads it through RadioButtonsProperty.
        /// </summary>
        private static readonly DependencyPropertyKey RadioButtonsPropertyKey =
            DependencyProperty.RegisterReadOnly("RadioButtons", typeof(ICollectionView<TaskDialogButton>), typeof(UXTaskDialog), new PropertyMetadata(null));

        public static readonly DependencyProperty RadioButtonsProperty = RadioButtonsPropertyKey.DependencyProperty;

        public static readonly DependencyProperty ProgressionProperty =
            DependencyProperty.Register("Progression", typeof(double), typeof(UXTaskDialog), new PropertyMetadata(0.0));

        static UXTaskDialog()
        {
            // Sets the default style key to this type. WPF then looks up the control's template in
            // this assembly's theme dictionary, which the ThemeInfo attribute names as the source.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXTaskDialog), new FrameworkPropertyMetadata(typeof(UXTaskDialog)));
        }

        public UXTaskDialog()
        {
            RadioButtons = new CollectionView<TaskDialogButton>(new ObservableCollection<TaskDialogButton>());
        }

        public TaskDialogConfig Config
        {
            get { return (TaskDialogConfig)GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
        }

        /// <summary>The radio buttons of the configuration; the current one is the selected one.</summary>
        public ICollectionView<TaskDialogButton> RadioButtons
        {
            get { return (ICollectionView<TaskDialogButton>)GetValue(RadioButtonsProperty); }
            private set { SetValue(RadioButtonsPropertyKey, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public double Progression
        {
            get { return (double)GetValue(ProgressionProperty); }
            set { SetValue(ProgressionProperty, value); }
        }

        private void OnConfigChanged(TaskDialogConfig config)
        {
            // A new view is made on every change instead of reusing the old one. A null config
            // gives an empty view, so the template never stays bound to the previous
            // configuration's list.
            RadioButtons = new CollectionView<TaskDialogButton>(config != null ? config.RadioButtons : new ObservableCollection<TaskDialogButton>());
            // A null config leaves IsChecked unchanged.
            if (config != null) IsChecked = config.IsChecked;
        }
    }
}
