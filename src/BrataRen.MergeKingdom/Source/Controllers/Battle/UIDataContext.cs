/*
 * Singleton data context that publishes game UI state as values under dotted string paths for
 * bound UI components; it registers itself with the context manager on first use. Static setters
 * write player, harvester, quest, mission, discovery, crafting, shop and hero data. Several of
 * them first read from the DataProvider found through the service locator and derive progress
 * ratios, "a/b" texts and state strings. A collection is published by loading each object under
 * "prefix.i" and then storing a comma-separated list of those paths at a separate list key, which
 * is written after its entries. A few getters read stored values back, such as the selected quest,
 * mission, chain or shop tab.
 */
using System.Collections.Generic;
using System.Text;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using Entitas;
using UnityEngine;

public class UIDataContext : Context
{
    /// <summary>
    /// Identifier passed to the base Context when the singleton is created.
    /// </summary>
    public const string CONTEXT_ID = "UIContext";
    /// <summary>
    /// Number of hero reward slots; it fixes the length of both path arrays below.
    /// </summary>
    private const int MAX_HERO_REWARDS = 4;

    /// <summary>
    /// Precomputed keys "reward_item.0.imagePath" through "reward_item.3.imagePath", one per reward
    /// slot, so callers index by slot instead of building the string each time.
    /// </summary>
    public static readonly string[] HERO_REWARD_IMAGE_PATHS = BuildChildPaths("reward_item", "imagePath", MAX_HERO_REWARDS);
    /// <summary>
    /// Matching keys "reward_item.0.count" through "reward_item.3.count".
    /// </summary>
    public static readonly string[] HERO_REWARD_COUNT_PATHS = BuildChildPaths("reward_item", "count", MAX_HERO_REWARDS);

    /// <summary>
    /// Backing field for the lazily created singleton.
    /// </summary>
    private static UIDataContext uiDataContext;

    public UIDataContext() : base(CONTEXT_ID)
    {
    }

    /// <summary>
    /// Every static member goes through this property, so the first static call of any kind creates
    /// the context and registers it with ContextManager once; later calls return the same object.
    /// </summary>
    public static UIDataContext instance
    {
        get
        {
            if (uiDataContext == null)
            {
                uiDataContext = new UIDataContext();
                ContextManager.Inst.RegisterContext(uiDataContext);
            }
            return uiDataContext;
        }
    }

    /// <summary>
    /// Looks the provider up on every call. UpdateAvailableSoftCurrState,
    /// UpdateItemStatesForSelectedTab, UpdateNumPurchasableItems and
    /// UpdateShopItemAmountNotifications return early when it is null.
    /// </summary>
    private static DataProvider GetDataProvider()
    {
        return ServiceLocator.Instance.GetService<DataProvider>();
    }

    /// <summary>
    /// Returns count keys of the form prefix.i.child; e.g. ("reward_item", "count", 2) gives
    /// "reward_item.0.count" and "reward_item.1.count". A count of zero gives an empty array.
    /// </summary>
    private static string[] BuildChildPaths(string prefix, string child, int count)
    {
        string[] paths = new string[count];
        for (int i = 0; i < count; ++i)
        {
            paths[i] = prefix + "." + i + "." + child;
        }
        return paths;
    }

    /// <summary>
    /// Joins prefix.0 through prefix.(count-1) with commas and no spaces; e.g. ("a", 3) gives
    /// "a.0,a.1,a.2". A count of zero or less gives an empty string.
    /// </summary>
    public static string BuildCommaSeparatedList(string prefix, int count)
    {
        StringBuilder list = new StringBuilder();
        for (int i = 0; i < count; ++i)
        {
            // The comma goes only between entries, so the result has no leading or trailing
            // separator.
            if (i > 0)
                list.Append(",");
            list.Append(prefix).Append(".").Append(i);
        }
        return list.ToString();
    }

    /// <summary>
    /// Hands the items to LoadObjectsIntoContext under path and returns the names path.0 through
    /// path.(n-1), one per item in list order. These are the same indices other methods here use
    /// when they add per-item fields such as itemState, slotNum or quest_state. Callers store the
    /// returned string at a separate key to publish the collection.
    /// </summary>
    public static string LoadObjectListIntoContext(List<object> items, string path)
    {
        instance.LoadObjectsIntoContext(path, items.ToArray());
        return BuildCommaSeparatedList(path, items.Count);
    }

    /// <summary>
    /// Stores each save file name at game.ui.debug.saves_list.i.name and then publishes the index
    /// list at game.ui.debug.saves, so the list is written after its entries exist.
    /// </summary>
    public static void LoadAllDebugSavesIntoContext(List<string> saveFiles)
    {
        for (int i = 0; i < saveFiles.Count; ++i)
        {
            instance.SetValue("game.ui.debug.saves_list." + i + ".name", saveFiles[i]);
        }
        instance.SetValue("game.ui.debug.saves", BuildCommaSeparatedList("game.ui.debug.saves_list", saveFiles.Count), true);
    }

    public static void LoadAllInboxDataIntoContext(List<InboxMessageData> messages)
    {
        // Each message is boxed to object because LoadObjectListIntoContext takes a List<object>.
        string list = LoadObjectListIntoContext(messages.ConvertAll(item => (object)item), "game.ui.inbox.items_list");
        instance.SetValue("game.ui.inbox.items", list, true);
    }

    /// <summary>
    /// Same flow as the inbox loader, with the same message type, but under combat_log keys.
    /// </summary>
    public static void LoadAllCombatLogDataIntoContext(List<InboxMessageData> combatLog)
    {
        string list = LoadObjectListIntoContext(combatLog.ConvertAll(item => (object)item), "game.ui.combat_log.items_list");
        instance.SetValue("game.ui.combat_log.items", list, true);
    }

    #region Player

    public static void SetAvailableSoftCurr(double amount)
    {
        instance.SetValue("game.ui.player.softCurrency", amount);
    }

    public static void SetAvailableHardCurr(double amount)
    {
        instance.SetValue("game.ui.player.hardCurrency", amount);
    }

