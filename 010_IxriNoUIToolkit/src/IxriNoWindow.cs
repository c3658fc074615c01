using System;
using System.Windows;

namespace IxriNo.UIToolkit
{
    /// <summary>
    /// The launcher's window: when its DataContext is a <see cref="WindowViewModelBase"/>, it
    /// closes when the view model asks and tells it once closed.
    /// </summary>
    public class IxriNoWindow : Window
    {
        private WindowViewModelBase mViewModel;

        /// <summary>
        /// Creates the window; the view model may be set before or after InitializeComponent.
        /// </summary>
        public IxriNoWindow()
        {
            DataContextChanged += IxriNoWindow_DataContextChanged;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (mViewModel != null)
            {
                mViewModel.CloseWindowRequested -= ViewModel_CloseWindowRequested;
                mViewModel.OnWindowClosed(this);
            }
        }

        private void IxriNoWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (mViewModel != null)
            {
                mViewModel.CloseWindowRequested -= ViewModel_CloseWindowRequested;
            }

            mViewModel = e.NewValue as WindowViewModelBase;

            if (mViewModel != null)
            {
                mViewModel.CloseWindowRequested += ViewModel_CloseWindowRequested;
            }
        }

        private void ViewModel_CloseWindowRequested(bool? dialogResult)
        {
            // Setting the result closes a dialog; only ShowDialog's windows take one.
            if (dialogResult.HasValue)
            {
                DialogResult = dialogResult;
            }
            else
            {
                Close();
            }
        }
    }
}
