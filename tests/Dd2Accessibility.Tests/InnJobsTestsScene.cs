using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Item;
using Assets.Code.Player;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using UnityEngine.UI;
using GameTexts = Assets.Code.Locale.Localization;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// The shared scene as the inn jobs' tests see it: inn mode, the inn's presentation, a player
    /// inventory and two heroes, but no game localization (a test that needs it puts
    /// <see cref="TestScene.Texts"/> in place), with helpers that build inventory items.
    /// </summary>
    internal sealed class InnJobsScene : TestScene
    {
        public InnJobsScene()
            : base(GameModeType.INN)
        {
            GameTexts.Instance = null;
            InnPresentationBhv.Instance = Inn = Make<InnPresentationBhv>("inn");
            GameTypeMgr.Instance = new GameTypeMgr { PlayerInventory = new PlayerItemInventory { InventoryLimit = 8 } };
            Actor(7, "Ann", "Duelist");
            Actor(8, "Ben", "Warden");
            OnDispose(() =>
            {
                InnPresentationBhv.Instance = null;
                InnBhv.Instance = null;
            });
        }

        public InnPresentationBhv Inn { get; }

        /// <summary>
        /// The player's inventory screen on top of the stack, one item (with a button) per definition;
        /// the first holds 2, the next 3, and so on.
        /// </summary>
        public InventoryUiBhv Inventory(params ItemDefinition[] items)
        {
            UiScreenBhv screen = Push<UiScreenBhv>("inventory screen");
            InventoryUiBhv ui = Make<InventoryUiBhv>("inventory", screen);
            ui.ItemContainerBhv = Make<PlayerInventoryItemContainerBhv>("items", ui);
            ui.ItemContainerBhv.Inventory = GameTypeMgr.Instance.PlayerInventory;
            CommonUi.m_activeInventoryInstance = screen;
            for (int i = 0; i < items.Length; i++)
            {
                AddItem(ui.ItemContainerBhv, items[i], i + 2, i);
            }

            return ui;
        }

        public PlayerInventoryItemBhv AddItem(PlayerInventoryItemContainerBhv container, ItemDefinition definition, int qty, int index)
        {
            PlayerInventoryItemBhv item = Make<PlayerInventoryItemBhv>(definition.m_id, container);
            item.Item = new ItemInstance(definition, qty, 0, false);
            item.ItemIndex = index;
            item.ItemContainer = container;
            item.Selectable = item.gameObject.AddComponent<Button>();
            container.m_elements.Add(item);
            container.Inventory.AddItemToSlot((ItemInstance)item.Item, index);
            return item;
        }

        public static ItemDefinition Item(string id)
        {
            return new ItemDefinition { m_id = id, m_usedInInn = true, m_canDiscard = true };
        }
    }
}