    /// <summary>
    /// Publishes the soft currency cap, a fill ratio and a "full" or "normal" state, and does
    /// nothing when no DataProvider is registered. E.g. 750 of 1000 gives progress 0.75 and
    /// "normal"; 1000 of 1000 gives 1 and "full".
    /// </summary>
    public static void UpdateAvailableSoftCurrState()
    {
        DataProvider dataProvider = GetDataProvider();
        if (dataProvider == null)
            return;

        double amount = dataProvider.GetSoftCurrency();
        double max = dataProvider.GetMaxSoftCurrCapacity();
        instance.SetValue("game.ui.player.softCurrency.max", max);
        // A cap of zero or less reports progress 1 instead of dividing by zero. The ratio is not
        // clamped, so an amount above the cap gives a value above 1.
        instance.SetValue("game.ui.player.softCurrency.progress", max > 0 ? (float)(amount / max) : 1f);
        instance.SetValue("game.ui.player.softCurrency.state", amount >= max ? "full" : "normal");
    }

    public static void SetPlayerExperience(int experience)
    {
        instance.SetValue("game.ui.player.experience", experience);
    }

    /// <summary>
    /// Writes the experience into the passed data object before publishing it, so the caller's
    /// instance is changed as well.
    /// </summary>
    public static void SetPlayerExperience(int experience, BindingExperienceData data)
    {
        data.currentValue = experience;
        instance.SetValue("game.ui.player.experience", experience);
        instance.SetValue("game.ui.player.experience.data", data, true);
    }

    public static void SetLevelUpPopup(string level)
    {
        instance.SetValue("game.ui.level_up.level", level);
    }

    /// <summary>
    /// Item i gets its text and is enabled only when that text is non-empty. Entries past the
    /// list's length keep their previous values; DisableAllLevelUpItems sets the same enabled key
    /// to false.
    /// </summary>
    public static void SetLevelUpDialogText(List<string> texts)
    {
        for (int i = 0; i < texts.Count; ++i)
        {
            instance.SetValue("game.ui.level_up.items." + i + ".text", texts[i]);
            instance.SetValue("game.ui.level_up.items." + i + ".enabled", !string.IsNullOrEmpty(texts[i]));
        }
    }

    /// <summary>
    /// Sets only the images; the enabled flags come from SetLevelUpDialogText.
    /// </summary>
    public static void SetLevelUpDialogImages(List<string> imagePaths)
    {
        for (int i = 0; i < imagePaths.Count; ++i)
        {
            instance.SetValue("game.ui.level_up.items." + i + ".image", imagePaths[i]);
        }
    }

    /// <summary>
    /// Writes false to the same "enabled" child key that SetLevelUpDialogText sets per item.
    /// </summary>
    public static void DisableAllLevelUpItems()
    {
        instance.SetValueForAllChildPaths("game.ui.level_up.items", "enabled", false);
    }

    public static void SetCastlePowerState(bool enabled)
    {
        instance.SetValue("game.ui.castle_power.enabled", enabled);
    }

    /// <summary>
    /// Also mirrors the enabled flag into DataProvider's shop HUD state, so a provider must be
    /// registered before this is called.
    /// </summary>
    public static void SetShopAvailable(bool enabled, double startCoinAmount)
    {
        instance.SetValue("game.ui.shop.startCoins", startCoinAmount);
        instance.SetValue("game.ui.shop.enabled", enabled);
        GetDataProvider().SetShopHUDActiveState(enabled);
    }

    /// <summary>
    /// Like SetShopAvailable, this needs a registered DataProvider because it mirrors the flag into
    /// the crafting HUD state.
    /// </summary>
    public static void SetCraftingAvailable(bool enabled)
    {
        instance.SetValue("game.ui.crafting.enabled", enabled);
        GetDataProvider().SetCraftingHUDActiveState(enabled);
    }

    /// <summary>
    /// The key ends with the GameObjectType value's name from ToString.
    /// </summary>
    public static void SetResourceAmount(GameObjectType type, int amount)
    {
        instance.SetValue("game.ui.player.resources." + type, amount);
    }

    public static void SetPlayerFindOpponentPanelData(string name, int trophies, int softCurrency, int level, string keepImagePath)
    {
        SetFindOpponentPanelData("player", name, trophies, softCurrency, level, keepImagePath);
    }

    public static void SetOpponentFindOpponentPanelData(string name, int trophies, int softCurrency, int level, string keepImagePath)
    {
        SetFindOpponentPanelData("opponent", name, trophies, softCurrency, level, keepImagePath);
    }

    /// <summary>
    /// Shared writer for both find-opponent panels. side is "player" or "opponent", which gives
    /// keys such as game.ui.find_opponent.opponent.trophies.
    /// </summary>
    private static void SetFindOpponentPanelData(string side, string name, int trophies, int softCurrency, int level, string keepImagePath)
    {
        string path = "game.ui.find_opponent." + side;
        instance.SetValue(path + ".name", name);
        instance.SetValue(path + ".trophies", trophies, true);
        instance.SetValue(path + ".softCurrency", softCurrency, true);
        instance.SetValue(path + ".level", level, true);
        instance.SetValue(path + ".keepImage", keepImagePath);
    }

    #endregion

    #region Harvesters

    public static void SetAvailableHarvestersState(bool enabled)
    {
        instance.SetValue("game.ui.player.worker_actions.enabled", enabled);
    }

    /// <summary>
    /// Reads back the flag written by SetAvailableHarvestersState.
    /// </summary>
    public static bool IsHarvesterHUDEnabled()
    {
        return instance.GetValue<bool>("game.ui.player.worker_actions.enabled");
    }

    /// <summary>
    /// Publishes the counts, an "a/b" text and a fill ratio; e.g. 3 of 5 gives "3/5" and 0.6. The
    /// float cast avoids integer division, which would give 0 for any partial value, and a max of
    /// zero gives 0.
    /// </summary>
    public static void SetAvailableHarvesterActions(int currentActions, int maxActions)
    {
        instance.SetValue("game.ui.player.worker_actions.current", currentActions);
        instance.SetValue("game.ui.player.worker_actions.max", maxActions);
        instance.SetValue("game.ui.player.worker_actions.text", string.Format("{0}/{1}", currentActions, maxActions));
        instance.SetValue("game.ui.player.worker_actions.progress", maxActions > 0 ? (float)currentActions / maxActions : 0f);
    }

    public static void SetAvailableHarvesterActionTimer(string timer)
    {
        instance.SetValue("game.ui.player.worker_actions.timer", timer);
    }

    public static void SetBoostHarvesterAction(string boostText)
    {
        instance.SetValue("game.ui.player.worker_actions.boost", boostText, true);
    }

    #endregion

    #region Quests and missions

    /// <summary>
    /// The id is stored as a long under the key that GetCurrQuestObjectId reads.
    /// </summary>
    public static void SetCurrQuestObjectId(long uniqueId)
    {
        instance.SetValue("game.ui.quest.objectId", uniqueId);
    }

