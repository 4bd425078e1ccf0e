/*
 * Migrates a saved game across app versions. GetVersionUpdateBlocks returns one block per
 * migration step, each tagged with fromVersion and toVersion. Each block decides in ShouldExecute,
 * from the save's version and the app's version, whether it applies. Execute then changes or
 * replaces the save through PersistenceManager and DataProvider. It reports through didReset
 * whether the blocks that wipe the save did so. The early blocks run only when the save equals
 * their exact fromVersion. The later ones run for any save older than a fixed version.
 * GearUpdateBlock instead matches a list of version strings.
 */
using System;
using System.Collections.Generic;
using BrataRen.MergeKingdom.Components;
using UnityEngine;

namespace BrataRen.MergeKingdom.Data{
    using Version = System.Version;
    public static class VersionUpdateBlockManager{
        public static List<VersionUpdateBlock> GetVersionUpdateBlocks()
        {
            // A new list is built on each call, in the order written here. The initializer's
            // fromVersion and toVersion are the only values set on each block. Blocks that read
            // toVersion need it set, or new Version(null) throws. Two blocks start from 1.6.0. No
            // block starts between 1.9.0 and 1.16.0.
            var updateBlocks = new List<VersionUpdateBlock>()
            {
                new Version_1_0_0to_1_1_0
                {
                    fromVersion = "1.0.0",
                    toVersion = "1.1.0"
                },
                new Version_1_1_0to_1_2_0
                {
                    fromVersion = "1.1.0",
                    toVersion = "1.2.0"
                },
                new Version_1_2_0to_1_3_0
                {
                    fromVersion = "1.2.0",
                    toVersion = "1.3.0"
                },
                new Version_1_3_0to_1_4_0
                {
                    fromVersion = "1.3.0",
                    toVersion = "1.4.0"
                },
                new Version_1_4_0to_1_5_0
                {
                    fromVersion = "1.4.0",
                    toVersion = "1.5.0"
                },
                new Version_1_5_0to_1_6_0
                {
                    fromVersion = "1.5.0",
                    toVersion = "1.6.0"
                },
                new Version_1_6_0to_1_7_0
                {
                    fromVersion = "1.6.0",
                    toVersion = "1.7.0"
                },
                new Version_1_7_0to_1_8_0
                {
                    fromVersion = "1.7.0",
                    toVersion = "1.8.0"
                },
                new Version_1_6_0to_1_8_0
                {
                    fromVersion = "1.6.0",
                    toVersion = "1.8.0"
                },
                new Version_1_8_0to_1_9_0
                {
                    fromVersion = "1.8.0",
                    toVersion = "1.9.0"
                },
                new KnightUpdateBlock
                {
                    fromVersion = "1.16.0",
                    toVersion = "1.17.0"
                },
                new GiveGemsUpdate
                {
                    fromVersion = "1.17.0",
                    toVersion = "1.17.1"
                },
                new GearUpdateBlock
                {
                    fromVersion = "1.17.1",
                    toVersion = "1.18.2"
                },
                new KnightPromotionFixBlock
                {
                    fromVersion = "1.19.0",
                    toVersion = "1.20.0"
                },
                new VersionBlock_1_20_0_to_1_21_0
                {
                    fromVersion = "1.20.0",
                    toVersion = "1.21.0"
                },
                new VersionBlock_1_21_0_to_1_22_0
                {
                    fromVersion = "1.21.0",
                    toVersion = "1.22.0"
                },
                new VersionBlock_1_23_0_to_1_24_0
                {
                    fromVersion = "1.23.0",
                    toVersion = "1.24.0"
                }
            };

            return updateBlocks;
        }
    }


    /// <summary>
    /// Base for one migration step. The helpers parse strings with System.Version, which compares
    /// numbers part by part and throws on null or malformed input.
    /// </summary>
    public abstract class VersionUpdateBlock
    {
        public string fromVersion;
        public string toVersion;

        /// <summary>
        /// Returns whether this step applies to a save of currSaveVersion running under app version
        /// currAppVersion.
        /// </summary>
        public abstract bool ShouldExecute(string currSaveVersion, string currAppVersion);

