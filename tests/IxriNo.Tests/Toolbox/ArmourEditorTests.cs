/*
 * Edits an armour INI only through the editor's view models wrapped around objects taken from the
 * loaded model, then saves that model. Each setter must therefore write through to the model
 * object it wraps. The saved text and a reload confirm the new Steel scale, Fire special damage,
 * chance and duration.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxriNo.TALROVEX.Armour;
using IxriNo.Toolbox.ArmorINI;
using Xunit;

namespace IxriNo.Tests.Toolbox
{
    public class ArmourEditorTests
    {
        [Fact]
        public void ArmourIniIsEditedThroughTheViewModels()
        {
            using (var folder = new TestFolder())
            {
                var path = folder.File("armor.ini");
                File.WriteAllText(path, "[Warhead_Save_IDs]\nSteel=0\nFire=1\n[Armor_Save_IDs]\nFlesh=0\n[Scale_Flesh]\nSteel=1.5\nFire=2\n");
                var model = ArmourIniFile.LoadFromFile(path);

                var armour = new ArmourViewModel(model.GetArmourTypeByName("Flesh"));
                var warhead = new WarheadViewModel(model.GetWarheadByName("Fire"));
                var burning = new SpecialDamageViewModel(model.GetSpecialDamageType(SpecialDamageType.Fire));
                var steelScale = armour.WarheadScales.Single(s => s.WarheadName == "Steel");
                var changes = new List<string>();
                // The handlers only record that each view model raised PropertyChanged, whatever
                // property it named.
                steelScale.PropertyChanged += (s, e) => changes.Add("scale");
                warhead.PropertyChanged += (s, e) => changes.Add("warhead");

                steelScale.Scale = 0.25f;
                // The setter takes an enum value, yet the reload returns a SpecialDamage entry of
                // that type, so the value reaches the model's entry.
                warhead.SpecialDamageType = SpecialDamageType.Fire;
                warhead.SpecialDamageChance = 0.5;
                burning.DurationSeconds = 3;
                ArmourIniFile.Save(path, model);

                Assert.Contains("scale", changes);
                Assert.Contains("warhead", changes);
                var text = File.ReadAllText(path);
                Assert.Contains("Steel=0.25", text);
                // The duration set through the special damage view model is saved under a Duration
                // key.
                Assert.Contains("Duration=3", text);
                var reloaded = ArmourIniFile.LoadFromFile(path).GetWarheadByName("Fire");
                Assert.Equal(SpecialDamageType.Fire, reloaded.SpecialDamage?.Type);
                Assert.Equal(0.5, reloaded.SpecialDamageChance);
            }
        }
    }
}
