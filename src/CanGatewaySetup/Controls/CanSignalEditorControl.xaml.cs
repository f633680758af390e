/*
 * Hosts a signal editor and reports its outcome through the default messenger. Setting
 * OriginalSignal loads that signal's data signal and data frame into the embedded SignalEditor.
 * Save builds a new CanFdFullSignal from the editor's pending frame and pending signal, then sends
 * it in a HideSignalEditorMessage together with the original. Cancel sends the same message type
 * with both signals null.
 */
using CanGatewaySetup.Classes;
using CanGatewaySetup.Messages;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.WPF.Controls.CAN.Composite;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CanGatewaySetup.Controls
{
    /// <summary>
    /// Interaction logic for CanSignalEditorControl.xaml
    /// </summary>
    internal partial class CanSignalEditorControl : UserControl
    {
        public CanSignalEditorControl()
        {
            InitializeComponent();
        }

        public CanFdFullSignal OriginalSignal
        {
            get { return (CanFdFullSignal)GetValue(OriginalSignalProperty); }
            set { SetValue(OriginalSignalProperty, value); }
        }

        /// <summary>
        /// The change callback means assigning a signal, by binding or in code, loads it into the
        /// editor.
        /// </summary>
        public static readonly DependencyProperty OriginalSignalProperty = 
            DependencyProperty.Register(nameof(OriginalSignal), typeof(CanFdFullSignal), typeof(CanSignalEditorControl), 
                new PropertyMetadata(SignalPropertyChanged));

        private static void SignalPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Only a non-null CanFdFullSignal is copied in, so setting the property to null leaves
            // the editor showing what it already held.
            if (o is CanSignalEditorControl ctrl && e.NewValue is CanFdFullSignal signal)
            {
                ctrl.SignalEditor.SelectedSignal = signal.DataSignal;
                ctrl.SignalEditor.SelectedDataFrame = signal.DataFrame;
            }
        }

        private void CancelButtonClicked(object sender, System.EventArgs e)
        {
            Messenger.Default.Send(HideSignalEditorMessage.Create(this, null, null));
        }

        private void SaveButtonClicked(object sender, System.EventArgs e)
        {
            // The saved signal is built from the pending values, not from OriginalSignal, which
            // travels in the same message as Original.
            CanFdFullSignal signal = new CanFdFullSignal(SignalEditor.PendingFrame, SignalEditor.PendingSignal);

            Messenger.Default.Send(HideSignalEditorMessage.Create(this, signal, OriginalSignal));
        }
    }
}