    public static long GetCurrQuestObjectId()
    {
        return instance.GetValue<long>("game.ui.quest.objectId");
    }

    /// <summary>
    /// Copies four quest fields into flat keys; the id written here is what GetSelectedQuestID
    /// returns.
    /// </summary>
    public static void SetCurrUIQuestObject(QuestDataVO questData)
    {
        instance.SetValue("game.ui.quest.id", questData.id);
        instance.SetValue("game.ui.quest.title", questData.title);
        instance.SetValue("game.ui.quest.level", questData.level);
        instance.SetValue("game.ui.quest.minPowerReq", questData.minPowerReq);
    }

    public static string GetSelectedQuestID()
    {
        return instance.GetValue<string>("game.ui.quest.id");
    }

    public static void SetPlayerCanPerformQuest(bool canPerform)
    {
        instance.SetValue("game.ui.quest.canPerform", canPerform);
    }

    public static void SetCurrQuestActorList(string list)
    {
        instance.SetValue("game.ui.quest.actors", list);
    }

    /// <summary>
    /// actorPath is used unchanged as the key.
    /// </summary>
    public static void SetCurrQuestActorImage(string actorPath, string imagePath)
    {
        instance.SetValue(actorPath, imagePath);
    }

    /// <summary>
    /// A required power of zero or less reports full progress (1); e.g. 45 of 60 gives "45/60" and
    /// 0.75.
    /// </summary>
    public static void SetCurrPlayerQuestPower(float currentPower, float requiredPower)
    {
        instance.SetValue("game.ui.quest.power", currentPower);
        instance.SetValue("game.ui.quest.powerText", string.Format("{0}/{1}", currentPower, requiredPower));
        instance.SetValue("game.ui.quest.powerProgress", requiredPower > 0f ? currentPower / requiredPower : 1f);
    }

    public static void SetSelectedMissionDetailsId(string missionId)
    {
        instance.SetValue("game.ui.missions.details.id", missionId);
    }

    public static string GetSelectedMissionDetailsId()
    {
        return instance.GetValue<string>("game.ui.missions.details.id");
    }

    /// <summary>
    /// Generic writer: each value goes to the path parameter that pairs with it, so the paths
    /// decide which mission slot is filled.
    /// </summary>
    public static void SetMissionHUD(string idPath, string iconPath, string textPath, string enableCounterPath, string id, string icon, string text,
        bool enableCounter, string progressPath, float progress, string progressTextPath, string progressText)
    {
        instance.SetValue(idPath, id);
        instance.SetValue(iconPath, icon);
        instance.SetValue(textPath, text);
        instance.SetValue(enableCounterPath, enableCounter);
        instance.SetValue(progressPath, progress);
        instance.SetValue(progressTextPath, progressText);
    }

    /// <summary>
    /// Fills the mission detail popup; its id is set separately through
    /// SetSelectedMissionDetailsId.
    /// </summary>
    public static void SetMissionSelectionPopup(string title, string description, string progressText, string icon, string referenceImagePath,
        bool completed, float progress)
    {
        instance.SetValue("game.ui.missions.details.title", title);
        instance.SetValue("game.ui.missions.details.description", description);
        instance.SetValue("game.ui.missions.details.progressText", progressText);
        instance.SetValue("game.ui.missions.details.icon", icon);
        instance.SetValue("game.ui.missions.details.referenceImage", referenceImagePath);
        instance.SetValue("game.ui.missions.details.completed", completed);
        instance.SetValue("game.ui.missions.details.progress", progress);
    }

    public static void SetMissionSelectionLoot(string imagePathKey, string amountKey, string imagePath, string amount)
    {
        instance.SetValue(imagePathKey, imagePath);
        instance.SetValue(amountKey, amount);
    }

    #endregion

    #region Selection popup

    public static void SetSelectionPopupState(bool enabled)
    {
        instance.SetValue("game.ui.selectionPopup.enabled", enabled);
    }

    public static void SetSelectionPopupItemState(bool enabled)
    {
        instance.SetValue("game.ui.selectionPopup.item.enabled", enabled);
    }

    public static void SetSelectedPopupConfirmation(bool enabled)
    {
        instance.SetValue("game.ui.selectionPopup.confirmation", enabled);
    }

    /// <summary>
    /// The description key takes shortDescription, not the full description that
    /// UpdateSelectedChainObject uses.
    /// </summary>
    public static void SetSelectedPopupInfo(ObjectDataVO objectData)
    {
        instance.SetValue("game.ui.selectionPopup.id", objectData.id);
        instance.SetValue("game.ui.selectionPopup.imagePath", objectData.imagePath);
        instance.SetValue("game.ui.selectionPopup.displayName", objectData.displayName);
        instance.SetValue("game.ui.selectionPopup.description", objectData.shortDescription);
        instance.SetValue("game.ui.selectionPopup.level", objectData.level);
        instance.SetValue("game.ui.selectionPopup.goldValue", objectData.goldValue);
    }

    #endregion

    #region Discovery journal

    public static void SetDiscroveredItem(string imagePath, string displayName)
    {
        instance.SetValue("game.ui.discovered_item.imagePath", imagePath, true);
        instance.SetValue("game.ui.discovered_item.displayName", displayName, true);
    }

    public static void SetActiveJournalHUDButton(bool enabled)
    {
        instance.SetValue("game.ui.discovery.enableButton", enabled);
    }

    public static void SetJournalHUDButtonState(string state)
    {
        instance.SetValue("game.ui.discovery.buttonState", state);
    }

    public static void SetTotalDiscoveredLockedObjects(int count)
    {
        instance.SetValue("game.ui.discovery.lockedCount", count);
    }

    /// <summary>
    /// E.g. 12 of 48 gives "12/48" and 0.25; a total of zero gives 0.
    /// </summary>
    public static void SetTotalDiscoveredObjects(int discovered, int total)
    {
        instance.SetValue("game.ui.discovery.objects.discovered", discovered);
        instance.SetValue("game.ui.discovery.objects.total", total);
        instance.SetValue("game.ui.discovery.objects.text", string.Format("{0}/{1}", discovered, total));
        instance.SetValue("game.ui.discovery.objects.progress", total > 0 ? (float)discovered / total : 0f);
    }

    public static void SetTotalDiscoveredChains(int completed, int total)
    {
        instance.SetValue("game.ui.discovery.chains.completed", completed);
        instance.SetValue("game.ui.discovery.chains.total", total);
        instance.SetValue("game.ui.discovery.chains.text", string.Format("{0}/{1}", completed, total));
        instance.SetValue("game.ui.discovery.chains.progress", total > 0 ? (float)completed / total : 0f);
    }

