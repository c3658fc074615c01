/*
 * Wraps an Armour so its name, softness, special-damage immunities and warhead scales can be
 * edited through bindings. Name and IsSoft pass straight through to the armour. The two observable
 * collections mirror the armour's immunity list and scale list as child view models. The
 * constructor subscribes to the shared model's ArmourUpdated event, and each event for this armour
 * refreshes every binding and re-syncs both collections. Dispose detaches that handler; the
 * model's event holds a reference to this object until it is called.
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
    public class ArmourViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Every property and both sync methods read through this reference, and the constructor
        /// subscribes through Armour.Model, so a null armour throws at construction.
        /// </summary>
        private Armour Armour;

        public string Name
        {
            get { return Armour.Name; }
            set { Armour.Name = value; }
        }

        public bool IsSoft
        {
            get { return Armour.IsSoft; }
            set { Armour.IsSoft = value; }
        }

        public ObservableCollection<SpecialDamageViewModel> SpecialDamageImmunities { get; private set; }

        public ObservableCollection<ArmourWarheadScaleViewModel> WarheadScales { get; private set; }

        public ArmourViewModel(Armour armour)
        {
            Armour = armour;
            Armour.Model.ArmourUpdated += ArmourModel_ArmourUpdatedEvent;

            SpecialDamageImmunities = new ObservableCollection<SpecialDamageViewModel>();
            WarheadScales = new ObservableCollection<ArmourWarheadScaleViewModel>();

            UpdateImmunities();
            UpdateWarheadScales();
        }

        /// <summary>
        /// The model raises this event for every armour, so the handler compares the event's armour
        /// by reference and ignores all the others.
        /// </summary>
        private void ArmourModel_ArmourUpdatedEvent(object sender, ArmourModel.ArmourUpdatedEventArgs e)
        {
            if (e.Armour == Armour)
            {
                // Passes null as the property name, which INotifyPropertyChanged uses to mean all
                // properties, so Name and IsSoft both re-read.
                NotifyPropertyChanged(null);
                UpdateImmunities();
                UpdateWarheadScales();
            }
        }

        /// <summary>
        /// Syncs the collection with the armour's SpecialDamageImmunites by type rather than by
        /// object. For example, if the armour lists {A, B} and the collection wraps {B, C}, A is
        /// added and C is removed, while the wrapper for B is kept.
        /// </summary>
        void UpdateImmunities()
        {
            // Add new ones
            IEnumerable<SpecialDamageType> newDamageTypes = Armour.SpecialDamageImmunites.Except(SpecialDamageImmunities.Select(sd => sd.Type));
            foreach (SpecialDamageType type in newDamageTypes)
            {
                // Each child wraps the model's shared SpecialDamage definition for that type,
                // looked up through GetSpecialDamageType, not an object owned by the armour.
                SpecialDamageImmunities.Add(new SpecialDamageViewModel(Armour.Model.GetSpecialDamageType(type)));
            }

            // Remove any that are missing
            IEnumerable<SpecialDamageViewModel> outdatedDamageTypes = SpecialDamageImmunities.Where(sd => !Armour.SpecialDamageImmunites.Contains(sd.Type)).ToList();
            // The Where query is copied with ToList first, because removing items while
            // enumerating a live query over the same collection would throw.
            foreach (SpecialDamageViewModel deadModel in outdatedDamageTypes)
            {
                SpecialDamageImmunities.Remove(deadModel);
            }
        }

        /// <summary>
        /// Adds scale objects that the collection does not yet wrap, then removes wrappers whose
        /// warhead no longer appears among the armour's scales. The removal step matches by
        /// Warhead, not by the scale object.
        /// </summary>
        void UpdateWarheadScales()
        {
            // Add new ones
            IEnumerable<ArmourWarheadScale> newWarheadScales = Armour.WarheadScales.Except(WarheadScales.Select(ws => ws.ArmourWarheadScale));
            foreach (ArmourWarheadScale w in newWarheadScales)
            {
                WarheadScales.Add(new ArmourWarheadScaleViewModel(w));
            }

            // Remove the stale ones
            IEnumerable<ArmourWarheadScaleViewModel> outdatedWarheadScales = WarheadScales.Where(ws => !Armour.WarheadScales.Select(aw => aw.Warhead).Contains(ws.Warhead)).ToList();
            foreach (ArmourWarheadScaleViewModel deadModel in outdatedWarheadScales)
            {
                WarheadScales.Remove(deadModel);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed branch does any work; it removes the ArmourUpdated subscription made in
        /// the constructor.
        /// </summary>
        protected virtual void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                Armour.Model.ArmourUpdated -= ArmourModel_ArmourUpdatedEvent;
            }
        }
    }
}
