/*
 * Reads and writes the armour and warhead settings of an ArmourModel as INI text through IniFile.
 * Loading builds a new model and fills it one section at a time. Warheads and armour types are
 * created first from their save-ID sections, and every later section finds them by name, so the
 * order of steps in LoadFromINI matters. Saving walks the model in ID order and writes the section
 * and key layout the loader reads. Numbers are written in the invariant culture so the text reads
 * back the same on any locale.
 */
using IxriNo.Utilities.Extensions;
using IxriNo.Utilities.Ini;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using static IxriNo.TALROVEX.Armour.SpecialDamage;

namespace IxriNo.TALROVEX.Armour
{
    public static class ArmourINIFile
    {
        public static ArmourModel LoadFromFile(string filename)
        {
            return LoadFromINI(IniFile.LoadFromFile(filename));
        }

        public static ArmourModel Load(Stream stream)
        {
            return LoadFromINI(IniFile.Load(stream));
        }

        public static ArmourModel LoadFromINI(IniFile iniFile)
        {
            var model = new ArmourModel();

            // A null IniFile returns the new model as constructed rather than throwing.
            if (iniFile == null)
            {
                return model;
            }

            // Each entry maps a warhead name to its integer ID, and entries whose value is not an
            // integer are skipped. This step must run first, because the later warhead sections
            // can only match names added here.
            var section = iniFile.GetSection("Warhead_Save_IDs");
            if (section != null)
            {
                foreach (var kv in section.Settings)
                {
                    int warheadID;
                    if (int.TryParse(kv.Value, out warheadID))
                    {
                        model.AddWarhead(warheadID, kv.Key);
                    }
                }
            }

            section = iniFile.GetSection("Special_Damage_Type");
            if (section != null)
            {
                foreach (var kv in section.Settings)
                {
                    // The value must equal a special damage type's enum name as given by ToString,
                    // which is what Save writes. An unknown warhead or type name leaves the
                    // warhead unchanged.
                    var warhead = model.Warheads.FirstOrDefault(w => w.Name == kv.Key);
                    var specialDamageType = model.SpecialDamageTypes.FirstOrDefault(sd => sd.Type.ToString() == kv.Value);
                    if (warhead != null && specialDamageType != null)
                    {
                        warhead.SpecialDamage = specialDamageType;
                    }                    
                }
            }

            // Probabilities parse with the invariant culture, so "0.25" reads as 0.25 on any
            // machine. A value such as "0,25" fails to parse and is ignored.
            section = iniFile.GetSection("Special_Damage_Probability");
            if (section != null)
            {
                foreach (var kv in section.Settings)
                {
                    var warhead = model.Warheads.FirstOrDefault(w => w.Name == kv.Key);
                    float probability;
                    if (warhead != null && float.TryParse(kv.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out probability))
                    {
                        warhead.SpecialDamageChance = probability;
                    }
                }
            }

            // Armour types are added here, before the Soft_Armor, Scale_, Shield_ and Impervious_
            // steps, which all look armour up by name.
            section = iniFile.GetSection("Armor_Save_IDs");
            if (section != null)
            {
                foreach (var kv in section.Settings)
                {
                    int armourID;
                    if (int.TryParse(kv.Value, out armourID))
                    {
                        model.AddArmourType(armourID, kv.Key);
                    }
                }
            }

            section = iniFile.GetSection("Soft_Armor");
            if (section != null)
            {
                foreach (var kv in section.Settings)
                {
                    // Here the value names the armour and the key is only the serial number Save
                    // writes, so any key works.
                    var armourType = model.ArmourTypes.FirstOrDefault(a => a.Name == kv.Value);
                    if (armourType != null)
                    {
                        armourType.IsSoft = true;
                    }
                }
            }

            // Per-armour sections are named from the armour's name; for example, armour "Light"
            // reads "Scale_Light" and "Shield_Light".
            foreach(var armourType in  model.ArmourTypes)
            {
                LoadArmourScales(model, iniFile, armourType);
            }

            // Visits the special damage entries the new model already holds. The loader never adds
            // any; it only fills in their settings.
            foreach(var specialDamageType in model.SpecialDamageTypes)
            {
                LoadSpecialDamageSettings(model, iniFile, specialDamageType);
            }

            // Follows the same rules as Special_Damage_Probability: unknown warhead names and
            // values that don't parse are skipped.
            section = iniFile.GetSection("Visceroid_Probability");
            if (section != null)
            {
                foreach (var viscChance in section.Settings)
                {
                    var warhead = model.Warheads.FirstOrDefault(w => w.Name == viscChance.Key);
                    float probability;
                    if (warhead != null && float.TryParse(viscChance.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out probability))
                    {
                        warhead.VisceroidChance = probability;
                    }
                }
            }

            return model;
        }

