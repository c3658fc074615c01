/*
 * Reads and writes the surface effect settings of a SurfaceEffectsModel as INI text, using an
 * ArmourModel to resolve warhead names. Loading starts from a new model and only updates the
 * surfaces and hitters it already contains, found by name. Unknown names and values that don't
 * parse are skipped. Per-hitter settings live in a section named after the surface and the hitter,
 * and Save writes the same layout with invariant-culture numbers.
 */
using IxriNo.Utilities.Extensions;
using IxriNo.Utilities.Ini;
using IxriNo.TALROVEX.Armour;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using static IxriNo.TALROVEX.Armour.SpecialDamage;
using static IxriNo.TALROVEX.SurfaceEffects.Surface;

namespace IxriNo.TALROVEX.SurfaceEffects
{
    public static class SurfaceEffectsINIFile
    {
        public static SurfaceEffectsModel LoadFromFile(string filename, ArmourModel armourModel)
        {
            var file = IniFile.LoadFromFile(filename);
            return LoadFromINI(file, armourModel);
        }

        public static SurfaceEffectsModel Load(Stream stream, ArmourModel armourModel)
        {
            var file = IniFile.Load(stream);
            return LoadFromINI(file, armourModel);
        }

        public static SurfaceEffectsModel LoadFromINI(IniFile iniFile, ArmourModel armourModel)
        {
            var model = new SurfaceEffectsModel();

            // A null IniFile returns the new model with its starting values.
            if (iniFile == null)
            {
                return model;
            }

            var section = iniFile.GetSection("Bullet_Stopping");

            if (section != null)
            {
                foreach (var kv in section.Settings)
                {
                    var surfaceType = model.GetSurfaceTypeByName(kv.Key);
                    if (surfaceType != null)
                    {
                        // A value that EqualsOrdinalIgnoreCase matches to "true" marks the surface
                        // as impermeable. Any other value sets IsPermeable to true.
                        var isImpermeable = kv.Value.EqualsOrdinalIgnoreCase("true");
                        surfaceType.IsPermeable = !isImpermeable;
                    }
                }
            }

            section = iniFile.GetSection("Damage_Warhead");

            // This section is skipped entirely when no ArmourModel is given. Otherwise the value
            // is a warhead name passed to GetWarheadByName, and the result is stored as it is.
            if (section != null && armourModel != null)
            {
                foreach (var kv in section.Settings)
                {
                    var surfaceType = model.GetSurfaceTypeByName(kv.Key);
                    if (surfaceType != null)
                    {
                        surfaceType.DamageType = armourModel.GetWarheadByName(kv.Value);
                    }
                }
            }
            section = iniFile.GetSection("Damage_Rate");

            if (section != null)
            {
                foreach (var kv in section.Settings)
                {
                    var surfaceType = model.GetSurfaceTypeByName(kv.Key);

                    float damageRate;
                    // Values that do not parse leave the default rate in place. The parse uses the
                    // invariant culture, matching the invariant text that Save writes.
                    if (surfaceType != null && float.TryParse(kv.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out damageRate))
                    {
                        surfaceType.DamageRate = damageRate;
                    }
                }
            }

            // Hitter sections are read after the surface-wide sections, once for every hitter of
            // every surface.
            foreach(var surface in model.SurfaceTypes)
            {
                foreach(var hitter in surface.Hitters)
                {
                    LoadSurfaceHitter(model, iniFile, surface, hitter);
                }
            }

            return model;
        }

