/*
 * Presents one Warhead for editing. Name and both chances pass straight through. SpecialDamageType
 * converts between the enum and the model's list of SpecialDamage definitions. ArmourScales holds,
 * for each armour type in the model, the scale that pairs that armour with this warhead. The
 * WarheadUpdated handler refreshes bindings and re-syncs that list for this warhead only, and
 * Dispose removes the subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxriNo.UIToolkit;
using IxriNo.TALROVEX.Armour;

namespace IxriNo.Toolbox.ArmorINI
{
    public class WarheadViewModel : ViewModelBase, IDisposable
    {
        private readonly Warhead warhead;

        public string Name
        {
            get { return warhead.Name; }
            set { warhead.Name = value; }
        }

        public SpecialDamageType SpecialDamageType
        {
            // A warhead with no special damage reads as default(SpecialDamageType). Bindings
            // therefore cannot tell "none" apart from the enum's zero member.
            get { return warhead.SpecialDamage?.Type ?? default(SpecialDamageType); }
            // Picks the first definition in the model whose Type matches. If none matches,
            // FirstOrDefault gives null and the warhead's special damage is cleared.
            set { warhead.SpecialDamage = warhead.Model.SpecialDamageTypes.FirstOrDefault(dt => dt.Type == value); }
        }

        public double SpecialDamageChance
        {
            get { return warhead.SpecialDamageChance; }
            set { warhead.SpecialDamageChance = value; }
        }

        public double VisceroidChance
        {
            get { return warhead.VisceroidChance; }
            set { warhead.VisceroidChance = value; }
        }

        public ObservableCollection<ArmourWarheadScaleViewModel> ArmourScales { get; private set; }

        public WarheadViewModel(Warhead warhead)
        {
            this.warhead = warhead;
            this.warhead.Model.WarheadUpdated += ArmourModel_WarheadUpdatedEvent;
            ArmourScales = new ObservableCollection<ArmourWarheadScaleViewModel>();
            UpdateArmourScales();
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
                warhead.Model.WarheadUpdated -= ArmourModel_WarheadUpdatedEvent;
            }
        }

        /// <summary>
        /// Only events for this warhead are acted on; that branch refreshes bindings and rebuilds
        /// ArmourScales.
        /// </summary>
        private void ArmourModel_WarheadUpdatedEvent(object sender, ArmourModel.WarheadUpdatedEventArgs e)
        {
            if (e.Warhead == warhead)
            {
                NotifyPropertyChanged(null);
            }

            if (e.Warhead == warhead)
            {
                NotifyPropertyChanged(null);
                UpdateArmourScales();
            }
        }

        /// <summary>
        /// Builds a lazy query that takes, from each armour, the first scale whose Warhead is this
        /// warhead, and drops armours that have none. For example, with three armour types of which
        /// two carry a scale for this warhead, the query yields two scales. The query is re-run by
        /// Except and by every Contains call below.
        /// </summary>
        private void UpdateArmourScales()
        {
            // Need to be clever and find the scales that belong to us
            // can't trust scale.Warhead.WarheadScales will contain us
            var allArmourScales = warhead.Model.ArmourTypes.Select(armour => armour.WarheadScales.FirstOrDefault(ws => ws.Warhead == warhead)).Where(at => at != null);

            // Add new ones
            IEnumerable<ArmourWarheadScale> newScales = allArmourScales.Except(ArmourScales.Select(ws => ws.ArmourWarheadScale));
            // Wrappers are added for scale objects not yet wrapped, compared by the
            // ArmourWarheadScale they hold.
            foreach (ArmourWarheadScale s in newScales)
            {
                ArmourScales.Add(new ArmourWarheadScaleViewModel(s));
            }

            // Remove the stale ones
            IEnumerable<ArmourWarheadScaleViewModel> outdatedScales = ArmourScales.Where(s => !allArmourScales.Contains(s.ArmourWarheadScale)).ToList();
            // The stale list is copied with ToList before removal, so the collection is not
            // modified during its own enumeration.
            foreach (ArmourWarheadScaleViewModel deadModel in outdatedScales)
            {
                ArmourScales.Remove(deadModel);
            }

        }

    }
}
