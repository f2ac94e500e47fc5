/*
 * Handles gamepad selling at a store while in driving mode, plus a debug-only scenario that opens
 * a store screen mid-drive. The read-only queries report whether the inventory screen sits on top
 * of an active store with selling enabled. Callers use them to collect sellable selectables, test
 * items and prefix labels with action hints. The scenario runs in a fixed order:
 * ShowSellConfirmation or ShowBuyConfirmation shows a dialog, then CompleteStoreAffordance or
 * CompleteStoreBackpackAction, then OpenDebugStore; OnStoreScreenReady announces the intro once,
 * and AnnounceStoreTitle ends the session through RestoreDebugScenario. All session state lives in
 * static fields, so only one session can run at a time, and RestoreDebugScenario snapshots and
 * resets that state while undoing the node-type override, added items, minimap and driving UI
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Triggers;
using Assets.Code.Player;
using Assets.Code.Run;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using App.Text;
using Diagnostics;
using KingdomAccessibility;

namespace Accessibility {
  /// <summary>
  /// Temporary driving-mode hoarder selling.
  /// Keeps the vanilla inventory and store sell confirmation flow intact instead
  /// of replacing it with an accessible-only sell list.
  /// </summary>
  internal static class SellingHelper {
    /// <summary>
    /// Reflection handles are resolved once, when the class is first used, from string-table names.
    /// TryGetActiveStoreBhv refuses to start a session if any of the three is null, so a failed
    /// lookup disables the scenario instead of throwing later.
    /// </summary>
    private static readonly MethodInfo TriggerStoreTryToTriggerStore = AccessTools.Method(typeof(TriggerStoreBhv), StringTable.Text1965());
    /// <summary>
    /// Holds one key per hint-key and reason pair already reported by ReportMissingHint. Entries
    /// are only ever added, so each pair is spoken at most once for the life of this class.
    /// </summary>
    private static readonly HashSet<string> PendingDebugScenarioIntroIds = new HashSet<string>(StringComparer.Ordinal);
    private static readonly FieldInfo TriggerStoreFlagField = AccessTools.Field(typeof(TriggerStoreBhv), StringTable.Text1966());
    private static readonly FieldInfo PlayerInventoryNodeTypeField = AccessTools.Field(typeof(PlayerItemInventory), StringTable.Text1967());

    /// <summary>
    /// Announcement keys for the current session. OpenDebugStore replaces them per action, and
    /// RestoreDebugScenario sets them back to these same defaults.
    /// </summary>
    private static string _debugIntroId = StringTable.Text1930();
    private static string _debugIntroBody = StringTable.Text1931();
    private static string _debugIntroFallback = StringTable.Text1916();

    /// <summary>
    /// A non-null _activeDebugStore marks a running session, and TryGetActiveStoreBhv will not
    /// start another while it is set. _activeStoreBhv stays null until the store widget exists.
    /// </summary>
    private static TriggerStoreBhv _activeDebugStore;
    private static StoreUiBhv _activeStoreBhv;
    private static PlayerItemInventory _activePlayerInventory;
    /// <summary>
    /// Node type read from the inventory before it is forced to STORE. The flag below tells
    /// RestoreDebugScenario whether that value must be written back.
    /// </summary>
    private static NodeType _originalNodeTypeToRestore;
    private static bool _shouldRestoreNodeType;
    /// <summary>
    /// Stores what HideMinimap returned, so RestoreDebugScenario shows the minimap again only if
    /// this scenario actually hid it.
    /// </summary>
    private static bool _hideMinimapForDebugScenario;
    /// <summary>
    /// One-shot guard so OnStoreScreenReady announces the intro only once per session. Both
    /// OpenDebugStore and RestoreDebugScenario reset it.
    /// </summary>
    private static bool _restoreStoreIntroOnOpen;
    /// <summary>
    /// Tracks items added by the backpack action: the quantity before adding and the amount added.
    /// RestoreAffordanceItems uses these to take back at most what was added.
    /// </summary>
    private static ItemDefinition _affordanceItemToRestore;
    private static int _affordanceOriginalQtyToRestore;
    private static int _affordanceAmountToRestore;

    /// <summary>
    /// True only with a gamepad as the active device, selling active on the player inventory,
    /// driving mode, and the inventory screen topmost over an active store.
    /// </summary>
    public static bool IsStoreSellingOpen() {
      return TryGetSellingScreens(out StoreUiBhv _, out InventoryUiBhv _);
    }

    /// <summary>
    /// Fills receiver with the selectables of consumable inventory slots, but only when storeBhv is
    /// the store currently open for selling. In any other case receiver is left as it was.
    /// </summary>
    public static void AddSellableSelectables(StoreUiBhv storeBhv, List<Selectable> receiver) {
      if (receiver == null
        || !TryGetSellingScreens(out StoreUiBhv activeStore, out InventoryUiBhv activeInventory)
        || !ReferenceEquals(storeBhv, activeStore)) {
        return;
      }

      PlayerInventoryItemContainerBhv container = activeInventory.ItemContainerBhv;
      int slotCount = container.GetElementCount();

      for (int i = 0; i < slotCount; i++) {
        PlayerInventoryItemBhv item = container.GetElement(i) as PlayerInventoryItemBhv;
        if (!CanConsumeAffordanceItem(item, container)) {
          continue;
        }

        Selectable selectable = item.Selectable;
        // Skips selectables already in the list, so calling again with the same list adds no
        // duplicates.
        if (!receiver.Contains(selectable)) {
          receiver.Add(selectable);
        }
      }
    }

    /// <summary>
    /// GetComponentInParent with includeInactive set finds the item behaviour on obj or any
    /// ancestor, even on inactive objects. A null result simply fails IsSellableItem.
    /// </summary>
    public static bool IsSellableItemObject(GameObject obj) {
      if (obj == null) {
        return false;
      }

      return IsSellableItem(obj.GetComponentInParent<PlayerInventoryItemBhv>(true));
    }

    /// <summary>
    /// Only checks that the item can be focused in the active container. Unlike CanSellItem, it
    /// does not look at sell cost or discard rules.
    /// </summary>
    public static bool IsSellableItem(PlayerInventoryItemBhv item) {
      return TryGetSellingScreens(out StoreUiBhv _, out InventoryUiBhv activeInventory)
        && CanConsumeAffordanceItem(item, activeInventory.ItemContainerBhv);
    }

    public static bool CanSellItemObject(GameObject obj) {
      if (obj == null) {
        return false;
      }

      return CanSellItem(obj.GetComponentInParent<PlayerInventoryItemBhv>(true));
    }

    /// <summary>
    /// Stricter than IsSellableItem: the item must also have a sell cost and a definition that
    /// allows discarding.
    /// </summary>
    public static bool CanSellItem(PlayerInventoryItemBhv item) {
      return TryGetSellingScreens(out StoreUiBhv _, out InventoryUiBhv activeInventory)
        && CanSellAffordanceItem(item, activeInventory.ItemContainerBhv);
    }

    /// <summary>
    /// Tests membership in the active selling container only. Interactability and validity are not
    /// checked here.
    /// </summary>
    public static bool BelongsToSellingContainer(PlayerInventoryItemBhv item) {
      return item != null
        && TryGetSellingScreens(out StoreUiBhv activeStore, out InventoryUiBhv activeInventory)
        && ReferenceEquals(item.ItemContainer, activeInventory.ItemContainerBhv);
    }

    /// <summary>
    /// AppendActionHint puts the hint in front of the label. The label comes back unchanged when it
    /// is blank or the item is not sellable.
    /// </summary>
    public static string AppendSellPrice(PlayerInventoryItemBhv item, string label) {
      if (string.IsNullOrWhiteSpace(label) || !IsSellableItem(item)) {
        return label;
      }

      return AppendActionHint(label, StringTable.Text1913());
    }

    /// <summary>
    /// itemStore is null for a null item. The hint is added only when the item's parent StoreUiBhv
    /// is the same instance as the active selling store.
    /// </summary>
    public static string AppendStorePrice(StoreInventoryItemBhv item, string label) {
      StoreUiBhv itemStore = item == null ? null : item.GetComponentInParent<StoreUiBhv>(true);
      if (string.IsNullOrWhiteSpace(label)
        || itemStore == null
        || !TryGetSellingScreens(out StoreUiBhv activeStore, out InventoryUiBhv _)
        || !ReferenceEquals(itemStore, activeStore)) {
        return label;
      }

      return AppendActionHint(label, StringTable.Text1914());
    }

    public static void ShowSellConfirmation() {
      // While sell mode is already open, the bindings are announced instead of opening the debug
      // dialog.
      if (TryGetSellingScreens(out StoreUiBhv activeStore, out InventoryUiBhv _)) {
        AnnounceWithBindings(StringTable.Text1915());
        return;
      }

      // Without an eligible store trigger or a CommonUiBhv instance, the player gets spoken
      // feedback and no dialog is shown.
      if (!TryGetActiveStoreBhv(out TriggerStoreBhv triggerStore) || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false)) {
        PlayLocalSellFeedback(StringTable.Text386(), StringTable.Text1916());
        return;
      }

      // Confirming runs CompleteStoreAffordance and cancelling runs CancelDebugScenario. Nothing
      // has been changed before confirmation, so cancelling has nothing to undo.
      SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
        CommonUiBhv.ConfirmationDialogType.COMMON_CONFIRMATION,
        Loc.Get(StringTable.Text1917()),
        Loc.Get(StringTable.Text1918()),
        CompleteStoreAffordance,
        Loc.Get(StringTable.Text1919()),
        CancelDebugScenario,
        Loc.Get(StringTable.Text1920()),
        ScreenStackBhv.Layer.TOP,
        false
      );
    }

    /// <summary>
    /// A dialog opens only when sell mode is not open, a trigger is found, the restock cost
    /// resolves and CommonUiBhv exists. Any failed condition falls through to the feedback at the
    /// end.
    /// </summary>
    public static void ShowBuyConfirmation() {
      if (!TryGetSellingScreens(out StoreUiBhv _, out InventoryUiBhv _)
        && TryGetActiveStoreBhv(out TriggerStoreBhv triggerStore)
        && TryGetStoreBackpackRestockAction(out ItemDefinition storeDefinition, out ItemDefinition backpackDefinition, out int backpackRestockQty)
        && SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false)) {
        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
          CommonUiBhv.ConfirmationDialogType.COMMON_CONFIRMATION,
          Loc.Get(StringTable.Text1923()),
          Loc.Get(StringTable.Text1924()),
          CompleteStoreBackpackAction,
          Loc.Get(StringTable.Text1925()),
          CancelBackpackAction,
          Loc.Get(StringTable.Text1926()),
          ScreenStackBhv.Layer.TOP,
          false
        );
        return;
      }

      PlayLocalSellFeedback(StringTable.Text1921(), StringTable.Text1922());
    }

    /// <summary>
    /// Announces the session intro, with bindings, once the selling screens show the store opened
    /// by OpenDebugStore. Calls for other screens or outside a session are ignored.
    /// </summary>
    public static void OnStoreScreenReady(UiScreenBhv screenBhv) {
      if (screenBhv == null || _activeDebugStore == null) {
        return;
      }

      // Returns if the intro was already spoken, if the store widget has not been recorded yet, or
      // if the selling store on screen is a different instance.
      if (_restoreStoreIntroOnOpen
        || _activeStoreBhv == null
        || !TryGetSellingScreens(out StoreUiBhv activeStore, out InventoryUiBhv _)
        || !ReferenceEquals(activeStore, _activeStoreBhv)) {
        return;
      }

      _restoreStoreIntroOnOpen = true;
      AnnounceWithBindings(_debugIntroId);
    }

    public static void AnnounceStoreTitle(StoreUiBhv storeBhv) {
      if (storeBhv == null || !ReferenceEquals(storeBhv, _activeStoreBhv)) {
        return;
      }

      // The fallback key is captured first because RestoreDebugScenario resets _debugIntroFallback
      // to its default.
      string storeDialogText = _debugIntroFallback;
      // Showing the title ends the session. The fallback line is spoken only when the restore
      // reports that a step failed.
      if (!RestoreDebugScenario(StringTable.Text1927(), false)) {
        ScreenReaderService.Say(Loc.Get(storeDialogText));
      }
    }

    /// <summary>
    /// Adds the input-device and selling-state checks on top of TryGetActiveScreens. On false, both
    /// outputs are null.
    /// </summary>
    internal static bool TryGetSellingScreens(out StoreUiBhv activeStore, out InventoryUiBhv activeInventory) {
      activeStore = null;
      activeInventory = null;

      if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
        || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.GAMEPAD
        || !Singleton<GameTypeMgr>.HasInstance()
        || Singleton<GameTypeMgr>.Instance.PlayerInventory == null
        || !Singleton<GameTypeMgr>.Instance.PlayerInventory.GetIsSellingActive()
        || !TryGetActiveScreens(out activeStore, out activeInventory)) {
        activeStore = null;
        activeInventory = null;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Resolves the store and inventory widgets from CommonUiBhv. Both must be active in the
    /// hierarchy, and the inventory screen must be topmost on the screen stack.
    /// </summary>
    internal static bool TryGetActiveScreens(out StoreUiBhv activeStore, out InventoryUiBhv activeInventory) {
      activeStore = null;
      activeInventory = null;

      if (GameModeMgr.CurrentMode != GameModeType.DRIVING
        || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false)
        || !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false)) {
        return false;
      }

      CommonUiBhv commonUi = SingletonMonoBehaviour<CommonUiBhv>.Instance;
      UiScreenBhv storeScreen = commonUi.GetActiveStoreInstance();
      StoreUiBhv storeBhv = storeScreen == null ? null : storeScreen.GetWidget<StoreUiBhv>();
      UiScreenBhv inventoryScreen = commonUi.GetActiveInventoryInstance(false);
      InventoryUiBhv inventoryBhv = inventoryScreen == null ? null : inventoryScreen.GetWidget<InventoryUiBhv>();
      ScreenStackBhv.ScreenOrderItem topScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();

      // The earlier inventoryBhv null check guarantees inventoryScreen is non-null at the final
      // comparison. If a dialog or any other screen covers the inventory, the result is false.
      if (storeBhv == null
        || !storeBhv.gameObject.activeInHierarchy
        || inventoryBhv == null
        || !inventoryBhv.gameObject.activeInHierarchy
        || inventoryBhv.ItemContainerBhv == null
        || topScreen == null
        || topScreen.m_screenObj != inventoryScreen.gameObject) {
        return false;
      }

      activeStore = storeBhv;
      activeInventory = inventoryBhv;
      return true;
    }

    /// <summary>
    /// Looks up the two binding labels and passes them to the localized body as format arguments,
    /// binding label first and gamepad label second.
    /// </summary>
    private static void AnnounceWithBindings(string canonicalDialogBody) {
      string bindingLabel = ContextAnnouncer.GetBindingLabel(StringTable.Text1434());
      string gamepadLabel = AssetPathLabel.GetLocalizedLabel(Dd2Accessibility.ModConfig.InnGamepadXBinding);
      ModLog.LogLabeled(StringTable.Text392(), StringTable.Text1928() + bindingLabel + StringTable.Text1436() + gamepadLabel);
      ScreenReaderService.Say(Loc.Get(canonicalDialogBody, new object[] { bindingLabel, gamepadLabel }));
    }

    /// <summary>
    /// Confirm handler for the sell dialog. It asks the reflected trigger method for the store's
    /// items and opens the store with requireSelling set.
    /// </summary>
    private static void CompleteStoreAffordance() {
      if (!TryGetActiveStoreBhv(out TriggerStoreBhv triggerStore)) {
        PlayLocalSellFeedback(StringTable.Text391(), StringTable.Text1916());
        return;
      }

      try {
        // The reflected method is invoked with no arguments. A result that is not an IReadOnlyList
        // of ItemInstance is treated as a failure.
        IReadOnlyList<ItemInstance> storeItems = TriggerStoreTryToTriggerStore.Invoke(triggerStore, null) as IReadOnlyList<ItemInstance>;
        if (storeItems == null) {
          PlayLocalSellFeedback(StringTable.Text1929(), StringTable.Text1916());
          return;
        }

        // Copies the list into the interface-typed array that OpenDebugStore and ShowDrivingStore
        // take.
        IReadOnlyItemInstance[] items = new IReadOnlyItemInstance[storeItems.Count];
        for (int i = 0; i < storeItems.Count; i++) {
          items[i] = storeItems[i];
        }

        OpenDebugStore(triggerStore, items, StringTable.Text1930(), StringTable.Text1931(), StringTable.Text1916(), StringTable.Text1932(), true);
      } catch (Exception ex) {
        ModLog.LogError2(string.Format(StringTable.Text1933(), ex));
        AbortDebugScenario(StringTable.Text1934(), true, null);
      }
    }

    /// <summary>
    /// Confirm handler for the buy dialog. It tops up the cost item so the player can afford the
    /// store item, then opens a one-item store.
    /// </summary>
    private static void CompleteStoreBackpackAction() {
      if (!TryGetActiveStoreBhv(out TriggerStoreBhv triggerStore)
        || !TryGetStoreBackpackRestockAction(out ItemDefinition storeDefinition, out ItemDefinition backpackDefinition, out int backpackRestockQty)) {
        PlayLocalSellFeedback(StringTable.Text1935(), StringTable.Text1922());
        return;
      }

      PlayerItemInventory inventory = Singleton<GameTypeMgr>.Instance.PlayerInventory;
      int originalQty = inventory.GetItemQty(backpackDefinition);
      // Example: a restock cost of 5 with 2 held gives missingQty 3. Holding 7 gives 0, so nothing
      // is added or recorded.
      int missingQty = Math.Max(0, backpackRestockQty - originalQty);
      if (missingQty > 0) {
        // The top-up is recorded before adding, so any later restore removes exactly what this
        // step added.
        _activePlayerInventory = inventory;
        _affordanceItemToRestore = backpackDefinition;
        _affordanceOriginalQtyToRestore = originalQty;
        _affordanceAmountToRestore = missingQty;
        inventory.AddItemsWithOverflow(backpackDefinition, missingQty, false);
        // If overflow handling left the player short of the cost, the partial addition is removed
        // and the action stops.
        if (inventory.GetItemQty(backpackDefinition) < backpackRestockQty) {
          RestoreAffordanceItems(inventory, backpackDefinition, originalQty, missingQty);
          ClearAffordanceRestore();
          _activePlayerInventory = null;
          PlayLocalSellFeedback(StringTable.Text1936(), StringTable.Text1922());
          return;
        }
      }

      // One instance of the store item with quantity 1. The added cost items stay recorded, so
      // RestoreDebugScenario removes them when the session ends.
      IReadOnlyItemInstance[] items = new IReadOnlyItemInstance[] { new ItemInstance(storeDefinition, 1, 0, true) };
      OpenDebugStore(triggerStore, items, StringTable.Text1937(), StringTable.Text1938(), StringTable.Text1922(), StringTable.Text1939(), false);
    }

    /// <summary>
    /// Opens the store screen during driving. It forces the inventory's node type to STORE, swaps
    /// out the driving UI and records what must be undone. Every failure path goes through
    /// RestoreDebugScenario or AbortDebugScenario.
    /// </summary>
    private static void OpenDebugStore(TriggerStoreBhv triggerStore, IReadOnlyItemInstance[] items, string readyKey, string openedKey, string unavailableKey, string logLabel, bool requireSelling) {
      try {
        // The store flag is read from the trigger before anything changes, so a reflection failure
        // here leaves the game untouched.
        bool storeFlag = (bool)TriggerStoreFlagField.GetValue(triggerStore);
        PlayerItemInventory inventory = Singleton<GameTypeMgr>.Instance.PlayerInventory;
        NodeType originalNodeType = (NodeType)PlayerInventoryNodeTypeField.GetValue(inventory);
        // A non-null node type means the inventory is already tied to a node. The override is
        // refused, and any backpack top-up is taken back first.
        if (originalNodeType != null) {
          if (_affordanceItemToRestore != null) {
            RestoreAffordanceItems(inventory, _affordanceItemToRestore, _affordanceOriginalQtyToRestore, _affordanceAmountToRestore);
            ClearAffordanceRestore();
            _activePlayerInventory = null;
          }

          PlayLocalSellFeedback(StringTable.Text1940(), unavailableKey);
          return;
        }

        // Session state is recorded before the node type is overridden, so every later abort knows
        // what to restore.
        _activeDebugStore = triggerStore;
        _activeStoreBhv = null;
        _activePlayerInventory = inventory;
        _originalNodeTypeToRestore = originalNodeType;
        _shouldRestoreNodeType = true;
        _hideMinimapForDebugScenario = false;
        _restoreStoreIntroOnOpen = false;
        _debugIntroId = readyKey;
        _debugIntroBody = openedKey;
        _debugIntroFallback = unavailableKey;
        PlayerInventoryNodeTypeField.SetValue(inventory, NodeType.STORE);

        if (requireSelling && !inventory.GetIsSellingActive()) {
          // clearScreens is false because no screens have been changed yet at this point.
          RestoreDebugScenario(StringTable.Text1941(), false);
          PlayLocalSellFeedback(StringTable.Text1941(), unavailableKey);
          return;
        }

        ScreenStackBhv screenStack = SingletonMonoBehaviour<ScreenStackBhv>.Instance;
        CommonUiBhv commonUi = SingletonMonoBehaviour<CommonUiBhv>.Instance;
        GameUIBhv gameUi = SingletonMonoBehaviour<GameUIBhv>.Instance;
        // The screen stack is cleared before the store is shown, so the store is not layered over
        // whatever was open.
        screenStack.Clear();
        _hideMinimapForDebugScenario = commonUi.HideMinimap();
        gameUi.SetDrivingUIActive(false, false);
        gameUi.SetHeroRibbonsActive(true, true);
        gameUi.SetHeroRibbonCanvasSortingOverride(true);
        commonUi.ShowDrivingStore(items, storeFlag);

        UiScreenBhv storeScreen = commonUi.GetActiveStoreInstance();
        // The widget is recorded only after ShowDrivingStore returns. Until then
        // OnStoreScreenReady and AnnounceStoreTitle ignore the screen.
        _activeStoreBhv = storeScreen == null ? null : storeScreen.GetWidget<StoreUiBhv>();
        if (_activeStoreBhv == null) {
          AbortDebugScenario(StringTable.Text1942(), true, unavailableKey);
          return;
        }

        ModLog.LogLabeled(StringTable.Text392(), StringTable.Text1943() + logLabel + StringTable.CachedText184() + string.Format(StringTable.Text1944(), GameTypeMgr.ActiveBiome, items.Length));
        ScreenReaderService.Say(Loc.Get(_debugIntroBody));
      } catch (Exception ex) {
        ModLog.LogError2(string.Format(StringTable.Text1945(), logLabel, ex));
        AbortDebugScenario(StringTable.Text1934(), true, unavailableKey);
      }
    }

    /// <summary>
    /// Cancel handlers only log, because no game state changes before the dialog is confirmed.
    /// </summary>
    private static void CancelDebugScenario() {
      ModLog.LogLabeled(StringTable.Text392(), StringTable.Text1946());
    }

    private static void CancelBackpackAction() {
      ModLog.LogLabeled(StringTable.Text392(), StringTable.Text1947());
    }

    /// <summary>
    /// Resolves the fixed store item, the item its buy cost is paid in, and that cost under the
    /// run's buy multiplier. On false, all three outputs are reset.
    /// </summary>
    private static bool TryGetStoreBackpackRestockAction(out ItemDefinition storeDefinition, out ItemDefinition backpackDefinition, out int backpackRestockQty) {
      storeDefinition = null;
      backpackDefinition = null;
      backpackRestockQty = 0;

      if (!Singleton<GameTypeMgr>.HasInstance()
        || Singleton<GameTypeMgr>.Instance.RunDataManager == null
        || !SingletonMonoBehaviour<Library<string, ItemDefinition>>.HasInstance(false)) {
        return false;
      }

      Library<string, ItemDefinition> itemLibrary = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance;
      storeDefinition = itemLibrary.GetLibraryElement(StringTable.Text1948());
      // The definition needs a buy cost naming a non-blank item id and a type, because the type's
      // name keys the multiplier lookup.
      if (storeDefinition == null
        || storeDefinition.BuyCostDefinition == null
        || storeDefinition.m_type == null
        || string.IsNullOrWhiteSpace(storeDefinition.BuyCostDefinition.ItemId)) {
        storeDefinition = null;
        return false;
      }

      backpackDefinition = itemLibrary.GetLibraryElement(storeDefinition.BuyCostDefinition.ItemId);
      float costMultiplier = Singleton<GameTypeMgr>.Instance.RunDataManager.GetStatValue(RunStatType.STORE_COST_BUY_MULTIPLIER, storeDefinition.m_type.GetName());
      backpackRestockQty = storeDefinition.BuyCostDefinition.GetItemQty(costMultiplier);
      // A missing cost item or a cost of zero or less gives nothing to restock, so the action is
      // treated as unavailable.
      if (backpackDefinition == null || backpackRestockQty <= 0) {
        storeDefinition = null;
        backpackDefinition = null;
        backpackRestockQty = 0;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Gate for starting a session. It needs debug mode, no running session, a stable started
    /// driving game, the UI singletons, a gamepad, resolved reflection handles and an executable
    /// store trigger.
    /// </summary>
    private static bool TryGetActiveStoreBhv(out TriggerStoreBhv triggerStore) {
      triggerStore = null;

      if (!Dd2Accessibility.ModConfig.DebugMode
        || _activeDebugStore != null
        || GameModeMgr.CurrentMode != GameModeType.DRIVING
        || !Singleton<GameModeMgr>.HasInstance()
        || Singleton<GameModeMgr>.Instance.IsChangingState()
        || !Singleton<GameTypeMgr>.HasInstance()
        || !Singleton<GameTypeMgr>.Instance.IsGameTypeStarted
        || Singleton<GameTypeMgr>.Instance.PlayerInventory == null
        || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false)
        || !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false)
        || !SingletonMonoBehaviour<GameUIBhv>.HasInstance(false)
        || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
        || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.GAMEPAD
        || TriggerStoreTryToTriggerStore == null
        || TriggerStoreFlagField == null
        || PlayerInventoryNodeTypeField == null
        || !TryFindStoreTrigger(out triggerStore)) {
        return false;
      }

      try {
        // Only a null node type counts as free. Any other value is logged and refused, and so is
        // an exception while reading it.
        object currentNodeType = PlayerInventoryNodeTypeField.GetValue(Singleton<GameTypeMgr>.Instance.PlayerInventory);
        if (currentNodeType == null) {
          return true;
        }

        ModLog.LogWarning2(string.Format(StringTable.Text1949(), currentNodeType));
      } catch (Exception ex) {
        ModLog.LogError2(string.Format(StringTable.Text1950(), ex));
      }

      // The output is cleared so callers never receive a trigger together with a false result.
      triggerStore = null;
      return false;
    }

    /// <summary>
    /// Searches the active biome's loaded STORE tiles, in list order, and returns the first trigger
    /// found on them whose GetCanExecute is true.
    /// </summary>
    private static bool TryFindStoreTrigger(out TriggerStoreBhv triggerStore) {
      triggerStore = null;

      if (!Singleton<ResourceDatabaseBiomeData>.HasInstance()) {
        return false;
      }

      BiomeData biomeData = Singleton<ResourceDatabaseBiomeData>.Instance.GetBiomeData(GameTypeMgr.ActiveBiome);
      if (biomeData == null || !biomeData.IsLoaded()) {
        return false;
      }

      IReadOnlyList<TileNodeBhv> storeTiles = biomeData.GetNodeTilePrefabs(NodeType.STORE);
      for (int i = 0; i < storeTiles.Count; i++) {
        TileNodeBhv tile = storeTiles[i];
        if (tile == null) {
          continue;
        }

        // includeInactive is set, so triggers on inactive children are found as well. Null tiles
        // and null entries are skipped.
        TriggerStoreBhv[] triggers = tile.GetComponentsInChildren<TriggerStoreBhv>(true);
        for (int j = 0; j < triggers.Length; j++) {
          if (triggers[j] != null && triggers[j].GetCanExecute()) {
            triggerStore = triggers[j];
            return true;
          }
        }
      }

      return false;
    }

    private static void AbortDebugScenario(string reason, bool clearScreens, string announcementKey = null) {
      // The key is chosen before the restore because RestoreDebugScenario resets
      // _debugIntroFallback. With a null key, the session's own fallback is spoken.
      string key = string.IsNullOrWhiteSpace(announcementKey) ? _debugIntroFallback : announcementKey;
      RestoreDebugScenario(reason, clearScreens);
      PlayLocalSellFeedback(reason, key);
    }

    /// <summary>
    /// Snapshots every session field into locals and clears the fields before undoing anything.
    /// Even if a step throws or fails, the helper returns to idle and a new session can start.
    /// </summary>
    private static bool RestoreDebugScenario(string reason, bool clearScreens) {
      PlayerItemInventory inventory = _activePlayerInventory;
      NodeType originalNodeType = _originalNodeTypeToRestore;
      bool shouldRestoreNodeType = _shouldRestoreNodeType;
      bool restoreMinimap = _hideMinimapForDebugScenario;
      ItemDefinition affordanceItem = _affordanceItemToRestore;
      int affordanceOriginalQty = _affordanceOriginalQtyToRestore;
      int affordanceAmount = _affordanceAmountToRestore;

      _activeDebugStore = null;
      _activeStoreBhv = null;
      _activePlayerInventory = null;
      _originalNodeTypeToRestore = null;
      _shouldRestoreNodeType = false;
      _hideMinimapForDebugScenario = false;
      _restoreStoreIntroOnOpen = false;
      ClearAffordanceRestore();
      _debugIntroId = StringTable.Text1930();
      _debugIntroBody = StringTable.Text1931();
      _debugIntroFallback = StringTable.Text1916();

      // Each step runs even if an earlier one failed. The result is false if any step failed.
      bool restored = true;
      if (clearScreens && SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false)) {
        try {
          SingletonMonoBehaviour<ScreenStackBhv>.Instance.Clear();
        } catch (Exception ex) {
          restored = false;
          ModLog.LogError2(string.Format(StringTable.Text1951(), ex));
        }
      }

      // In a live session the recorded node type is the null value read in OpenDebugStore, so this
      // clears the STORE override.
      if (shouldRestoreNodeType && !RestoreNodeType(inventory, originalNodeType)) {
        restored = false;
      }

      // Takes back the backpack top-up. This also covers aborts that happen before the node type
      // was overridden.
      if (affordanceItem != null && !RestoreAffordanceItems(inventory, affordanceItem, affordanceOriginalQty, affordanceAmount)) {
        restored = false;
      }

      try {
        if (restoreMinimap && SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false)) {
          SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowMinimap();
        }

        if (SingletonMonoBehaviour<GameUIBhv>.HasInstance(false)) {
          GameUIBhv gameUi = SingletonMonoBehaviour<GameUIBhv>.Instance;
          gameUi.SetDrivingUIActive(true, false);
          gameUi.SetHeroRibbonCanvasSortingOverride(false);
        }
      } catch (Exception ex) {
        restored = false;
        ModLog.LogError2(string.Format(StringTable.Text1952(), ex));
      }

      ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.Text1953(), reason, restored));
      return restored;
    }

    /// <summary>
    /// Removes up to amount items, and never so many that the count falls below originalQty.
    /// Example: original 2 and added 3 with 4 now held removes 2. Holding 2 or fewer removes
    /// nothing and returns true.
    /// </summary>
    private static bool RestoreAffordanceItems(PlayerItemInventory inventory, ItemDefinition item, int originalQty, int amount) {
      if (inventory == null || item == null || amount <= 0) {
        ModLog.LogError2(StringTable.Text1954());
        return false;
      }

      int currentQty = inventory.GetItemQty(item);
      int removeQty = Math.Min(amount, Math.Max(0, currentQty - originalQty));
      if (removeQty == 0) {
        return true;
      }

      if (!inventory.TryRemoveItem(item, removeQty)) {
        ModLog.LogError2(string.Format(StringTable.Text1955(), currentQty) + string.Format(StringTable.Text1956(), originalQty, amount));
        return false;
      }

      // The count is checked again after removal. Any excess above the original is reported as a
      // failure.
      int remainingQty = inventory.GetItemQty(item);
      if (remainingQty > originalQty) {
        ModLog.LogError2(string.Format(StringTable.Text1957(), remainingQty) + string.Format(StringTable.Text1956(), originalQty, amount));
        return false;
      }

      ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.Text1958(), originalQty, removeQty));
      return true;
    }

    private static void ClearAffordanceRestore() {
      _affordanceItemToRestore = null;
      _affordanceOriginalQtyToRestore = 0;
      _affordanceAmountToRestore = 0;
    }

    /// <summary>
    /// Writes nodeType back through reflection. It fails without throwing when the inventory or
    /// field handle is missing or the write raises.
    /// </summary>
    private static bool RestoreNodeType(PlayerItemInventory inventory, NodeType nodeType) {
      if (inventory == null || PlayerInventoryNodeTypeField == null) {
        ModLog.LogError2(StringTable.Text1959());
        return false;
      }

      try {
        PlayerInventoryNodeTypeField.SetValue(inventory, nodeType);
        return true;
      } catch (Exception ex) {
        ModLog.LogError2(string.Format(StringTable.Text1960(), ex));
        return false;
      }
    }

    /// <summary>
    /// Logs the reason and speaks the localized key. The default key applies when no key is given.
    /// </summary>
    private static void PlayLocalSellFeedback(string reason, string announcementKey = "debug_scenario_hoarder_selling_unavailable") {
      ModLog.LogLabeled(StringTable.Text392(), StringTable.Text1961() + reason);
      ScreenReaderService.Say(Loc.Get(announcementKey));
    }

    /// <summary>
    /// An item qualifies when it belongs to this exact container, holds a valid item with a
    /// definition, and its Selectable is active, enabled and interactable.
    /// </summary>
    private static bool CanConsumeAffordanceItem(PlayerInventoryItemBhv item, PlayerInventoryItemContainerBhv container) {
      if (item == null
        || container == null
        || !ReferenceEquals(item.ItemContainer, container)
        || !ItemUtils.IsValid(item.Item)
        || item.Item.GetItemDefinition() == null
        || item.Selectable == null
        || !item.Selectable.gameObject.activeInHierarchy
        || !item.Selectable.enabled
        || !item.Selectable.IsInteractable()) {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Builds on CanConsumeAffordanceItem, so the Item and definition are known non-null before
    /// their sell flags are read.
    /// </summary>
    private static bool CanSellAffordanceItem(PlayerInventoryItemBhv item, PlayerInventoryItemContainerBhv container) {
      return CanConsumeAffordanceItem(item, container)
        && item.Item.HasSellCost
        && item.Item.GetItemDefinition().m_canDiscard;
    }

    /// <summary>
    /// Returns hint, separator and label joined in that order. The label comes back unchanged when
    /// localization, the hint or the separator is unavailable.
    /// </summary>
    private static string AppendActionHint(string label, string hintKey) {
      if (!Singleton<Assets.Code.Locale.Localization>.HasInstance()) {
        ReportMissingHint(hintKey, StringTable.Text1962());
        return label;
      }

      Assets.Code.Locale.Localization localization = Singleton<Assets.Code.Locale.Localization>.Instance;
      string hint = TextSanitizer.ForLog(localization.TryGetString(hintKey, false));
      string separator = localization.TryGetString(StringTable.Text734(), false);
      // The separator may be whitespace, such as a single space, but not empty. The hint must
      // contain visible text.
      if (string.IsNullOrWhiteSpace(hint) || string.IsNullOrEmpty(separator)) {
        ReportMissingHint(hintKey, StringTable.Text1963());
        return label;
      }

      return hint + separator + label;
    }

    private static void ReportMissingHint(string hintKey, string reason) {
      string reportKey = hintKey + StringTable.Text676() + reason;
      // Add returns false for a pair already reported, so repeated lookups with the same missing
      // hint stay silent.
      if (!PendingDebugScenarioIntroIds.Add(reportKey)) {
        return;
      }

      ModLog.LogWarning2(StringTable.Text1964() + hintKey + StringTable.Text925() + reason);
      ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
    }
  }
}
