using System.Collections.Generic;

namespace IxriNo.TALROVEX.SurfaceEffects
{
    /// <summary>
    /// Displays surface types and their special effects (decal and sound).
    /// </summary>
    public class Hitter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Hitter"/> class.
        /// </summary>
        /// <param name="surface">The surface.</param>
        /// <param name="id">The identifier surface.</param>
        /// <exception cref="System.ArgumentNullException">surface</exception>
        public Hitter(Surface surface, HitterId id)
        {
            // A surface is required because every setter and Add method below reports changes
            // through Surface.Model.
            Surface = surface ?? throw new System.ArgumentNullException(nameof(surface));
            Id = id;
            // The name is fixed from the id at construction and does not change.
            Name = HitterNames.GetName(Id);
            mSounds = new List<string>();
            mEmitters = new List<string>();
            mDecals = new List<string>();
        }

        /// <summary>
        /// Gets the surface.
        /// </summary>
        public Surface Surface { get; }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public HitterId Id { get; }

        /// <summary>
        /// Gets the name of the surface.
        /// </summary>
        public string Name { get; }

        float mDecalSize;
        float mDecalSizeRandom;
        float mDuration;
        float mFriction;
        float mDrag;

        /// <summary>
        /// Gets or sets the size of the decal.
        /// </summary>
        public float DecalSize
        {
            get { return mDecalSize; }
            set
            {
                mDecalSize = value;
                // Every change, even to the same value, notifies the model so it can track the
                // hitter as updated.
                Surface.Model.NotifySurfaceHitterUpdated(this);
            }
        }

        /// <summary>
        /// Gets or sets the decal randomness.
        /// </summary>
        public float DecalSizeRandom
        {
            get { return mDecalSizeRandom; }
            set
            {
                mDecalSizeRandom = value;
                Surface.Model.NotifySurfaceHitterUpdated(this);
            }
        }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        public float Duration
        {
            get { return mDuration; }
            set
            {
                mDuration = value;
                Surface.Model.NotifySurfaceHitterUpdated(this);
            }
        }

        /// <summary>
        /// Gets or sets the friction.
        /// </summary>
        public float Friction
        {
            get { return mFriction; }
            set
            {
                mFriction = value;
                Surface.Model.NotifySurfaceHitterUpdated(this);
            }
        }

        /// <summary>
        /// Gets or sets the drag.
        /// </summary>
        public float Drag
        {
            get { return mDrag; }
            set
            {
                mDrag = value;
                Surface.Model.NotifySurfaceHitterUpdated(this);
            }
        }

        /// <summary>
        /// Callers see the lists only as read-only. Adding must go through the Add methods so the
        /// model is notified.
        /// </summary>
        readonly List<string> mSounds;

        /// <summary>
        /// Gets the sounds.
        /// </summary>
        public IReadOnlyList<string> Sounds { get { return mSounds; } }

        readonly List<string> mEmitters;

        /// <summary>
        /// Gets the emitters.
        /// </summary>
        public IReadOnlyList<string> Emitters { get { return mEmitters; } }

        readonly List<string> mDecals;

        /// <summary>
        /// Gets the decals.
        /// </summary>
        public IReadOnlyList<string> Decals { get { return mDecals; } }

        /// <summary>
        /// Adds the sound.
        /// </summary>
        /// <param name="sound">The sound.</param>
        public void AddSound(string sound)
        {
            // Duplicates and nulls are not filtered; each call appends and sends one notification.
            mSounds.Add(sound);
            Surface.Model.NotifySurfaceHitterUpdated(this);
        }

        /// <summary>
        /// Adds the emitter.
        /// </summary>
        /// <param name="emitter">The emitter.</param>
        public void AddEmitter(string emitter)
        {
            mEmitters.Add(emitter);
            Surface.Model.NotifySurfaceHitterUpdated(this);
        }

        /// <summary>
        /// Adds the decal.
        /// </summary>
        /// <param name="decal">The decal.</param>
        public void AddDecal(string decal)
        {
            mDecals.Add(decal);
            Surface.Model.NotifySurfaceHitterUpdated(this);
        }
    }
}
