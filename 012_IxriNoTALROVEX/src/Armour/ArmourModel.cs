/*
 * Owns the armour types, the warheads and a fixed set of special damage entries, and is the place
 * where armour types and warheads are created. Adding an armour gives it a scale for each existing
 * warhead, and adding a warhead gives each armour a scale for it, so every armour holds one scale
 * per warhead. Removing a warhead drops those scales. Child objects call the internal Notify
 * methods from their setters, and the model turns those calls into events; changes to the lists
 * raise ArmourTypesUpdated or WarheadsUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxriNo.Utilities.Extensions;

namespace IxriNo.TALROVEX.Armour
{
    public class ArmourModel
    {
        private List<Armour> mArmourTypes;
        private List<Warhead> mWarheads;
        private List<SpecialDamage> mSpecialDamageTypes;

        public event EventHandler ArmourTypesUpdated;
        public event EventHandler WarheadsUpdated;
        public event EventHandler<ArmourUpdatedEventArgs> ArmourUpdated;
        public event EventHandler<WarheadUpdatedEventArgs> WarheadUpdated;
        public event EventHandler<ArmourWarheadScaleUpdatedEventArgs> ArmourWarheadScaleUpdated;
        public event EventHandler<SpecialDamageUpdatedEventArgs> SpecialDamageUpdated;

        /// <summary>
        /// Sorted by Id on every enumeration, so callers see ascending ids whatever the insertion
        /// order.
        /// </summary>
        public IEnumerable<Armour> ArmourTypes => mArmourTypes.OrderBy(a => a.Id);

        public IEnumerable<Warhead> Warheads => mWarheads.OrderBy(w => w.Id);

        /// <summary>
        /// Kept in constructor order.
        /// </summary>
        public IEnumerable<SpecialDamage> SpecialDamageTypes => mSpecialDamageTypes;

        internal ArmourModel()
        {
            mArmourTypes = new List<Armour>();
            mWarheads = new List<Warhead>();
            // One entry per enum value except None, and nothing here adds or removes entries
            // later, so GetSpecialDamageType returns null for None.
            mSpecialDamageTypes = new List<SpecialDamage>()
            {
                new SpecialDamage(this, SpecialDamageType.CncFire),
                new SpecialDamage(this, SpecialDamageType.CncChem),
                new SpecialDamage(this, SpecialDamageType.Fire),
                new SpecialDamage(this, SpecialDamageType.Chem),
                new SpecialDamage(this, SpecialDamageType.Electric),
            };
        }

        public Armour GetArmourType(int id)
        {
            return mArmourTypes.FirstOrDefault(a => a.Id == id);
        }

        public Armour GetArmourTypeByName(string name)
        {
            // Compares through EqualsOrdinalIgnoreCase, unlike the exact == matches in
            // ArmourIniFile.
            return mArmourTypes.FirstOrDefault(a => a.Name.EqualsOrdinalIgnoreCase(name));
        }

        public Warhead GetWarhead(int id)
        {
            return mWarheads.FirstOrDefault(w => w.Id == id);
        }

        public Warhead GetWarheadByName(string name)
        {
            return mWarheads.FirstOrDefault(w => w.Name.EqualsOrdinalIgnoreCase(name));
        }

        public SpecialDamage GetSpecialDamageType(SpecialDamageType type)
        {
            return mSpecialDamageTypes.FirstOrDefault(sp => sp.Type == type);
        }

        public Armour AddArmourType(int id, string name)
        {
            // Only ids must be unique; a repeated name is accepted.
            if (GetArmourType(id) != null)
            {
                throw new InvalidOperationException("Cannot add an armour type with a duplicate ID");
            }

            // The constructor raises ArmourUpdated, and each scale added below raises it again,
            // all before ArmourTypesUpdated.
            Armour result = new Armour(this, id, name);
            mArmourTypes.Add(result);
            foreach (var wh in mWarheads)
            {
                result.AddWarheadScale(wh);
            }
            NotifyArmourTypesUpdated();
            return result;
        }

        public void RemoveArmourType(Armour armour)
        {
            // Removing an armour that is not in the list still raises ArmourTypesUpdated.
            mArmourTypes.Remove(armour);
            NotifyArmourTypesUpdated();
        }

        public Warhead AddWarhead(int id, string name)
        {
            if (GetWarhead(id) != null)
            {
                throw new InvalidOperationException("Cannot add a warhead with a duplicate ID");
            }

            // The Warhead constructor validates the name and throws before the list changes, which
            // leaves the model untouched.
            Warhead result = new Warhead(this, id, name);
            mWarheads.Add(result);
            foreach (var armourType in mArmourTypes)
            {
                armourType.AddWarheadScale(result);
            }
            NotifyWarheadsUpdated();
            return result;
        }

        public void RemoveWarhead(Warhead warhead)
        {
            // The warhead's scale is then dropped from every armour, and each removal raises
            // ArmourUpdated.
            mWarheads.Remove(warhead);
            foreach (var armourType in mArmourTypes)
            {
                armourType.RemoveWarheadScale(warhead);
            }
            NotifyWarheadsUpdated();
        }

        private void NotifyArmourTypesUpdated()
        {
            // Handlers run synchronously inside the call that made the change.
            ArmourTypesUpdated?.Invoke(this, new EventArgs());
        }

        private void NotifyWarheadsUpdated()
        {
            WarheadsUpdated?.Invoke(this, new EventArgs());
        }

        internal void NotifyArmourUpdated(Armour armour)
        {
            ArmourUpdated?.Invoke(this, new ArmourUpdatedEventArgs() { Armour = armour });
        }

        internal void NotifyWarheadUpdated(Warhead warhead)
        {
            WarheadUpdated?.Invoke(this, new WarheadUpdatedEventArgs() { Warhead = warhead });
        }

        internal void NotifyArmourWarheadScaleUpdated(ArmourWarheadScale warheadScale)
        {
            ArmourWarheadScaleUpdated?.Invoke(this, new ArmourWarheadScaleUpdatedEventArgs() { WarheadScale = warheadScale });
        }

        internal void NotifySpecialDamageUpdated(SpecialDamage specialDamage)
        {
            SpecialDamageUpdated?.Invoke(this, new SpecialDamageUpdatedEventArgs() { SpecialDamage = specialDamage });
        }

        public class ArmourUpdatedEventArgs : EventArgs
        {
            public Armour Armour { get; set; }
        }

        public class WarheadUpdatedEventArgs : EventArgs
        {
            public Warhead Warhead { get; set; }
        }

        public class ArmourWarheadScaleUpdatedEventArgs : EventArgs
        {
            public ArmourWarheadScale WarheadScale { get; set; }
        }

        public class SpecialDamageUpdatedEventArgs : EventArgs
        {
            public SpecialDamage SpecialDamage { get; set; }
        }
    }
}