    public static void SetDiscoverAllChainsList(string list)
    {
        instance.SetValue("game.ui.discovery.chains", list);
    }

    /// <summary>
    /// This key uses the prefix game.ui.discover, not the game.ui.discovery prefix used around it,
    /// so bindings must use this exact path.
    /// </summary>
    public static void SetDiscoverChainList(string list)
    {
        instance.SetValue("game.ui.discover.chain", list);
    }

    public static void SetSelectedChainElement(string itemId)
    {
        instance.SetValue("game.ui.discovery.chain.element.id", itemId);
    }

    public static string GetSelectedChainElementId()
    {
        return instance.GetValue<string>("game.ui.discovery.chain.element.id");
    }

    public static void UpdateSelectedChainObject(ObjectDataVO item)
    {
        instance.SetValue("game.ui.discovery.chain.element.imagePath", item.imagePath);
        instance.SetValue("game.ui.discovery.chain.element.displayName", item.displayName);
        instance.SetValue("game.ui.discovery.chain.element.description", item.description);
        instance.SetValue("game.ui.discovery.chain.element.level", item.level);
    }

    /// <summary>
    /// Stores the whole chain object for GetSelectedDiscoveryChain, plus its display name at
    /// ...chain.path and its short description.
    /// </summary>
    public static void SetSelectedDiscoveryChain(DiscoveryChain chain)
    {
        instance.SetValue("game.ui.discovery.chain.data", chain);
        instance.SetValue("game.ui.discovery.chain.path", chain.displayName);
        instance.SetValue("game.ui.discovery.chain.description", chain.shortDescription);
    }

    public static DiscoveryChain GetSelectedDiscoveryChain()
    {
        return instance.GetValue<DiscoveryChain>("game.ui.discovery.chain.data");
    }

    /// <summary>
    /// chain and its elementsId must be non-null. The count text is the discovered count over
    /// elementsId.Count; e.g. 3 of 8 elements gives "3/8".
    /// </summary>
    public static void SetSelectedDiscoveryChainAndCount(DiscoveryChain chain, int discoveredCount)
    {
        SetSelectedDiscoveryChain(chain);
        instance.SetValue("game.ui.discovery.chain.discovered", discoveredCount);
        instance.SetValue("game.ui.discovery.chain.count", string.Format("{0}/{1}", discoveredCount, chain.elementsId.Count));
    }

    public static void SetDiscoveryChainGroup(string previewPath, string lockedPath, string namePath, string descriptionPath, string progressPath,
        string progressTextPath, string completePath, string discoveredCountPath, string chainDataPath, string lockedItemsPath, string preview,
        bool locked, string name, string description, float progress, string progressText, bool complete, int discoveredCount,
        DiscoveryChain chainData, bool hasLockedItems)
    {
        instance.SetValue(previewPath, preview);
        instance.SetValue(lockedPath, locked);
        instance.SetValue(namePath, name);
        instance.SetValue(descriptionPath, description);
        instance.SetValue(progressPath, progress);
        instance.SetValue(progressTextPath, progressText);
        instance.SetValue(completePath, complete);
        instance.SetValue(discoveredCountPath, discoveredCount);
        instance.SetValue(chainDataPath, chainData);
        instance.SetValue(lockedItemsPath, hasLockedItems);
    }

    public static void SetDiscoveryTitlePath(string titlePath)
    {
        instance.SetValue("game.ui.discovery.chain.element.titlePath", titlePath);
    }

    public static void SetDiscoverChainElement(string idPath, string imagePathPath, string displayNamePath, string descriptionPath,
        string selectionButtonPath, string unlockButtonPath, string levelPath, string id, string imagePath, string displayName,
        string description, bool selectionButton, bool unlockButton, string level)
    {
        instance.SetValue(idPath, id);
        instance.SetValue(imagePathPath, imagePath);
        instance.SetValue(displayNamePath, displayName);
        instance.SetValue(descriptionPath, description);
        instance.SetValue(selectionButtonPath, selectionButton);
        instance.SetValue(unlockButtonPath, unlockButton);
        instance.SetValue(levelPath, level);
    }

    /// <summary>
    /// Each value is written only when its path is non-empty, so callers can pass null or "" for
    /// properties the element does not have.
    /// </summary>
    public static void SetUIElementProperty(string imagePathPath, string quantityPath, string iconPath, string descriptionPath,
        string imagePath, string quantity, string icon, string description)
    {
        SetIfPath(imagePathPath, imagePath);
        SetIfPath(quantityPath, quantity);
        SetIfPath(iconPath, icon);
        SetIfPath(descriptionPath, description);
    }

    /// <summary>
    /// Gives the gathered-of-max text and ratio, and a max of zero reports 1; e.g. 20 of 80 gives
    /// "20/80" and 0.25.
    /// </summary>
    public static void SetVialOfKnowledge(int gathered, int max, int level, string name, string description)
    {
        instance.SetValue("game.ui.discovery.knowledge.gathered", gathered);
        instance.SetValue("game.ui.discovery.knowledge.max", max);
        instance.SetValue("game.ui.discovery.knowledge.text", string.Format("{0}/{1}", gathered, max));
        instance.SetValue("game.ui.discovery.knowledge.progress", max > 0 ? (float)gathered / max : 1f);
        instance.SetValue("game.ui.discovery.knowledge.level", level);
        instance.SetValue("game.ui.discovery.knowledge.name", name);
        instance.SetValue("game.ui.discovery.knowledge.description", description);
    }

    private static void SetIfPath(string path, object value)
    {
        if (!string.IsNullOrEmpty(path))
            instance.SetValue(path, value);
    }

    #endregion

    #region Recipes and crafting

    /// <summary>
    /// enableKey and disableKey receive opposite values of canCollect, so a binding can show
    /// exactly one of two elements.
    /// </summary>
    public static void SetRecipeIngredient(string imageKey, string amountKey, string completeKey, string enableKey, string disableKey,
        string progressKey, string ingredientKey, string imagePath, string amount, float progress, bool complete, bool canCollect,
        ObjectDataVO ingredient)
    {
        instance.SetValue(imageKey, imagePath);
        instance.SetValue(amountKey, amount);
        instance.SetValue(progressKey, progress);
        instance.SetValue(completeKey, complete);
        instance.SetValue(enableKey, canCollect);
        instance.SetValue(disableKey, !canCollect);
        instance.SetValue(ingredientKey, ingredient);
    }

