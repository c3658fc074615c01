/*
 * Holds one armour type: its id, name, soft flag, one damage scale per warhead and the special
 * damage types it is immune to. Setters and mutators raise ArmourUpdated on the owning
 * ArmourModel. That model creates instances and keeps the scale list in step with its warheads
 * through the internal add and remove methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.TALROVEX.Armour
{
    public class Armour
    {
        private string mName;
        private bool mIsSoft;
        private List<ArmourWarheadScale> mWarheadScales;
        private List<SpecialDamageType> mSpecialDamageImmunities;

        public int Id { get; }

        public ArmourModel Model { get; }

        public string Name
        {
            get => mName;
            set
            {
                mName = value;
                Model.NotifyArmourUpdated(this);
            }
        }

        public bool IsSoft
        {
            get => mIsSoft;
            set
            {
                mIsSoft = value;
                Model.NotifyArmourUpdated(this);
            }
        }

        public IEnumerable<ArmourWarheadScale> WarheadScales => mWarheadScales;

        public IEnumerable<SpecialDamageType> SpecialDamageImmunites => mSpecialDamageImmunities;

        internal Armour(ArmourModel model, int id, string name)
        {
            // Model is assigned first because the Name and IsSoft setters below notify it, so
            // ArmourUpdated fires twice before the model has added this armour to its list.
            Model = model ?? throw new ArgumentNullException(nameof(model));
            Id = id;
            Name = name;
            IsSoft = false;
            mWarheadScales = new List<ArmourWarheadScale>();
            mSpecialDamageImmunities = new List<SpecialDamageType>();
        }

        internal ArmourWarheadScale AddWarheadScale(Warhead warhead)
        {
            // An existing entry is returned without a notification, so the loader can call this
            // twice to set Scale and then ShieldAbsorbency on one entry.
            var existing = mWarheadScales.FirstOrDefault(ws => ws.Warhead == warhead);
            if (existing != null)
            {
                return existing;
            }

            var result = new ArmourWarheadScale(Model, this, warhead);
            mWarheadScales.Add(result);
            Model.NotifyArmourUpdated(this);
            return result;
        }

        internal void RemoveWarheadScale(Warhead warhead)
        {
            var result = mWarheadScales.FirstOrDefault(ws => ws.Warhead == warhead);
            if (result != null)
            {
                mWarheadScales.Remove(result);
                Model.NotifyArmourUpdated(this);
            }
        }

        public void SetSpecialDamageImmunity(SpecialDamageType type, bool immune)
        {
            if (immune)
            {
                if (!mSpecialDamageImmunities.Contains(type))
                {
                    mSpecialDamageImmunities.Add(type);
                    Model.NotifyArmourUpdated(this);
                }
            }
            else
            {
                // Clearing raises a notification even when the type was absent; setting notifies
                // only when something is added.
                mSpecialDamageImmunities.Remove(type);
                Model.NotifyArmourUpdated(this);
            }
        }
    }
}
