/*
 * Keeps a PasswordBox's Password in step with an attached value that can be bound, because
 * Password itself cannot be bound. Typed text flows through the PasswordChanged handler into
 * BoundPassword, and a new BoundPassword value flows back into the box through its change
 * callback. A private UpdatingPassword flag is set only while the handler writes, so the callback
 * does not push the same text back into the box. BindPassword turns the link on or off for each
 * box and defaults to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls.AttachedProperties
{
    public static class PasswordBoxAssistant
    {
        /// <summary>
        /// Defaults to an empty string. Unless BindPassword is set explicitly, its callback never
        /// runs, so the handler is first attached by this property's callback on the first
        /// BoundPassword change.
        /// </summary>
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant),
                                                new FrameworkPropertyMetadata(String.Empty, OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached("BindPassword",
                                                                                                      typeof(bool),
                                                                                                      typeof(PasswordBoxAssistant),
                                                                                                      new PropertyMetadata(
                                                                                                          true, OnBindPasswordChanged));

        static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxAssistant));

        static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;

            // With BindPassword false, new values never reach the box and the handler is not
            // reattached.
            if (box == null || !GetBindPassword(d))
            {
                return;
            }

            // Detaching first keeps the handler from being added twice, and stops the assignment
            // below from re-entering HandlePasswordChanged.
            box.PasswordChanged -= HandlePasswordChanged;

            var newPassword = (string) e.NewValue;

            // For example, the user types "ab": the handler raises the flag and sets BoundPassword
            // to "ab", and this check sees the flag and leaves the box alone.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            box.PasswordChanged += HandlePasswordChanged;
        }

        static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            var box = dp as PasswordBox;

            if (box == null)
            {
                return;
            }

            // Going from true to false detaches, and false to true attaches; removing before
            // adding keeps one subscription when both are true.
            bool wasBound = (bool) (e.OldValue);
            bool needToBind = (bool) (e.NewValue);

            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;

            // The flag brackets the write because OnBoundPasswordChanged runs during
            // SetBoundPassword and must skip copying the text back.
            SetUpdatingPassword(box, true);
            SetBoundPassword(box, box.Password);
            SetUpdatingPassword(box, false);
        }

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool) (dp.GetValue(BindPassword));
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string) dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool) dp.GetValue(UpdatingPassword);
        }

        static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}
