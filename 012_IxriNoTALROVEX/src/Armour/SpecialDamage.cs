/*
 * Lists the special damage kinds and holds the settings for one kind: the warhead it uses, a
 * duration in seconds and a damage amount. ArmourModel creates one per kind except None, and each
 * setter raises SpecialDamageUpdated on the model.
 */
using System;

namespace IxriNo.TALROVEX.Armour
{
    public enum SpecialDamageType
    {
        None = 0,
        CncFire = 1,
        CncChem = 2,
        Fire = 3,
        Chem = 4,
        Electric = 5,
    }

    public class SpecialDamage
    {
        private Warhead warhead;
        private int durationSeconds;
        private int damage;

        public ArmourModel Model { get; }

        public SpecialDamageType Type { get; }

        public Warhead Warhead
        {
            get => warhead;
            set
            {
                warhead = value;
                Model.NotifySpecialDamageUpdated(this);
            }
        }

        public int DurationSeconds
        {
            get => durationSeconds;
            set
            {
                durationSeconds = value;
                Model.NotifySpecialDamageUpdated(this);
            }
        }

        public int Damage
        {
            get => damage;
            set
            {
                damage = value;
                Model.NotifySpecialDamageUpdated(this);
            }
        }

        public SpecialDamage(ArmourModel model, SpecialDamageType type)
        {
            Model = model ?? throw new ArgumentNullException(nameof(model));
            Type = type;
            // Starts at 1 second and 0 damage; the INI loader overwrites both with 0 when a
            // section's values fail to parse.
            DurationSeconds = 1;
            Damage = 0;
        }
    }
}
