/*
 * Tests two UI helpers. SetProperty on ViewModelBase stores a value and notifies only when it
 * changes. DelegateCommand runs its action and asks its predicate for CanExecute.
 */
using System.Collections.Generic;
using IxriNo.UIToolkit;
using Xunit;

namespace IxriNo.Tests.UIToolkit
{
    public class UIToolkitTests
    {
        private class FilterViewModel : ViewModelBase
        {
            private string mName;
            private bool mShown;

            /// <summary>
            /// Counts runs of the callback passed to SetProperty.
            /// </summary>
            public int ShownChanges;

            public string Name
            {
                get { return mName; }
                set { SetProperty(ref mName, value); }
            }

            public bool Shown
            {
                get { return mShown; }
                set { SetProperty(ref mShown, value, () => ShownChanges++); }
            }
        }

        [Fact]
        public void SetPropertyNotifiesOnlyOnAChange()
        {
            var viewModel = new FilterViewModel();
            var changed = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            viewModel.Name = "Lobby";
            // Assigning the same value again raises no event. The setters pass no property name,
            // yet the events carry "Name" and "Shown".
            viewModel.Name = "Lobby";
            viewModel.Shown = true;
            viewModel.Shown = true;

            Assert.Equal(new[] { "Name", "Shown" }, changed);
            Assert.Equal(1, viewModel.ShownChanges);
        }

        [Fact]
        public void DelegateCommandRunsWhileEnabledAndAnnouncesChanges()
        {
            var enabled = false;
            object executedWith = null;
            var command = new DelegateCommand(p => executedWith = p, p => enabled);
            var notifications = 0;
            command.CanExecuteChanged += (sender, e) => notifications++;

            Assert.False(command.CanExecute(null));
            enabled = true;
            // Changing the captured flag raised nothing by itself. The event fires only on
            // NotifyCanExecuteChanged, while CanExecute reads the predicate on every call.
            command.NotifyCanExecuteChanged();
            Assert.True(command.CanExecute(null));
            Assert.Equal(1, notifications);

            command.Execute("Screenshots");
            Assert.Equal("Screenshots", executedWith);
            // A command built without a predicate reports that it can execute.
            Assert.True(new DelegateCommand(p => { }).CanExecute(null));
        }
    }
}
