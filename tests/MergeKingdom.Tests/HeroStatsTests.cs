/*
 * Checks HeroStats.ApplyGearModifier on gear parsed from JSON. The index picks one
 * propertyType/value pair. Flat HP raises both max and current HP, flat damage adds to
 * totalFlatDamage, and an index past the arrays changes nothing.
 */
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Data;
using Newtonsoft.Json;
using Xunit;

namespace MergeKingdom.Tests
{
    public class HeroStatsTests
    {
        [Fact]
        public void GearPropertyTypePicksTheStatItsValueAddsTo()
        {
            GearData gear = JsonConvert.DeserializeObject<GearData>(
                "{ \"gearId\": \"sword_1\", \"propertyType\": [\"ADD_FLAT_HP\", \"ADD_FLAT_DAMAGE\"], \"value\": [40, 7] }");
            var stats = new HeroStats { maxHP = 100f, currHP = 10f, totalFlatDamage = 5f };

            // Index 0 is ADD_FLAT_HP with 40, so maxHP goes from 100 to 140. currHP ends at 140
            // rather than 10 + 40 = 50, so it follows the new maximum.
            stats.ApplyGearModifier(gear, 0);
            Assert.Equal(140f, stats.maxHP);
            Assert.Equal(140f, stats.currHP);
            Assert.Equal(5f, stats.totalFlatDamage);

            stats.ApplyGearModifier(gear, 1);
            Assert.Equal(12f, stats.totalFlatDamage);
            Assert.Equal(140f, stats.maxHP);

            // Index 2 is past both two-element arrays, so both stats keep their values and the
            // call returns without an exception.
            stats.ApplyGearModifier(gear, 2);
            Assert.Equal(12f, stats.totalFlatDamage);
            Assert.Equal(140f, stats.maxHP);
        }
    }
}
