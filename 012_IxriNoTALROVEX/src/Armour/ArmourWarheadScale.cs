/*
 * Links one armour to one warhead with a damage scale and a shield absorbency, both starting at
 * 1.0. Instances are made by Armour.AddWarheadScale. Each setter, including the two calls in the
 * constructor, raises ArmourWarheadScaleUpdated on the model.
 */
using System;

namespace IxriNo.TALROVEX.Armour
{
    public class ArmourWarheadScale
    {
        private float mScale;
        private float mShieldAbsorbency;

        public ArmourModel Model { get; }

        public Armour Armour { get; }

        public Warhead Warhead { get; }

        public float Scale
        {
            get => mScale;
            set
            {
                mScale = value;
                Model.NotifyArmourWarheadScaleUpdated(this);
            }
        }

        public float ShieldAbsorbency
        {
            get => mShieldAbsorbency;
            set
            {
                mShieldAbsorbency = value;
                Model.NotifyArmourWarheadScaleUpdated(this);
            }
        }

        internal ArmourWarheadScale(ArmourModel model, Armour armour, Warhead warhead)
        {
            // Model must be set before Scale and ShieldAbsorbency, because their setters notify
            // it.
            Model = model ?? throw new ArgumentNullException(nameof(model));
            Armour = armour ?? throw new ArgumentNullException(nameof(armour));
            Warhead = warhead ?? throw new ArgumentNullException(nameof(warhead));
            Scale = 1.0f;
            ShieldAbsorbency = 1.0f;
        }
    }
}