        /// <summary>
        /// Loads the shield absorbency rates (if any) and the damage scalings for each warhead against this armour type
        /// </summary>
        /// <param name="armour"></param>
        private static void LoadArmourScales(ArmourModel model, IniFile iniFile, Armour armour)
        {
            // Load damage scales
            var section = iniFile.GetSection("Scale_" + armour.Name);
            if (section != null)
            {
                foreach (var armourScale in section.Settings)
                {
                    // Keys name warheads and values are damage multipliers. A warhead that is not
                    // listed in the section gets no scale entry from this loop.
                    var warhead = model.Warheads.FirstOrDefault(w => w.Name == armourScale.Key);
                    float scale;
                    if (warhead != null && float.TryParse(armourScale.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out scale))
                    {
                        armour.AddWarheadScale(warhead).Scale = scale;
                    }
                }
            }

            // Shield values are read after the damage scales, and each one sets only
            // ShieldAbsorbency on the entry that AddWarheadScale returns.
            var section3 = iniFile.GetSection("Shield_" + armour.Name);
            if (section3 != null)
            {
                foreach (var armourShield in section3.Settings)
                {
                    var warhead = model.Warheads.FirstOrDefault(w => w.Name == armourShield.Key);
                    float shieldAbsorbency;
                    if (warhead != null && float.TryParse(armourShield.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out shieldAbsorbency))
                    {
                        armour.AddWarheadScale(warhead).ShieldAbsorbency = shieldAbsorbency;
                    }
                }
            }
        }

        private static void LoadSpecialDamageSettings(ArmourModel model, IniFile iniFile, SpecialDamage specialDamage)
        {
            // The section name is "Special_Damage_" followed by the type's enum name, which
            // matches what Save writes.
            var section = iniFile.GetSection("Special_Damage_" + specialDamage.Type.ToString());
            if (section != null)
            {
                // When no loaded warhead's name equals the Warhead value, FirstOrDefault leaves
                // Warhead null.
                specialDamage.Warhead = model.Warheads.FirstOrDefault(w => w.Name == section.Get("Warhead", null));

                int intResult;
                // The "x" default makes the parse fail when the key is missing, and a failed
                // TryParse outputs 0. So a missing or non-integer Duration or Scale sets the value
                // to 0 rather than keeping the old one.
                int.TryParse(section.Get("Duration", "x"), out intResult);
                specialDamage.DurationSeconds = intResult;
                
                int.TryParse(section.Get("Scale", "x"), out intResult);
                // The file's Scale key is stored in Damage.
                specialDamage.Damage = intResult;
            }

            section = iniFile.GetSection("Impervious_" + specialDamage.Type.ToString());
            if (section != null)
            {
                foreach (var imperviousArmour in section.Settings)
                {
                    // As with Soft_Armor, the armour is matched by value and the key is only a
                    // serial number.
                    var armour = model.ArmourTypes.FirstOrDefault(a => a.Name == imperviousArmour.Value);
                    if (armour != null)
                    {
                        armour.SetSpecialDamageImmunity(specialDamage.Type, true);
                    }
                }
            }
        }

        public static void Save(string filename, ArmourModel model)
        {
            // File.Create replaces any existing file, and the using block closes it once the
            // stream overload returns.
            using (var ms = File.Create(filename))
            {
                Save(ms, model);
            }
        }