        /// <summary>
        /// Migrates the save in place. didReset reports to the caller whether the step says the
        /// save was reset.
        /// </summary>
        public abstract void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset);

        /// <summary>
        /// True only when the given version equals fromVersion exactly. "1.0" does not equal
        /// "1.0.0", because a missing build part sorts before 0.
        /// </summary>
        public bool AppIsFromVersion(string saveVersion)
        {
            var saveVersionFrom = new Version(fromVersion);
            var targetVersion = new Version(saveVersion); 
            if (targetVersion.CompareTo(saveVersionFrom) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Strict less-than by number. A save at "1.9.0" is below "1.17.0" because 9 &lt; 17, which
        /// a plain string comparison would get wrong.
        /// </summary>
        public bool SaveVersionIsLessThan(string targetVersion, string currSaveVersion)
        {
            var target = new Version(targetVersion);
            var saveVersion = new Version(currSaveVersion);
            if (saveVersion.CompareTo(target) < 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Strict greater-than, the mirror of SaveVersionIsLessThan. Equal versions give false.
        /// </summary>
        public bool SaveVersionIsGreaterThan(string targetVersion, string currSaveVersion)
        {
            var target = new Version(targetVersion);
            var saveVersion = new Version(currSaveVersion);
            if (saveVersion.CompareTo(target) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the argument with VersionManager.APP_VERSION, the running app's version, and
        /// not with any save version.
        /// </summary>
        public bool VersionEqualToo(string targetVersion)
        {
            var target = new Version(targetVersion);
            var saveVersion = new Version(VersionManager.APP_VERSION);
            if (target.CompareTo(saveVersion) == 0)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Wipes saves made by 1.0.0. ShouldExecute needs both of these: the save equals fromVersion,
    /// and the save is older than the app. A 1.0.0 save under app 1.2.0 qualifies. Under app 1.0.0
    /// it does not. toVersion is not consulted.
    /// </summary>
    public class Version_1_0_0to_1_1_0  : VersionUpdateBlock
    {
        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            var saveVersionTarget = new Version(currSaveVersion);
            var appVersionTarget = new Version(currAppVersion);

            if (AppIsFromVersion(currSaveVersion) && saveVersionTarget.CompareTo(appVersionTarget)<0)
            {
                return true;
            }
            return false;

        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            // The old save is backed up under its own version before the delete, then a fresh save
            // is loaded. Unlike the later wiping blocks, this one leaves DataProvider's data in
            // place.
            persistenceManager.BackupPlayerData(persistenceManager.playerData.saveVersion);
            persistenceManager.DeletePlayerSave();
            persistenceManager.LoadPlayerData( false);
            didReset = true;
        }
    }

    public class Version_1_1_0to_1_2_0  : VersionUpdateBlock
    {
        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            var saveVersionTarget = new Version(currSaveVersion);
            var appVersionTarget = new Version(currAppVersion);

            if (AppIsFromVersion(currSaveVersion) && saveVersionTarget.CompareTo(appVersionTarget)<0)
            {
                return true;
            }
            return false;

        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            persistenceManager.BackupPlayerData(persistenceManager.playerData.saveVersion);
            persistenceManager.DeletePlayerSave();
            persistenceManager.LoadPlayerData( false);
            didReset = true;
        }
    }

    public class Version_1_2_0to_1_3_0 : VersionUpdateBlock
    {
        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            var saveVersionTarget = new Version(currSaveVersion);
            var appVersionTarget = new Version(currAppVersion);

            if (AppIsFromVersion(currSaveVersion) && saveVersionTarget.CompareTo(appVersionTarget)<0)
            {
                return true;
            }
            return false;

        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            persistenceManager.BackupPlayerData(persistenceManager.playerData.saveVersion);
            persistenceManager.DeletePlayerSave();
            // Clearing the provider's data between the delete and the reload means the new save is
            // loaded into empty game data.
            dataProvider.ClearData();
            persistenceManager.LoadPlayerData( false);
            didReset = true;
        }
    }

    public class Version_1_3_0to_1_4_0  : VersionUpdateBlock
    {
        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            var saveVersionTarget = new Version(currSaveVersion);
            var appVersionTarget = new Version(currAppVersion);

            if (AppIsFromVersion(currSaveVersion) && saveVersionTarget.CompareTo(appVersionTarget)<0)
            {
                return true;
            }
            return false;

        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            persistenceManager.BackupPlayerData(persistenceManager.playerData.saveVersion);
            persistenceManager.DeletePlayerSave();
            dataProvider.ClearData();
            persistenceManager.LoadPlayerData( false);
            didReset = true;
        }
    }

    public class Version_1_4_0to_1_5_0  : VersionUpdateBlock
    {
        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            var saveVersionTarget = new Version(currSaveVersion);
            var appVersionTarget = new Version(currAppVersion);

            if (AppIsFromVersion(currSaveVersion) && saveVersionTarget.CompareTo(appVersionTarget)<0)
            {
                return true;
            }
            return false;

        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            persistenceManager.BackupPlayerData(persistenceManager.playerData.saveVersion);
            persistenceManager.DeletePlayerSave();
            dataProvider.ClearData();
            persistenceManager.LoadPlayerData( false);
            didReset = true;
        }
    }

    public class Version_1_5_0to_1_6_0  : VersionUpdateBlock
    {
        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            var saveVersionTarget = new Version(currSaveVersion);
            var appVersionTarget = new Version(currAppVersion);

            if (AppIsFromVersion(currSaveVersion) && saveVersionTarget.CompareTo(appVersionTarget)<0)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// For 1.5.0 saves, only a backup is taken. The save is kept and didReset stays false.
        /// </summary>
        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            persistenceManager.BackupPlayerData(persistenceManager.playerData.saveVersion);
            didReset = false;
        }
    }

    public class Version_1_6_0to_1_7_0  : VersionUpdateBlock
    {
        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            var saveVersionTarget = new Version(currSaveVersion);
            var appVersionTarget = new Version(currAppVersion);


            if (AppIsFromVersion(currSaveVersion) && saveVersionTarget.CompareTo(appVersionTarget)<0)
            {
                return true;
            }
            return false;

        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            persistenceManager.BackupPlayerData(persistenceManager.playerData.saveVersion);
            didReset = false;
        }
    }