    /// <summary>
    /// With an empty gearIdFilter, items are matched by both category and type. Otherwise they are
    /// matched by id alone, and category and type are ignored. Each match gets its state computed,
    /// and the list is published under ui.game.crafting_list.
    /// </summary>
    public static void LoadAllCraftingItemsOfItemType(CraftingCategory category, CraftingType type, string gearIdFilter)
    {
        DataProvider dataProvider = GetDataProvider();
        List<CraftingData> items = dataProvider.GetAllCraftingData().FindAll(o => string.IsNullOrEmpty(gearIdFilter)
            ? o.category == category && o.type == type
            : o.id == gearIdFilter);

        foreach (CraftingData item in items)
        {
            // The state is written onto each matched CraftingData object before the list is
            // loaded.
            item.itemState = GetCraftingItemState(dataProvider, item);
        }

        string list = LoadObjectListIntoContext(items.ConvertAll(item => (object)item), "ui.game.crafting_list_items");
        instance.SetValue("ui.game.crafting_list", list, true);
    }

    /// <summary>
    /// Checks in order. Missing discovery prerequisites give "notdiscovered", and any resource
    /// below its cost gives "invalidState". Otherwise the result is "validState" only when both the
    /// required items and the gold are present.
    /// </summary>
    private static string GetCraftingItemState(DataProvider dataProvider, CraftingData craftingData)
    {
        if (!dataProvider.HasCraftingItemDiscoveryPreReqs(craftingData.id))
            return "notdiscovered";

        for (int i = 0; i < craftingData.requiredResource.Count; ++i)
        {
            // A resource with no matching cost entry counts as cost 0, so a shorter resourceCost
            // list does not throw. E.g. three resources with costs [5, 2] treat the third as free.
            int cost = i < craftingData.resourceCost.Count ? craftingData.resourceCost[i] : 0;
            if (dataProvider.GetResourceOfTypeAmount(craftingData.requiredResource[i]) < cost)
                return "invalidState";
        }

        return dataProvider.HasAllRequiredItems(craftingData) && dataProvider.HasGoldToCraftItem(craftingData) ? "validState" : "invalidState";
    }

    /// <summary>
    /// For each saved crafting slot, sets the image from its object data and a friendly remaining
    /// time, or "Complete" when the time is zero or less.
    /// </summary>
    public static void LoadAllCraftingSlotItems()
    {
        DataProvider dataProvider = GetDataProvider();
        List<PlayerCraftingObject> slots = dataProvider.GetAllSavedCraftingData();

        foreach (PlayerCraftingObject slot in slots)
        {
            slot.imagePath = dataProvider.GetObject(slot.id).imagePath;
            slot.remainTimeFriendly = slot.remainingTime > 0d ? MergeKingdomUtils.GetFormattedTime((float)slot.remainingTime) : "Complete";
        }

        string path = "ui.game.crafting_slots_list_items";
        string list = LoadObjectListIntoContext(slots.ConvertAll(item => (object)item), path);
        for (int i = 0; i < slots.Count; ++i)
        {
            // Slot i is "ready" when no time remains and "crafting" otherwise, written at the same
            // index the list load used.
            instance.SetValue(path + "." + i + ".itemState", slots[i].remainingTime <= 0d ? "ready" : "crafting");
        }
        instance.SetValue("ui.game.crafting_slots_list", list, true);
    }

    /// <summary>
    /// Builds one row per distinct crafting item, then one row per required resource type, and
    /// publishes them under ui.game.crafting_res_list.
    /// </summary>
    public static void LoadCraftingResourceList(CraftingData craftingData)
    {
        DataProvider dataProvider = GetDataProvider();
        List<CraftingResourceData> resources = new List<CraftingResourceData>();

        foreach (string itemId in craftingData.craftingItem)
        {
            // An id can repeat in craftingItem. The first occurrence makes the row and later ones
            // are skipped, while the repeats are counted as the required amount below. E.g. [a, a,
            // b] gives rows a (required 2) and b (required 1).
            if (resources.Find(o => o.id == itemId) != null)
                continue;

            ObjectDataVO objectData = dataProvider.GetObject(itemId);
            int required = craftingData.craftingItem.FindAll(o => o == itemId).Count;
            int owned = dataProvider.GetNumEntityWithId(itemId);
            // When fewer are owned than required, gear equipped on a hero counts too. Such a hero
            // adds exactly one to owned and marks the row as coming from a knight. The knight
            // image is set only when that entity has a hut.
            Entity hero = owned < required ? GetHeroWithItemId(itemId) : null;
            if (hero != null)
                ++owned;

            CraftingResourceData resource = new CraftingResourceData();
            resource.id = itemId;
            resource.imagePath = objectData.imagePath;
            resource.isObjectResource = true;
            resource.isFromKnight = hero != null;
            resource.isFromKnightImagePath = hero != null && hero.hasHut ? dataProvider.GetObject(hero.hut.harvestersId).imagePath : null;
            AddCraftingResource(resources, resource, owned, required);
        }

        for (int i = 0; i < craftingData.requiredResource.Count; ++i)
        {
            GameObjectType type = craftingData.requiredResource[i];
            // Missing cost entries count as 0, as in GetCraftingItemState. The image comes from
            // the level-1 object of the resource type.
            int cost = i < craftingData.resourceCost.Count ? craftingData.resourceCost[i] : 0;
            ObjectDataVO objectData = dataProvider.GetObjectOfTypeAndLevel(type, 1);

            CraftingResourceData resource = new CraftingResourceData();
            resource.id = objectData.id;
            resource.imagePath = objectData.imagePath;
            AddCraftingResource(resources, resource, dataProvider.GetResourceOfTypeAmount(type), cost);
        }

        string list = LoadObjectListIntoContext(resources.ConvertAll(item => (object)item), "ui.game.crafting_res_list_items");
        instance.SetValue("ui.game.crafting_res_list", list, true);
    }

    /// <summary>
    /// missing is never negative and the count text is capped at required. E.g. owned 7 of 5 gives
    /// missing 0, "5/5" and "validState"; owned 2 of 5 gives missing 3, "2/5" and "invalidState".
    /// </summary>
    private static void AddCraftingResource(List<CraftingResourceData> resources, CraftingResourceData resource, int owned, int required)
    {
        resource.missing = Mathf.Max(0, required - owned);
        resource.itemCount = string.Format("{0}/{1}", Mathf.Min(owned, required), required);
        resource.itemState = resource.missing > 0 ? "invalidState" : "validState";
        resources.Add(resource);
    }

