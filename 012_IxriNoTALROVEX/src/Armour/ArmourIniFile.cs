/*
 * Reads and writes an ArmourModel as an INI file. Loading starts from an empty model and reads
 * sections in a fixed order: warhead ids, then warhead special damage type and probability, then
 * armour ids and soft armour. It then reads per-armour scale and shield sections, per-type special
 * damage and immunity sections, and finally visceroid chances. Later steps look up, by name,
 * objects created in earlier steps, so the order matters, and failed lookups are skipped quietly.
 * Saving walks the model in Id order into a fresh IniFile and writes it to the stream in one call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using IxriNo.Utilities;
using IxriNo.Utilities.Extensions;
using IxriNo.Utilities.Ini;

namespace IxriNo.TALROVEX.Armour
{
    public static class ArmourIniFile
    {
        public static ArmourModel LoadFromFile(string filename)
        {
            return LoadFromIni(IniFile.LoadFromFile(filename));
        }

        public static ArmourModel Load(Stream stream)
        {
            return LoadFromIni(IniFile.Load(stream));
        }

        public static ArmourModel LoadFromIni(IniFile iniFile)
        {
            // The model already holds its five special damage entries, so the special damage
            // sections can be matched even when no armour is read.
            var result = new ArmourModel();

            // Abort with an empty model if not initialized.
            if (iniFile == null)
            {
                return result;
            }

            // Read warheads
            IniSection section = iniFile.GetSection("Warhead_Save_IDs");
            if (section != null)
            {
                foreach (var setting in section.Settings)
                {
                    // Values that are not integers are skipped. A repeated id makes AddWarhead
                    // throw, and a name with characters other than letters, digits and underscores
                    // makes the Warhead constructor throw; either aborts the whole load.
                    if (int.TryParse(setting.Value, out int id))
                    {
                        result.AddWarhead(id, setting.Key);
                    }
                }
            }

            // Read special damage settings
            section = iniFile.GetSection("Special_Damage_Type");
            if (section != null)
            {
                foreach (var specialDamage in section.Settings)
                {
                    // Needs the warheads read above. Names match with case-sensitive ==, and the
                    // value must equal an enum name such as Fire or CncChem; unknown warheads or
                    // types are ignored.
                    Warhead warhead = result.Warheads.FirstOrDefault(w => w.Name == specialDamage.Key);
                    SpecialDamage sDamage = result.SpecialDamageTypes.FirstOrDefault(sd => sd.Type.ToString() == specialDamage.Value);
                    if (warhead != null && sDamage != null)
                    {
                        warhead.SpecialDamage = sDamage;
                    }
                }
            }

            // Read the chance of a special damage being applied for each warhead
            section = iniFile.GetSection("Special_Damage_Probability");
            if (section != null)
            {
                foreach (var specialDamage in section.Settings)
                {
                    Warhead warhead = result.Warheads.FirstOrDefault(w => w.Name == specialDamage.Key);
                    // The invariant culture makes 0.25 parse the same on every locale; an
                    // unparsable value leaves the warhead's default chance of 1.0.
                    if (warhead != null && float.TryParse(specialDamage.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float percentage))
                    {
                        warhead.SpecialDamageChance = percentage;
                    }
                }
            }

            // Read armour
            section = iniFile.GetSection("Armor_Save_IDs");
            if (section != null)
            {
                foreach (var setting in section.Settings)
                {
                    // Armour is read after warheads, so AddArmourType gives each new armour a 1.0
                    // scale entry for every warhead already loaded.
                    if (int.TryParse(setting.Value, out int id))
                    {
                        result.AddArmourType(id, setting.Key);
                    }
                }
            }

            // Configure soft armour
            section = iniFile.GetSection("Soft_Armor");
            if (section != null)
            {
                foreach (var softArmour in section.Settings)
                {
                    // Keys of Soft_Armor are ignored; each value names an armour, matched exactly.
                    var armourType = result.ArmourTypes.FirstOrDefault(a => a.Name == softArmour.Value);
                    if (armourType != null)
                    {
                        armourType.IsSoft = true;
                    }
                }
            }

            // Load the data for each armour type
            foreach (var armour in result.ArmourTypes)
            {
                // Runs after all warheads and armour exist, since the per-armour sections refer to
                // both by name.
                LoadArmourScales(result, iniFile, armour);
            }

            // Load the settings for each special damage type
            foreach (var specialDamage in result.SpecialDamageTypes)
            {
                // Runs after armour is loaded because the Impervious sections name armour types to
                // mark immune.
                LoadSpecialDamageSettings(result, iniFile, specialDamage);
            }
            
            // Read the visceroid chance for each warhead
            section = iniFile.GetSection("Visceroid_Probability");
            if (section != null)
            {
                foreach (var viscChance in section.Settings)
                {
                    Warhead warhead = result.Warheads.FirstOrDefault(w => w.Name == viscChance.Key);
                    // Warheads not listed here keep a visceroid chance of 0.
                    if (warhead != null && float.TryParse(viscChance.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float percentage))
                    {
                        warhead.VisceroidChance = percentage;
                    }
                }
            }

            return result;
        }

        private static void LoadArmourScales(ArmourModel model, IniFile iniFile, Armour armour)
        {
            // Read scales
            IniSection section = iniFile.GetSection("Scale_" + armour.Name);
            if (section != null)
            {
                foreach (var armourScale in section.Settings)
                {
                    Warhead warhead = model.Warheads.FirstOrDefault(w => w.Name == armourScale.Key);
                    if (warhead != null && float.TryParse(armourScale.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float damageScale))
                    {
                        // Updates the entry made when the armour was added, rather than creating a
                        // second one.
                        armour.AddWarheadScale(warhead).Scale = damageScale;
                    }
                }
            }

            // Read shield values
            section = iniFile.GetSection("Shield_" + armour.Name);
            if (section != null)
            {
                foreach (var armourShield in section.Settings)
                {
                    Warhead warhead = model.Warheads.FirstOrDefault(w => w.Name == armourShield.Key);
                    if (warhead != null && float.TryParse(armourShield.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float shieldAbsorbency))
                    {
                        armour.AddWarheadScale(warhead).ShieldAbsorbency = shieldAbsorbency;
                    }
                }
            }
        }

        private static void LoadSpecialDamageSettings(ArmourModel model, IniFile iniFile, SpecialDamage specialDamage)
        {
            IniSection section = iniFile.GetSection("Special_Damage_" + specialDamage.Type.ToString());
            if (section != null)
            {
                // A missing or unmatched Warhead value sets the link to null.
                specialDamage.Warhead = model.Warheads.FirstOrDefault(w => w.Name == section.Get("Warhead"));

                // When the value does not parse as an integer, and the fallback "x" never does,
                // TryParse yields 0. DurationSeconds then becomes 0, not the constructor default
                // of 1. Scale below is read the same way, so only whole numbers are accepted
                // there.
                int.TryParse(section.Get("Duration", "x"), out int duration);
                specialDamage.DurationSeconds = duration;

                int.TryParse(section.Get("Scale", "x"), out int damage);
                specialDamage.Damage = damage;
            }

            section = iniFile.GetSection("Impervious_" + specialDamage.Type.ToString());
            if (section != null)
            {
                foreach(var imperviousArmour in section.Settings)
                {
                    // Unknown armour names are skipped through the null-conditional call.
                    model.ArmourTypes.FirstOrDefault(a => a.Name == imperviousArmour.Value)?.SetSpecialDamageImmunity(specialDamage.Type, true);
                }
            }
        }

        public static void Save(string filename, ArmourModel model)
        {
            // File.Create truncates an existing file; the using block closes it even if writing
            // throws.
            using (var stream = File.Create(filename))
            {
                Save(stream, model);
            }
        }

        public static void Save(Stream stream, ArmourModel model)
        {
            var ini = new IniFile();

            // Write warheads
            int warheadIndex = 0;
            // Warheads are written by ascending Id. Warhead_Types is keyed by a running index 0,
            // 1, 2, and Warhead_Save_IDs maps name to id; the loader reads only the latter.
            var orderedWarheads = model.Warheads.OrderBy(w => w.Id);
            foreach (var warhead in orderedWarheads)
            {
                ini.SetSetting("Warhead_Types", warheadIndex.ToInvariantString(), warhead.Name);
                ini.SetSetting("Warhead_Save_IDs", warhead.Name, warhead.Id.ToInvariantString());

                warheadIndex++;

                // Type and probability are written only for warheads that have special damage, so
                // a chance set without a type is not saved.
                if (warhead.SpecialDamage != null)
                {
                    ini.SetSetting("Special_Damage_Type", warhead.Name, warhead.SpecialDamage.Type.ToString());
                    ini.SetSetting("Special_Damage_Probability", warhead.Name, warhead.SpecialDamageChance.ToInvariantString());
                }

                // A chance of 0 is omitted, and the loader restores it as the default of 0.
                if (warhead.VisceroidChance > 0)
                {
                    ini.SetSetting("Visceroid_Probability", warhead.Name, warhead.VisceroidChance.ToInvariantString());
                }
            }

            // Write armour
            int armourIndex = 0;
            // Soft_Armor has its own index: with armours A (soft), B and C (soft), it gets keys 0
            // and 1 while Armor_Types gets 0, 1 and 2.
            int softIndex = 0;
            // This deferred query is enumerated twice, here and for the scale sections, giving the
            // same Id order both times.
            var orderedArmour = model.ArmourTypes.OrderBy(a => a.Id);
            foreach (var armour in orderedArmour)
            {
                ini.SetSetting("Armor_Types", armourIndex.ToInvariantString(), armour.Name);
                ini.SetSetting("Armor_Save_IDs", armour.Name, armour.Id.ToInvariantString());
                armourIndex++;

                if (armour.IsSoft)
                {
                    ini.SetSetting("Soft_Armor", softIndex.ToInvariantString(), armour.Name);
                    softIndex++;
                }
            }

            // Write the warhead scales and shield absorbency for armour
            foreach (var armour in orderedArmour)
            {
                var section = "Scale_" + armour.Name;
                var shieldSection = "Shield_" + armour.Name;
                // Every scale entry is written, including untouched 1.0 defaults, and each
                // produces both a Scale_ and a Shield_ entry.
                foreach (var warheadScale in armour.WarheadScales)
                {
                    ini.SetSetting(section, warheadScale.Warhead.Name, warheadScale.Scale.ToInvariantString());
                    ini.SetSetting(shieldSection, warheadScale.Warhead.Name, warheadScale.ShieldAbsorbency.ToInvariantString());
                }
            }

            // Write individual special damage settings
            foreach (var specialDamage in model.SpecialDamageTypes)
            {
                var section = "Special_Damage_" + specialDamage.Type.ToString();
                // Duration and Scale are written for all five special damage types even when
                // unused; Warhead is written only when set.
                if (specialDamage.Warhead != null)
                {
                    ini.SetSetting(section, "Warhead", specialDamage.Warhead.Name);
                }
                ini.SetSetting(section, "Duration", specialDamage.DurationSeconds.ToInvariantString());
                ini.SetSetting(section, "Scale", specialDamage.Damage.ToInvariantString());

                var immuneIndex = 0;
                var immuneSection = "Impervious_" + specialDamage.Type.ToString();
                // Immune armour is listed by ascending Id, with keys counted from 0 per special
                // damage type.
                foreach (var armour in model.ArmourTypes.Where(a => a.SpecialDamageImmunites.Contains(specialDamage.Type)))
                {
                    ini.SetSetting(immuneSection, immuneIndex.ToInvariantString(), armour.Name);
                    immuneIndex++;
                }
            }

            ini.Save(stream);
        }
    }
}