        public static void Save(Stream stream, ArmourModel model)
        {
            var iniFile = new IniFile();

            // Save the whole warhead dictionary in the "Warhead_Types" section and update the
            // reference section
            int warheadIndex = 0;
            // Ordering by ID fixes the output order. For example, warheads A (ID 5) and B (ID 2)
            // give Warhead_Types 0=B, 1=A and Warhead_Save_IDs B=2, A=5. LoadFromINI reads back
            // only the save-ID section.
            foreach (var warhead in model.Warheads.OrderBy(w => w.ID))
            {
                iniFile.SetSetting("Warhead_Types", warheadIndex.ToInvariantString(), warhead.Name);
                iniFile.SetSetting("Warhead_Save_IDs", warhead.Name, warhead.ID.ToInvariantString());
                warheadIndex++;

                // Type and probability are written only for warheads that have special damage.
                // Visceroid chance is written only when above 0, so a zero chance is simply absent
                // from the file.
                if (warhead.SpecialDamage != null)
                {
                    iniFile.SetSetting("Special_Damage_Type", warhead.Name, warhead.SpecialDamage.Type.ToString());
                    iniFile.SetSetting("Special_Damage_Probability", warhead.Name, warhead.SpecialDamageChance.ToInvariantString());
                }

                if (warhead.VisceroidChance > 0)
                {
                    iniFile.SetSetting("Visceroid_Probability", warhead.Name, warhead.VisceroidChance.ToInvariantString());
                }
            }

            // Save the whole armour dictionary in the "Armor_Types" section and update the
            // reference section
            int armourIndex = 0;
            // Soft armour has its own counter, so Soft_Armor keys run 0, 1, 2 without gaps even
            // when non-soft armour sits between soft entries.
            int softArmourIndex = 0;
            foreach (var armorType in model.ArmourTypes.OrderBy(a => a.ID))
            {
                iniFile.SetSetting("Armor_Types", armourIndex.ToInvariantString(), armorType.Name);
                iniFile.SetSetting("Armor_Save_IDs", armorType.Name, armorType.ID.ToInvariantString());
                armourIndex++;

                if (armorType.IsSoft)
                {
                    iniFile.SetSetting("Soft_Armor", softArmourIndex.ToInvariantString(), armorType.Name);
                    softArmourIndex++;
                }
            }

            // Save the scales and shield absorbency rates for all warheads against each type of armour
            foreach (var armorType in model.ArmourTypes.OrderBy(a => a.ID))
            {
                var damageScaleSubsection = "Scale_" + armorType.Name;
                var shieldAbsorbencySubsection = "Shield_" + armorType.Name;

                // Every scale entry writes both a Scale_ and a Shield_ value, so the shield
                // section appears even for entries that were loaded from Scale_ alone.
                foreach (var warheadScale in armorType.WarheadScales)
                {
                    iniFile.SetSetting(damageScaleSubsection, warheadScale.Warhead.Name, warheadScale.Scale.ToInvariantString());
                    iniFile.SetSetting(shieldAbsorbencySubsection, warheadScale.Warhead.Name, warheadScale.ShieldAbsorbency.ToInvariantString());
                }
            }

            // Save the special damages that can be assigned to warheads
            foreach(var specialDamage in model.SpecialDamageTypes)
            {
                var specialDamageSubsection = "Special_Damage_" + specialDamage.Type.ToString();

                // Warhead is omitted when unset, but Duration and Scale are always written.
                if (specialDamage.Warhead != null)
                {
                    iniFile.SetSetting(specialDamageSubsection, "Warhead", specialDamage.Warhead.Name);
                }
                iniFile.SetSetting(specialDamageSubsection, "Duration", specialDamage.DurationSeconds.ToInvariantString());
                iniFile.SetSetting(specialDamageSubsection, "Scale", specialDamage.Damage.ToInvariantString());

                var imperviousArmourSubsection = "Impervious_" + specialDamage.Type.ToString();

                int serial = 0;
                // Impervious keys are serials from 0 over armour types, in model order, whose
                // immunity list holds this type. The loader reads only the values.
                foreach (var imperviousArmourType in model.ArmourTypes.Where(a => a.SpecialDamageImmunites.Contains(specialDamage.Type)))
                {
                    iniFile.SetSetting(imperviousArmourSubsection, serial.ToInvariantString(), imperviousArmourType.Name);
                    serial++;
                }
            }

            // Nothing reaches the stream until the whole IniFile has been built.
            iniFile.Save(stream);
        }
    }
}