        private static void LoadSurfaceHitter(SurfaceEffectsModel model, IniFile iniFile, Surface surfaceType, Hitter hitter)
        {
            // For example, surface "Sand" with hitter "Run" reads section "Sand_Run". A missing
            // section leaves the hitter as it was.
            var surfaceHitterName = surfaceType.Name + '_' + hitter.Name;
            var section = iniFile.GetSection(surfaceHitterName);
            if (section == null)
            {
                return;
            }

            float newValue;

            // Each float is set only when it is present and parses. The empty default never
            // parses, so a missing key keeps the current value.
            if (float.TryParse(section.Get("DecalSize", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out newValue))
            {
                hitter.DecalSize = newValue;
            }
            if (float.TryParse(section.Get("DecalSizeRandom", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out newValue))
            {
                hitter.DecalSizeRandom = newValue;
            }
            if (float.TryParse(section.Get("Duration", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out newValue))
            {
                hitter.Duration = newValue;
            }
            if (float.TryParse(section.Get("Friction", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out newValue))
            {
                hitter.Friction = newValue;
            }
            if (float.TryParse(section.Get("Drag", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out newValue))
            {
                hitter.Drag = newValue;
            }

            int serial = 0;
            string k;

            // Lists use keys Sound0, Sound1 and so on, read until the first missing number. With
            // Sound0, Sound1 and Sound3 present, two sounds are added and Sound3 is ignored.
            // Emitters and decals follow the same rule.
            while ((k = section.Get("Sound" + serial.ToInvariantString(), null)) != null)
            {
                hitter.AddSound(k);
                serial++;
            }

            serial = 0;
            while ((k = section.Get("Emitter" + serial.ToInvariantString(), null)) != null)
            {
                hitter.AddEmitter(k);
                serial++;
            }

            serial = 0;
            while ((k = section.Get("Decal" + serial.ToInvariantString(), null)) != null)
            {
                hitter.AddDecal(k);
                serial++;
            }
        }

        /// <summary>
        /// File.Create overwrites any existing file, and the using block closes it after writing.
        /// </summary>
        public static void Save(string filename, SurfaceEffectsModel model)
        {
            using (var ms = File.Create(filename))
            {
                Save(ms, model);
            }
        }

        public static void Save(Stream stream, SurfaceEffectsModel model)
        {
            var iniFile = new IniFile();

            foreach (var surface in model.SurfaceTypes)
            {
                // The flag is written inverted: a permeable surface stores "false", which matches
                // the loader reading "true" as impermeable.
                iniFile.SetSetting("Bullet_Stopping", surface.Name, surface.IsPermeable ? "false" : "true");

                // The damage rate is saved only together with a damage warhead, so a rate on a
                // surface without one is not kept in the file.
                if (surface.DamageType != null)
                {
                    iniFile.SetSetting("Damage_Warhead", surface.Name, surface.DamageType.Name);
                    iniFile.SetSetting("Damage_Rate", surface.Name, surface.DamageRate.ToInvariantString());
                }

                foreach (var hitter in surface.Hitters)
                {
                    SaveSurfaceHitter(model, iniFile, surface, hitter);
                }
            }

            iniFile.Save(stream);
        }

        private static void SaveSurfaceHitter(SurfaceEffectsModel model, IniFile iniFile, Surface surfaceType, Hitter hitter)
        {
            var surfaceHitterName = surfaceType.Name + '_' + hitter.Name;

            // All five floats are written for every hitter, so every hitter gets a section even if
            // nothing was loaded for it.
            iniFile.SetSetting(surfaceHitterName, "DecalSize", hitter.DecalSize.ToInvariantString());
            iniFile.SetSetting(surfaceHitterName, "DecalSizeRandom", hitter.DecalSizeRandom.ToInvariantString());
            iniFile.SetSetting(surfaceHitterName, "Duration", hitter.Duration.ToInvariantString());
            iniFile.SetSetting(surfaceHitterName, "Friction", hitter.Friction.ToInvariantString());
            iniFile.SetSetting(surfaceHitterName, "Drag", hitter.Drag.ToInvariantString());

            // List keys are numbered from 0 with no gaps, which the loader's stop-at-first-missing
            // loop needs in order to read every entry back.
            for (int item = 0; item < hitter.Sounds.Count(); item++)
            {
                iniFile.SetSetting(surfaceHitterName, "Sound" + item.ToInvariantString(), hitter.Sounds.ElementAt(item));
            }
            for (int item = 0; item < hitter.Emitters.Count(); item++)
            {
                iniFile.SetSetting(surfaceHitterName, "Emitter" + item.ToInvariantString(), hitter.Emitters.ElementAt(item));
            }
            for (int item = 0; item < hitter.Decals.Count(); item++)
            {
                iniFile.SetSetting(surfaceHitterName, "Decal" + item.ToInvariantString(), hitter.Decals.ElementAt(item));
            }
        }
    }
}
