/*
 * Holds one warhead: its id, its name, an optional special damage kind, and the chances of that
 * damage and of a visceroid. Each setter raises WarheadUpdated on the owning model.
 */
using System;
using System.Text.RegularExpressions;

namespace IxriNo.TALROVEX.Armour
{
    public class Warhead
    {
        private string mName;
        private SpecialDamage mSpecialDamage;
        private double mSpecialDamageChance;
        private double mVisceroidChance;

        public int Id { get; }

        public ArmourModel Model { get; }

        public string Name
        {
            get => mName;
            set
            {
                // Accepts one or more letters, digits or underscores in either case. Fire_2
                // passes, while Fire 2 or an empty name throws; a null name throws from
                // Regex.IsMatch.
                if (!Regex.IsMatch(value, "^[a-z0-9_]+$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase))
                {
                    throw new ArgumentException("Name must only contain alphanumerics and underscores");
                }

                mName = value;
                Model.NotifyWarheadUpdated(this);
            }
        }

        public SpecialDamage SpecialDamage
        {
            get => mSpecialDamage;
            set
            {
                mSpecialDamage = value;
                Model.NotifyWarheadUpdated(this);
            }
        }

        public double SpecialDamageChance
        {
            get => mSpecialDamageChance;
            set
            {
                mSpecialDamageChance = value;
                Model.NotifyWarheadUpdated(this);
            }
        }

        public double VisceroidChance
        {
            get => mVisceroidChance;
            set
            {
                mVisceroidChance = value;
                Model.NotifyWarheadUpdated(this);
            }
        }

        internal Warhead(ArmourModel model, int id, string name)
        {
            // Model is set before Name because the Name setter notifies it.
            Model = model ?? throw new ArgumentNullException(nameof(model));
            Id = id;
            Name = name;
            // The chance starts at 1.0 even while no special damage is set.
            SpecialDamageChance = 1.0;
            VisceroidChance = 0.0;
        }
    }
}
