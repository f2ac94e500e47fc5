using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Player;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// The inn as the inn jobs' tests see it: inn mode, keyboard input, an EventSystem and the game's
    /// singletons, with helpers that build screens and inventory items. Dispose undoes all of it.
    /// </summary>
    internal sealed class InnJobsScene : IDisposable
    {
        private readonly List<GameObject> _made = new List<GameObject>();
        private readonly GameModeType _mode = GameModeMgr.CurrentMode;

        public InnJobsScene()
        {
            ScreenReader.Clear();
            GameModeMgr.CurrentMode = GameModeType.INN;
            Events = Make("events").AddComponent<EventSystem>();
            InputSystemBhv.Instance = Make("input").AddComponent<InputSystemBhv>();
            InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.KEYBOARD;
            CommonUiBhv.Instance = CommonUi = Make("common ui").AddComponent<CommonUiBhv>();
            ScreenStackBhv.Instance = Stack = Make("screen stack").AddComponent<ScreenStackBhv>();
            InnPresentationBhv.Instance = Inn = Make("inn").AddComponent<InnPresentationBhv>();
            GameTypeMgr.Instance = new GameTypeMgr { PlayerInventory = new PlayerItemInventory { InventoryLimit = 8 } };
            SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance = Heroes = new Library<uint, ActorInstance>();
            Heroes.Add(7, new ActorInstance { ActorGuid = 7, ActorName = "Ann", ActorDataClass = new ActorDataClass { Id = "Duelist" } });
            Heroes.Add(8, new ActorInstance { ActorGuid = 8, ActorName = "Ben", ActorDataClass = new ActorDataClass { Id = "Warden" } });
        }

        public Library<uint, ActorInstance> Heroes { get; }

        public EventSystem Events { get; }

        public CommonUiBhv CommonUi { get; }

        public ScreenStackBhv Stack { get; }

        public InnPresentationBhv Inn { get; }

        public GameObject Selected => Events.currentSelectedGameObject;

        public GameObject Make(string name, Component parent = null)
        {
            GameObject made = new GameObject(name);
            if (parent != null)
            {
                made.transform.SetParent(parent.transform);
            }
            else
            {
                _made.Add(made);
            }

            return made;
        }

        public T Make<T>(string name, Component parent = null) where T : Component
        {
            return Make(name, parent).AddComponent<T>();
        }

        /// <summary>
        /// Puts a screen on top of the stack.
        /// </summary>
        public T Push<T>(string name) where T : Component
        {
            T screen = Make<T>(name);
            Stack.m_screens.Add(new ScreenStackBhv.ScreenOrderItem { m_screenObj = screen.gameObject });
            return screen;
        }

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

        public void Dispose()
        {
            Events.SetSelectedGameObject(null);
            foreach (GameObject made in _made)
            {
                UnityEngine.Object.Destroy(made);
            }

            InputSystemBhv.Instance = null;
            CommonUiBhv.Instance = null;
            ScreenStackBhv.Instance = null;
            InnPresentationBhv.Instance = null;
            GameTypeMgr.Instance = null;
            SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance = null;
            InnBhv.Instance = null;
            Singleton<Assets.Code.Locale.Localization>.Instance = null;
            GameModeMgr.CurrentMode = _mode;
            ScreenReader.Clear();
        }
    }
}
