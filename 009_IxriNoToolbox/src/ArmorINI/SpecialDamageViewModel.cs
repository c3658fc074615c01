/*
 * Wraps one SpecialDamage definition so its warhead, duration and damage can be edited through
 * bindings. Type and Name are read-only, and Name is simply the enum value's ToString. The
 * constructor subscribes to the model's SpecialDamageUpdated event, and only events carrying this
 * exact entry refresh all bindings. Dispose unsubscribes.
 */
using System;
using IxriNo.UIToolkit;
using IxriNo.TALROVEX.Armour;

namespace IxriNo.Toolbox.ArmorINI
{
    public class SpecialDamageViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// The field is readonly, so a wrapper stays bound to one entry for its whole life;
        /// ArmourViewModel matches these wrappers to immunities by Type.
        /// </summary>
        private readonly SpecialDamage specialDamage;

        public SpecialDamageType Type { get { return specialDamage.Type; } }

        /// <summary>
        /// The displayed name is the enum member's identifier, so renaming a member changes the
        /// text the UI shows.
        /// </summary>
        public string Name { get { return specialDamage.Type.ToString(); } }

        public Warhead Warhead
        {
            get { return specialDamage.Warhead; }
            set { specialDamage.Warhead = value; }
        }

        public int DurationSeconds
        {
            get { return specialDamage.DurationSeconds; }
            set { specialDamage.DurationSeconds = value; }
        }

        public int Damage
        {
            get { return specialDamage.Damage; }
            set { specialDamage.Damage = value; }
        }

        public SpecialDamageViewModel(SpecialDamage specialDamage)
        {
            this.specialDamage = specialDamage;
            this.specialDamage.Model.SpecialDamageUpdated += ArmourModel_SpecialDamageUpdatedEvent;
        }

        private void ArmourModel_SpecialDamageUpdatedEvent(object sender, ArmourModel.SpecialDamageUpdatedEventArgs e)
        {
            // Compares by reference, because the model raises one event for changes to any special
            // damage.
            if (e.SpecialDamage == specialDamage)
            {
                NotifyPropertyChanged(null);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                specialDamage.Model.SpecialDamageUpdated -= ArmourModel_SpecialDamageUpdatedEvent;
            }
        }
    }
}