    /// <summary>
    /// Shares fromVersion 1.6.0 with Version_1_6_0to_1_7_0. A 1.6.0 save under any newer app
    /// matches both blocks. This one wipes the save, while the other only backs it up.
    /// </summary>
    public class Version_1_6_0to_1_8_0  : VersionUpdateBlock
    {
        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            var saveVersionTarget = new Version(currSaveVersion);
            var appVersionTarget = new Version(currAppVersion);
            
            if (AppIsFromVersion(currSaveVersion) && saveVersionTarget.CompareTo(appVersionTarget)<0)
            {
                return true;
            }
            return false;

        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            persistenceManager.BackupPlayerData(persistenceManager.playerData.saveVersion);
            persistenceManager.DeletePlayerSave();
            dataProvider.ClearData();
            persistenceManager.LoadPlayerData( false);
            didReset = true;
        }
    }

    public class Version_1_7_0to_1_8_0  : VersionUpdateBlock
    {
        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            var saveVersionTarget = new Version(currSaveVersion);
            var appVersionTarget = new Version(currAppVersion);

            if (AppIsFromVersion(currSaveVersion) && saveVersionTarget.CompareTo(appVersionTarget)<0)
            {
                return true;
            }
            return false;

        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            var playerData = persistenceManager.playerData;
            // The wood pile entry, with an amount of 0, is added to the loaded player data before
            // the backup and wipe run.
            playerData.AddResource(GameObjectType.WOOD_PILE, 0);

            persistenceManager.BackupPlayerData(persistenceManager.playerData.saveVersion);
            persistenceManager.DeletePlayerSave();
            dataProvider.ClearData();
            persistenceManager.LoadPlayerData( false);
            didReset = true;
        }
    }

    public class Version_1_8_0to_1_9_0  : VersionUpdateBlock
    {
        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            var saveVersionTarget = new Version(currSaveVersion);
            var appVersionTarget = new Version(currAppVersion);

            if (AppIsFromVersion(currSaveVersion) && saveVersionTarget.CompareTo(appVersionTarget)<0)
            {
                return true;
            }
            return false;

        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            persistenceManager.BackupPlayerData(persistenceManager.playerData.saveVersion);
            persistenceManager.DeletePlayerSave();
            dataProvider.ClearData();
            persistenceManager.LoadPlayerData( false);
            didReset = true;
        }
    }

    /// <summary>
    /// Rebuilds the gear slots of hut objects so that each slot's type follows the hut's harvester
    /// promotion gear. The stored gear ids are kept. It also grants the gem award to saves older
    /// than 1.17.1.
    /// </summary>
    public class GearUpdateBlock : VersionUpdateBlock
    {
        /// <summary>
        /// ShouldExecute sets this and Execute reads it, so ShouldExecute must run first on the
        /// same instance.
        /// </summary>
        private string currSaveVersion;
        public List<string> validVersion = new List<string>()
        {
            "1.17.0",
            "1.17.1",
            "1.17.2",
            "1.18.0",
            "1.18.1"
        };

        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            this.currSaveVersion = currSaveVersion;
            if (validVersion.Contains(currSaveVersion))
            {
                return true;
            }
            return false;
        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            var playerMapObjs = persistenceManager.GetPlayerMapObjects();

            foreach (var po in playerMapObjs)
            {
                if (po.gearSlots != null)
                {
                    // Only map objects that have gear slots and whose object data marks them as
                    // huts are rebuilt. Gear data is looked up through the hut's harvester id.
                    var objData = dataProvider.GetObject(po.id);

                    if (objData.isHutObject)
                    {
                        var hd = dataProvider.GetCombatData(objData.hutHarvesterId);
                        int i = 0;

                        foreach (var reqPromoGear in hd.promotionReqGear)
                        {
                            // Slot i takes the type of the i-th required promotion gear. Required
                            // gear beyond the existing slot count is skipped, and no slots are
                            // added.
                            if (i < po.gearSlots.Count)
                            {
                                var storedGearId = po.gearSlots[i].gearId;
                                var gDataAtIndex = dataProvider.GetGearData(reqPromoGear);
                                po.gearSlots[i] = new GearSlot(gDataAtIndex.gearSlotType, gDataAtIndex.type,
                                    storedGearId);
                            }

                            i++;
                        }
                    }
                }
            }

            // A 1.17.0 save gets the gem award as well, and didReset comes from that call. A
            // 1.17.1 or later save gets only the gear rebuild, with didReset false.
            if (SaveVersionIsLessThan("1.17.1", currSaveVersion))
            {
                var giveGemsUpdate = new GiveGemsUpdate();
                giveGemsUpdate.Execute(dataProvider, persistenceManager, out didReset);
            }
            else
            {
                didReset = false;
            }
        }
    }

    /// <summary>
    /// Adds 2000 hard currency to the save and zeroes the recorded purchase counts of the six base
    /// summoning stones.
    /// </summary>
    public class GiveGemsUpdate : VersionUpdateBlock
    {
        public const string KNIGHT_UPDATE_HOTFIX_VERSION = "1.17.1";
        public const double HARD_CURR_AWARD = 2000;

        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            if (SaveVersionIsLessThan(KNIGHT_UPDATE_HOTFIX_VERSION, currSaveVersion))
            {
                return true;
            }

            return false;
        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            var summonerStonesToSave = new List<string>()
            {
                "summoning_stone_0",
                "wizard_summoning_stone_0",
                "giant_summoning_stone_0",
                "archer_summoning_stone_0",
                "bard_summoning_stone_0",
                "berzerker_summoning_stone_0"
            };

            var savedPlayerData = persistenceManager.playerData;
            // Adds to the balance already stored, so running this twice adds 4000.
            savedPlayerData.playerHardCurrency += HARD_CURR_AWARD;

            // Only stones already present in objectPurchaseCount are reset to 0. Missing keys are
            // not added. A null dictionary skips this step entirely.
            if (savedPlayerData.objectPurchaseCount != null)
            {
                foreach (var stoneOfInterest in summonerStonesToSave)
                {
                    if (savedPlayerData.objectPurchaseCount.ContainsKey(stoneOfInterest))
                    {
                        savedPlayerData.objectPurchaseCount[stoneOfInterest] = 0;
                    }
                }
            }

            didReset = true;
        }
    }

    /// <summary>
    /// For saves below 1.17.0, keeps one hero per hero type and removes the huts of heroes that are
    /// not kept.
    /// </summary>
    public class KnightUpdateBlock : VersionUpdateBlock
    {
        public const string KNIGHT_UPDATE_VERSION = "1.17.0";

        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            if (SaveVersionIsLessThan(KNIGHT_UPDATE_VERSION, currSaveVersion))
            {
                return true;
            }

            return false;
        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            var savedPlayerData = persistenceManager.playerData;
            var heroStrings = new List<string>()
            {
                "knight",
                "wizard",
                "giant",
                "archer",
                "bard",
                "berzerker"
            };

            var hutStrings = new List<string>()
            {
                "knight_hut",
                "wizard_hut",
                "giant_hut",
                "archer_hut",
                "bard_hut",
                "berzerker_hut"
            };

            // allKnightsOut collects the heroes to keep and replaces the saved hero list at the
            // end. playerMapObjs is a copy, so removals reach the save only through
            // SetPlayerMapObjects.
            var allKnightsOut = new List<PlayerKnightObject>();
            var allPlayerKnights = persistenceManager.GetPlayerKnightObjects();
            var playerMapObjs = new List<PlayerMapObject>(persistenceManager.GetPlayerMapObjects());

            var lowestLevel = int.MaxValue;
            var lowestHeroId = String.Empty;

            foreach (var heroString in heroStrings)
            {
                // Heroes are matched by substring, so every hero whose id contains the type string
                // counts toward that type.
                var heroLevelJump = allPlayerKnights.FindAll((o) => { return o.id.Contains(heroString); });

                foreach (var knight in heroLevelJump)
                {
                    var heroObjData = dataProvider.GetObject(knight.id);
                    // Picks the hero whose object data has the lowest level. With levels 3, 1 and
                    // 2, the hero with level 1 wins, and on a tie the first one found stays.
                    if (heroObjData.level < lowestLevel)
                    {
                        lowestLevel = heroObjData.level;
                        lowestHeroId = heroObjData.id;
                    }
                }

                if (lowestLevel < int.MaxValue)
                {
                    // The kept hero is found again by substring on the winning data id, and the
                    // first match is taken.
                    var findHeroes = allPlayerKnights.FindAll((o) => { return o.id.Contains(lowestHeroId); });
                    if (findHeroes.Count > 0)
                    {
                        allKnightsOut.Add(findHeroes[0]);
                        Debug.Log("Saving Knight with home id: " + findHeroes[0].homeUniqueId);
                    }
                }

                // The search resets for each hero type, so each type keeps at most one hero, or
                // none if no hero of it exists.
                lowestLevel = int.MaxValue;
                lowestHeroId = String.Empty;
            }

            foreach (var hutString in hutStrings)
            {
                var pmoCount = playerMapObjs.Count;

                // Iterates backwards, so removing an element does not shift the elements still to
                // be visited.
                for (var i = pmoCount; i-- > 0;)
                {
                    var pmo = playerMapObjs[i];

                    if (pmo.id.Contains(hutString))
                    {
                        // A hut survives only if a kept hero has it as its home, matched by
                        // uniqueId.
                        if (allKnightsOut.Find((o) => { return o.homeUniqueId == pmo.uniqueId; }) == null)
                        {
                            Debug.Log("DELETING uniqueid: " + pmo.uniqueId);
                            playerMapObjs.Remove(pmo);
                        }
                    }
                }
            }


            // Both lists are written back to the save. didReset stays false because the save is
            // edited, not replaced.
            persistenceManager.SetPlayerMapObjects(playerMapObjs);
            persistenceManager.SetPlayerKnightObjects(allKnightsOut);

            didReset = false;
        }
    }

    /// <summary>
    /// For saves below 1.20.0, sets each hero hut's promotionLevel to the level in its object data,
    /// then runs the missing-heroes repair.
    /// </summary>
    public class KnightPromotionFixBlock : VersionUpdateBlock
    {
        public const string PROMOTION_FIX_VERSION = "1.20.0";

        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            if (SaveVersionIsLessThan(PROMOTION_FIX_VERSION, currSaveVersion))
            {
                return true;
            }

            return false;
        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            var hutStrings = new List<string>()
            {
                "knight_hut",
                "wizard_hut",
                "giant_hut",
                "archer_hut",
                "bard_hut",
                "berzerker_hut"
            };

            var playerMapObjs = new List<PlayerMapObject>(persistenceManager.GetPlayerMapObjects());

            foreach (var hutString in hutStrings)
            {
                var pmoCount = playerMapObjs.Count;

                for (var i = pmoCount; i-- > 0;)
                {
                    var pmo = playerMapObjs[i];

                    if (pmo.id.Contains(hutString))
                    {
                        var objData = dataProvider.GetObject(pmo.id);
                        // Object data is the source of truth: a hut whose stored promotionLevel
                        // differs is overwritten with the data level.
                        if (objData.level != pmo.promotionLevel)
                        {
                            pmo.promotionLevel = objData.level;
                        }
                    }
                }
            }

            // didReset is set to false just before the repair, so the repair's reset branch
            // depends only on the player level.
            didReset = false;
            persistenceManager.SetPlayerMapObjects(playerMapObjs);
            
            // The repair may still wipe the save. Its return value is not used here, and didReset
            // stays false.
            ExecuteMissingKnightsFix(dataProvider, persistenceManager, ref didReset);
            
        }

        private bool IsWarriorType(DataProvider dataProvider, PlayerKnightObject pko, GameObjectType got)
        {
            return dataProvider.GetObject(pko.id).objectType == got;
        }

        private bool IsPedestalType(DataProvider dataProvider, PlayerMapObject pmo, GameObjectType got)
        {
            return dataProvider.GetObject(pmo.id).objectType == got;
        }
        
        //A patch to fix if there were any side effects of the promotion reset
        //that also may have reset the players knights.
        private bool ExecuteMissingKnightsFix(DataProvider dataProvider, PersistenceManager persistenceManager, ref bool didReset)
        {
            // At player level 2 or below, the save is backed up, wiped and reloaded, with the same
            // steps as the early reset blocks. The method returns true right after, without adding
            // any spawn actions.
            var pLevel = dataProvider.GetPlayerLevelForUI();

            if (pLevel <= 2 && !didReset)
            {
                persistenceManager.BackupPlayerData(persistenceManager.playerData.saveVersion);
                persistenceManager.DeletePlayerSave();
                dataProvider.ClearData();
                persistenceManager.LoadPlayerData( false);
                return true;
            }

            var playerData = persistenceManager.playerData;

            // Heroes are searched only in the current world and level, by the objectType in their
            // object data rather than by id.
            var knight = playerData.GetPlayerKnightObjects(playerData.currWorld, playerData.currLevel).Find((o) => { return IsWarriorType(dataProvider, o, GameObjectType.KNIGHT); });
            var bard = playerData.GetPlayerKnightObjects(playerData.currWorld, playerData.currLevel).Find((o) => { return IsWarriorType(dataProvider, o, GameObjectType.BARD); });
            var wizard = playerData.GetPlayerKnightObjects(playerData.currWorld, playerData.currLevel).Find((o) => { return IsWarriorType(dataProvider, o, GameObjectType.WIZARD); });

            // Each missing knight, bard or wizard gets a stored SPAWN action for its level-0 hut.
            // This queues a respawn, and no hero is created directly here.
            if (knight == null)
            {
                playerData.storedActionData.Add(new ActionData
                {
                    id = dataProvider.GetObject("knight_hut_0").id,
                    resultCount = 1,
                    resultId = "knight_hut_0",
                    type = ActionType.SPAWN
                });
            }

            if (bard == null)
            {
                playerData.storedActionData.Add(new ActionData
                {
                    id = dataProvider.GetObject("bard_hut_0").id,
                    resultCount = 1,
                    resultId = "bard_hut_0",
                    type = ActionType.SPAWN
                });
            }

            if (wizard == null)
            {
                playerData.storedActionData.Add(new ActionData
                {
                    id = dataProvider.GetObject("wizard_hut_0").id,
                    resultCount = 1,
                    resultId = "wizard_hut_0",
                    type = ActionType.SPAWN
                });
            }

            return false;
        }
    }
    
    /// <summary>
    /// Runs for any save below toVersion, 1.21.0 as set in the list. A 1.20.5 save qualifies, and
    /// so does a 1.0.0 save.
    /// </summary>
    public class VersionBlock_1_20_0_to_1_21_0 : VersionUpdateBlock
    {

        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            if (SaveVersionIsLessThan(toVersion, currSaveVersion))
            {
                return true;
            }

            return false;
        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {
            // The trophy count is cached first, because the rank lookup reads the cached value.
            persistenceManager.playerData.cachedTrophies =
                persistenceManager.GetNumPlayerTrophies();
            var playerRank = dataProvider.GetCurrentRank(persistenceManager.playerData.cachedTrophies);
            persistenceManager.playerData.rankId = playerRank.rankId;
            didReset = false;
        }
    }
    
    public class VersionBlock_1_21_0_to_1_22_0 : VersionUpdateBlock
    {
        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            if (SaveVersionIsLessThan(toVersion, currSaveVersion))
            {
                return true;
            }

            return false;
        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {

            // The persisted flag is read from the IPersistencyService found through the service
            // locator, with false used when it is absent.
            var pService = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<BrataRen.Framework.Services.Database.IPersistencyService>();


            // Until the hero unlock tutorial flag is set, wizard and bard pedestal objects have
            // their id blanked in place. The changed list is not passed back through
            // SetPlayerMapObjects.
            if (!pService.GetBool("hero_unlock_tutorial", false))
            {
                foreach (var po in persistenceManager.GetPlayerMapObjects())
                {
                    if (po.id == "wizard_pedestal" || po.id == "bard_pedestal")
                    {
                        po.id = String.Empty;
                    }
                }
            }


            didReset = false;
        }
    }
    
    public class VersionBlock_1_23_0_to_1_24_0 : VersionUpdateBlock
    {
        public override bool ShouldExecute(string currSaveVersion, string currAppVersion)
        {
            if (SaveVersionIsLessThan(toVersion, currSaveVersion))
            {
                return true;
            }

            return false;
        }

        public override void Execute(DataProvider dataProvider, PersistenceManager persistenceManager, out bool didReset)
        {

            var playerData = persistenceManager.playerData;
            
            // Any team with fewer than 5 heroes, including a null or empty one, is rebuilt from
            // scratch. A full team is left unchanged.
            if (playerData.teamHeroes == null || 
                playerData.teamHeroes.Count == 0 ||
                playerData.teamHeroes.Count < 5)
            {
                playerData.teamHeroes = new List<string>();
                var pKnights = persistenceManager.GetPlayerKnightObjects();

                foreach (var knight in pKnights)
                {
                    // Takes the first five distinct hero ids in save order. For ids a, a, b, c, d,
                    // e, f, the team becomes a, b, c, d, e.
                    if (playerData.teamHeroes.Count < 5 &&
                        !playerData.teamHeroes.Contains(knight.id))
                    {
                        playerData.teamHeroes.Add(knight.id);
                    }
                }
            }

            didReset = false;
        }
    }

    
}