    /// <summary>
    /// Scans game entities that have both GearHolder and HeroLevel and returns the first whose gear
    /// holder has the item, or null.
    /// </summary>
    public static Entity GetHeroWithItemId(string itemId)
    {
        foreach (Entity entity in Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.GearHolder, GameMatcher.HeroLevel)))
        {
            if (entity.gearHolder.HasGear(itemId))
                return entity;
        }
        return null;
    }

    public static bool GetIsCraftingReqOnWarrior(string itemId)
    {
        return GetHeroWithItemId(itemId) != null;
    }

    /// <summary>
    /// Publishes a caller-built list of missing resources together with the id of the crafting data
    /// it belongs to.
    /// </summary>
    public static void LoadMissingCraftingResourceList(CraftingData craftingData, List<CraftingResourceData> resources)
    {
        string list = LoadObjectListIntoContext(resources.ConvertAll(item => (object)item), "ui.crafting.missing_res_list");
        instance.SetValue("ui.crafting.missing_res_item", craftingData.id);
        instance.SetValue("ui.crafting.missing_res", list, true);
    }

    public static void SetRecipeContextUI(string displayName, int level, bool complete, int cost, string cooldown)
    {
        instance.SetValue("game.ui.context.recipe_info.name", displayName);
        instance.SetValue("game.ui.context.recipe_info.level", level);
        instance.SetValue("game.ui.context.recipe_info.complete", complete);
        instance.SetValue("game.ui.context.recipe_info.cost", cost);
        instance.SetValue("game.ui.context.recipe_info.cooldown", cooldown);
    }

    /// <summary>
    /// Stores the category's name from ToString.
    /// </summary>
    public static void SetCraftingSubbar(CraftingCategory category)
    {
        instance.SetValue("ui.game.crafting_subbar", category.ToString());
    }

    public static void SetCraftingButtonEnabled(bool enabled)
    {
        instance.SetValue("ui.game.crafting.button_enabled", enabled);
    }

    public static void SetCraftingButtonGoldCost(double goldCost)
    {
        instance.SetValue("ui.game.crafting.gold_cost", goldCost);
    }

    public static void SetCraftingTimeCost(string time)
    {
        instance.SetValue("ui.game.crafting.time_cost", time);
    }

    public static void SetCraftingDetailsEnabled(bool enabled)
    {
        instance.SetValue("ui.game.crafting_details_enabled", enabled);
    }

    public static void SetCraftingDetailsImage(string imagePath)
    {
        instance.SetValue("ui.game.crafting_details_image", imagePath);
    }

    public static void SetCraftingDetailsName(string displayName)
    {
        instance.SetValue("ui.game.crafting_details_name", displayName);
    }

    public static void SetCraftingNumReadyText(string text)
    {
        instance.SetValue("ui.game.crafting.num_ready", text);
    }

    public static void SetCraftingNotificationEnabled(bool enabled)
    {
        instance.SetValue("ui.game.crafting.notification_enabled", enabled);
    }

    #endregion

    #region Shop

    /// <summary>
    /// The category name is lower-cased and "_list" is appended; e.g. TIMED_ITEM maps to
    /// game.ui.shop.timed_item_list.
    /// </summary>
    private static string ShopItemListPath(ShopItemCategory category)
    {
        return "game.ui.shop." + category.ToString().ToLower() + "_list";
    }

    public static void SetCurrShopTabState(ShopItemCategory category)
    {
        instance.SetValue("game.ui.shop.tab", category.ToString());
    }

    /// <summary>
    /// Writes one itemState value through SetValueForAllChildPaths on that category's list root.
    /// </summary>
    public static void ForceSetAllShopItemStates(ShopItemCategory category, string state)
    {
        instance.SetValueForAllChildPaths(ShopItemListPath(category), "itemState", state);
    }

    /// <summary>
    /// For TIMED_ITEM, slot contents are rolled first if none are saved. The caller's list is
    /// cleared and refilled, so its old contents are lost, and that same list is returned. Every
    /// category publishes to the single game.ui.shop.items key, so it reflects the category loaded
    /// last.
    /// </summary>
    public static List<ShopItemDataVO> LoadAllShopItemsOfItemType(ShopItemCategory category, List<ShopItemDataVO> items)
    {
        DataProvider dataProvider = GetDataProvider();
        if (category == ShopItemCategory.TIMED_ITEM)
        {
            FillTimedShopSlots(dataProvider);
        }

        items.Clear();
        items.AddRange(GetShopItemsOfCategory(dataProvider, category));

        string path = ShopItemListPath(category);
        string list = LoadObjectListIntoContext(items.ConvertAll(item => (object)item), path);
        for (int i = 0; i < items.Count; ++i)
        {
            instance.SetValue(path + "." + i + ".slotNum", items[i].timedSlotNum, true);
        }
        instance.SetValue("game.ui.shop.items", list, true);
        return items;
    }

    /// <summary>
    /// Refreshes cost and state by index. items must be in the order used when the list was loaded,
    /// because entry i is written to path.i. Only timed items get numRemaining.
    /// </summary>
    public static List<ShopItemDataVO> UpdateItemStatesForShopCategory(ShopItemCategory category, List<ShopItemDataVO> items)
    {
        DataProvider dataProvider = GetDataProvider();
        string path = ShopItemListPath(category);
        for (int i = 0; i < items.Count; ++i)
        {
            string itemPath = path + "." + i;
            instance.SetValue(itemPath + ".cost", dataProvider.GetPurchaseCostOfObjectId(items[i].id));
            if (category == ShopItemCategory.TIMED_ITEM)
            {
                instance.SetValue(itemPath + ".numRemaining", dataProvider.GetNumTimedObjectRemaining(items[i].timedSlotNum));
            }
            instance.SetValue(itemPath + ".itemState", GetShopItemState(dataProvider, items[i]));
        }
        return items;
    }

    /// <summary>
    /// Parses the stored tab name back into the enum. A missing provider, an empty tab or an
    /// unparsable name returns without changes. Items are fetched fresh from the provider.
    /// </summary>
    public static void UpdateItemStatesForSelectedTab()
    {
        DataProvider dataProvider = GetDataProvider();
        string tab = instance.GetValue<string>("game.ui.shop.tab");
        ShopItemCategory category;
        if (dataProvider == null || string.IsNullOrEmpty(tab) || !System.Enum.TryParse(tab, out category))
            return;

        UpdateItemStatesForShopCategory(category, GetShopItemsOfCategory(dataProvider, category));
    }

    /// <summary>
    /// Counts "canAfford" items across every shop category, then publishes the count and whether it
    /// is above zero.
    /// </summary>
    public static void UpdateNumPurchasableItems()
    {
        DataProvider dataProvider = GetDataProvider();
        if (dataProvider == null)
            return;

        int count = 0;
        foreach (ShopItemCategory category in System.Enum.GetValues(typeof(ShopItemCategory)))
        {
            foreach (ShopItemDataVO item in GetShopItemsOfCategory(dataProvider, category))
            {
                if (GetShopItemState(dataProvider, item) == "canAfford")
                    ++count;
            }
        }
        instance.SetValue("game.ui.shop.numPurchasable", count);
        instance.SetValue("game.ui.shop.numPurchasableEnabled", count > 0);
    }

    /// <summary>
    /// For each category, counts items in "waitingForUnlock" and publishes the amount and an
    /// enabled flag under game.ui.shop.notifications.&lt;category in lower case&gt;.
    /// </summary>
    public static void UpdateShopItemAmountNotifications()
    {
        DataProvider dataProvider = GetDataProvider();
        if (dataProvider == null)
            return;

        foreach (ShopItemCategory category in System.Enum.GetValues(typeof(ShopItemCategory)))
        {
            int count = GetShopItemsOfCategory(dataProvider, category).FindAll(o => GetShopItemState(dataProvider, o) == "waitingForUnlock").Count;
            string path = "game.ui.shop.notifications." + category.ToString().ToLower();
            instance.SetValue(path + ".amount", count);
            instance.SetValue(path + ".enabled", count > 0);
        }
    }

    /// <summary>
    /// Non-timed categories return the provider's discovered items. Timed items are built from the
    /// saved slots, each looked up by its shop item id.
    /// </summary>
    private static List<ShopItemDataVO> GetShopItemsOfCategory(DataProvider dataProvider, ShopItemCategory category)
    {
        if (category != ShopItemCategory.TIMED_ITEM)
            return dataProvider.GetAllDiscoveredShopItemsOfCategory(category);

        List<ShopItemDataVO> items = new List<ShopItemDataVO>();
        foreach (TimedShopSlotData slot in dataProvider.GetTimedShopSlotData())
        {
            ShopItemDataVO item = dataProvider.GetShopItemById(slot.shopItemId);
            // Stamps the slot number so GetShopItemState and the slotNum key refer to this slot.
            item.timedSlotNum = slot.slotNumber;
            items.Add(item);
        }
        return items;
    }

    /// <summary>
    /// A timed item is "soldOut" when its slot has none left. Any other item is "waitingForUnlock"
    /// until its spawned object is unlocked in the shop. Past those checks, GEM items are priced
    /// against hard currency and all others against soft currency, giving "canAfford" or
    /// "cantAfford".
    /// </summary>
    private static string GetShopItemState(DataProvider dataProvider, ShopItemDataVO item)
    {
        if (item.shopCategory == ShopItemCategory.TIMED_ITEM)
        {
            if (dataProvider.GetNumTimedObjectRemaining(item.timedSlotNum) <= 0)
                return "soldOut";
        }
        else if (!dataProvider.HasUnlockedItemInShop(item.objectToSpawn))
        {
            return "waitingForUnlock";
        }

        double cost = dataProvider.GetPurchaseCostOfObjectId(item.id);
        bool canAfford = item.currencyType == CurrencyType.GEM ? dataProvider.HasHC(cost) : dataProvider.GetSoftCurrency() >= cost;
        return canAfford ? "canAfford" : "cantAfford";
    }

    /// <summary>
    /// Runs only when no timed slots are saved. Discovered timed items are grouped by timedSlotNum,
    /// and one item per slot is picked by weight in ascending slot order. Its stock comes from
    /// stackValueRange, or is 1 when that is absent, and then the refresh timer is started from the
    /// game config.
    /// </summary>
    private static void FillTimedShopSlots(DataProvider dataProvider)
    {
        if (dataProvider.GetTimedShopSlotData().Count > 0)
            return;

        List<ShopItemDataVO> timedItems = dataProvider.GetAllDiscoveredShopItemsOfCategory(ShopItemCategory.TIMED_ITEM);
        List<int> slotNums = new List<int>();
        foreach (ShopItemDataVO item in timedItems)
        {
            if (!slotNums.Contains(item.timedSlotNum))
                slotNums.Add(item.timedSlotNum);
        }
        slotNums.Sort();

        foreach (int slotNum in slotNums)
        {
            ShopItemDataVO picked = PickWeightedShopItem(timedItems.FindAll(o => o.timedSlotNum == slotNum));
            int numRemaining = picked.stackValueRange != null ? picked.stackValueRange.GetRange() : 1;
            dataProvider.SetTimedShopItemSlot(slotNum, picked, numRemaining);
        }
        dataProvider.SetTimedShopItemsRemainingTime(dataProvider.GetGameConfig().timedShopRefresh);
    }

    /// <summary>
    /// Weighted pick: roll between 0 and the total weight, then subtract weights until the roll
    /// reaches zero or below. E.g. weights 1 and 3 with a roll of 2.5 give 1.5, then -1.5, so the
    /// second item wins. The final return covers a small positive remainder left by float rounding.
    /// The list must be non-empty; groups from FillTimedShopSlots always hold at least one item.
    /// </summary>
    private static ShopItemDataVO PickWeightedShopItem(List<ShopItemDataVO> items)
    {
        float totalWeight = 0f;
        foreach (ShopItemDataVO item in items)
        {
            totalWeight += item.weight;
        }

        float roll = UnityEngine.Random.Range(0f, totalWeight);
        foreach (ShopItemDataVO item in items)
        {
            roll -= item.weight;
            if (roll <= 0f)
                return item;
        }
        return items[items.Count - 1];
    }

    public static void SetCurrencyItem(string idPath, string imagePathPath, string titlePath, string priceTextPath, string amountPath,
        string dealTextPath, string amountIconPath, string enableAmountIconPath, string priceIconPath, string enablePriceIconPath,
        string enableDealPath, string isLimitedPath, string limitedAmountPath, string id, string imagePath, string title, string priceText,
        int amount, string dealText, string amountIcon, bool enableAmountIcon, string priceIcon, bool enablePriceIcon, bool enableDeal,
        bool isLimited, int limitedPurchaseAmount)
    {
        instance.SetValue(idPath, id);
        instance.SetValue(imagePathPath, imagePath);
        instance.SetValue(titlePath, title);
        instance.SetValue(priceTextPath, priceText);
        instance.SetValue(amountPath, amount);
        instance.SetValue(dealTextPath, dealText);
        instance.SetValue(amountIconPath, amountIcon);
        instance.SetValue(enableAmountIconPath, enableAmountIcon);
        instance.SetValue(priceIconPath, priceIcon);
        instance.SetValue(enablePriceIconPath, enablePriceIcon);
        instance.SetValue(enableDealPath, enableDeal);
        instance.SetValue(isLimitedPath, isLimited);
        instance.SetValue(limitedAmountPath, limitedPurchaseAmount);
    }

    #endregion

    #region Heroes

    /// <summary>
    /// Finds the hero's hut in the scene; no hut, or a hut without HeroLevel, gives 0.
    /// </summary>
    public static int GetHeroPower(WorldController worldController, string heroId)
    {
        Entity hut = worldController.GetEntitiyHutInSceneFast(heroId, true);
        if (hut == null || !hut.hasHeroLevel)
            return 0;

        return GetHutHeroPower(GetDataProvider(), hut);
    }

    /// <summary>
    /// Power comes from the hero object's type, experience, promotion level, star level and gear
    /// ids; a hut without a gear holder passes an empty gear list.
    /// </summary>
    private static int GetHutHeroPower(DataProvider dataProvider, Entity hut)
    {
        ObjectDataVO heroData = dataProvider.GetObject(hut.hut.harvestersId);
        List<string> gearIds = hut.hasGearHolder ? hut.gearHolder.GetAllGearsId(true) : new List<string>();
        return dataProvider.GetHeroPower(heroData.objectType, hut.heroLevel.experience, hut.heroLevel.promotionLevel, hut.heroLevel.starLevel, gearIds);
    }

    /// <summary>
    /// AddInProgressHeroQuest is called for every quest, locked ones included, before its player
    /// quest object is read. A quest above the player's level is recorded as "locked", and
    /// otherwise as the player quest's state. The states are written per index after the list load.
    /// </summary>
    public static void LoadAllHeroQuestsIntoContext()
    {
        DataProvider dataProvider = GetDataProvider();
        int playerLevel = dataProvider.GetPlayerLevelForUI();
        List<object> quests = new List<object>();
        List<string> questStates = new List<string>();

        foreach (HeroQuest quest in dataProvider.GetAllHeroQuests())
        {
            dataProvider.AddInProgressHeroQuest(quest);
            PlayerHeroQuestObject playerQuest = dataProvider.GetPlayerQuestObjectByID(quest.id);
            quests.Add(quest);
            questStates.Add(quest.level <= playerLevel ? playerQuest.questState : "locked");
        }

        string path = "game.ui.hero_quest.quests_list";
        string list = LoadObjectListIntoContext(quests, path);
        for (int i = 0; i < questStates.Count; ++i)
        {
            instance.SetValue(path + "." + i + ".quest_state", questStates[i], true);
        }
        instance.SetValue("game.ui.hero_quest.quests", list, true);
    }

    /// <summary>
    /// Lists heroes whose hut has HeroLevel and whose hero is in the scene, then every hero
    /// pedestal, and publishes them under game.ui.hero_quest.heroes.
    /// </summary>
    public static void LoadAllHeroesForHeroQuestIntoContext(WorldController worldController, string slotAffinity)
    {
        DataProvider dataProvider = GetDataProvider();
        PlayerData playerData = dataProvider.GetPlayerData();
        List<object> heroes = new List<object>();

        foreach (Entity hut in worldController.GetAllHutObjects(true))
        {
            if (!hut.hasHeroLevel || worldController.GetHeroInScene(hut.hut.harvestersId) == null)
                continue;

            ObjectDataVO heroData = dataProvider.GetObject(hut.hut.harvestersId);
            string heroAffinity = dataProvider.GetHeroStatsIncresePerLevelData(heroData.objectType).heroAffinity;
            AffinityData affinityData = dataProvider.GetAffinityData(heroAffinity);
            // Uses the next star level's stone requirement and falls back to the current level
            // when there is no next level. With neither, stonesReq is 0 and stoneNormal is 1. E.g.
            // 6 stones of 10 gives "6/10" and 0.6.
            StarLevelData starLevelData = dataProvider.GetStarLevelData(hut.heroLevel.starLevel + 1) ?? dataProvider.GetStarLevelData(hut.heroLevel.starLevel);
            CummulativeHeroStone stone = playerData.cummulativeHeroStones.Find(c => c.stoneId == heroData.rootStoneId);
            int stoneAmount = stone != null ? stone.amount : 0;
            int stonesReq = starLevelData != null ? starLevelData.stonesReq : 0;

            HeroQuestHeroListData data = new HeroQuestHeroListData();
            data.id = heroData.id;
            data.type = heroData.objectType;
            data.imagePath = heroData.imagePath;
            data.uniqueId = hut.gameObject.uniqueId;
            data.heroPower = GetHutHeroPower(dataProvider, hut);
            data.affinityPath = affinityData != null ? affinityData.iconPath : null;
            data.stoneAmount = string.Format("{0}/{1}", stoneAmount, stonesReq);
            data.stoneNormal = stonesReq > 0 ? Mathf.Clamp01((float)stoneAmount / stonesReq) : 1f;
            // A hero already in a quest object is "assigned" first. Then a slot affinity that is
            // empty, "none" or equal to the hero's gives "available", and any other mismatch gives
            // "wrongAffinity".
            if (dataProvider.IsHeroWithTypeInQuestObject(heroData.objectType))
                data.state = "assigned";
            else if (string.IsNullOrEmpty(slotAffinity) || slotAffinity == "none" || slotAffinity == heroAffinity)
                data.state = "available";
            else
                data.state = "wrongAffinity";
            heroes.Add(data);
        }

        // Pedestal entries carry only id, image, uniqueId, the pedestal flag and the "pedestal"
        // state, with no power or stone data.
        foreach (Entity pedestal in worldController.GetAllHeroPedestalObjects(true))
        {
            HeroQuestHeroListData data = new HeroQuestHeroListData();
            data.id = pedestal.gameObject.id;
            data.imagePath = dataProvider.GetObject(pedestal.gameObject.id).imagePath;
            data.uniqueId = pedestal.gameObject.uniqueId;
            data.isPedestal = true;
            data.state = "pedestal";
            heroes.Add(data);
        }

        string list = LoadObjectListIntoContext(heroes, "game.ui.hero_quest.heroes_list");
        instance.SetValue("game.ui.hero_quest.heroes", list, true);
    }

    #endregion
}
