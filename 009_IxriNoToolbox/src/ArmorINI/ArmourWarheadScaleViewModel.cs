/*
 * Exposes one ArmourWarheadScale, which pairs an armour with a warhead, for binding. ArmourName
 * and WarheadName are read-only, and Scale and ShieldAbsorbency write straight to the model
 * object. The shared model's ArmourWarheadScaleUpdated event refreshes all bindings, but only when
 * it names this exact scale object. Dispose removes the subscription.
 */
using System;
using IxriNo.UIToolkit;
using IxriNo.TALROVEX.Armour;

namespace IxriNo.Toolbox.ArmorINI
{
    public class ArmourWarheadScaleViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// This field is public because ArmourViewModel and WarheadViewModel read it to match
        /// wrappers against the model's current scales.
        /// </summary>
        public ArmourWarheadScale ArmourWarheadScale;

        public Armour Armour { get { return ArmourWarheadScale.Armour; } }

        public Warhead Warhead { get { return ArmourWarheadScale.Warhead; } }

        /// <summary>
        /// ArmourName and WarheadName have no setters and raise nothing themselves; they refresh
        /// only through the update event below.
        /// </summary>
        public string ArmourName { get { return Armour.Name; } }

        public string WarheadName { get { return Warhead.Name; } }

        public float Scale
        {
            get { return ArmourWarheadScale.Scale; }
            set { ArmourWarheadScale.Scale = value; }
        }

        public float ShieldAbsorbency
        {
            get { return ArmourWarheadScale.ShieldAbsorbency; }
            set { ArmourWarheadScale.ShieldAbsorbency = value; }
        }

        public ArmourWarheadScaleViewModel(ArmourWarheadScale armourWarheadScale)
        {
            ArmourWarheadScale = armourWarheadScale;
            ArmourWarheadScale.Model.ArmourWarheadScaleUpdated += ArmourModel_ArmourWarheadScaleUpdatedEvent;
        }

        private void ArmourModel_ArmourWarheadScaleUpdatedEvent(object sender, ArmourModel.ArmourWarheadScaleUpdatedEventArgs e)
        {
            // The filter is a reference comparison, so an event about another scale for the same
            // armour or warhead does not refresh this one.
            if(e.WarheadScale == ArmourWarheadScale)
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
                ArmourWarheadScale.Model.ArmourWarheadScaleUpdated -= ArmourModel_ArmourWarheadScaleUpdatedEvent;
            }
        }
    }
}
