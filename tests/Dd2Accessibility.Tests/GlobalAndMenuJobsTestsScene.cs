using System;
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI.Screens;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameLocalization = Assets.Code.Locale.Localization;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// The menus as the global and menu jobs' tests see them: a game mode, keyboard input, an
    /// EventSystem, a screen stack and the game's localization, with helpers that build screens and
    /// labelled buttons. Dispose undoes all of it.
    /// </summary>
    internal sealed class MenuScene : IDisposable
    {
        private readonly List<GameObject> _made = new List<GameObject>();
        private readonly List<Action> _undo = new List<Action>();
        private readonly GameModeType _mode = GameModeMgr.CurrentMode;

        public MenuScene(GameModeType mode = GameModeType.MAIN_MENU)
        {
            ScreenReader.Clear();
            GameModeMgr.CurrentMode = mode;
            Events = Make("events").AddComponent<EventSystem>();
            InputSystemBhv.Instance = Make("input").AddComponent<InputSystemBhv>();
            InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.KEYBOARD;
            ScreenStackBhv.Instance = Stack = Make("screen stack").AddComponent<ScreenStackBhv>();
            GameLocalization.Instance = Texts = new GameLocalization();
        }

        public EventSystem Events { get; }

        public ScreenStackBhv Stack { get; }

        public GameLocalization Texts { get; }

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
        /// A new object carrying T (and a UiScreenBhv), put on top of the screen stack.
        /// </summary>
        public T Screen<T>(string name) where T : Component
        {
            GameObject screen = Make(name);
            T widget = typeof(T) == typeof(UiScreenBhv) ? null : screen.AddComponent<T>();
            UiScreenBhv ui = screen.AddComponent<UiScreenBhv>();
            Stack.m_screens.Add(new ScreenStackBhv.ScreenOrderItem { m_screenObj = screen });
            return widget ?? (T)(Component)ui;
        }

        public void Pop(Component screen)
        {
            Stack.m_screens.RemoveAll(item => item.m_screenObj == screen.gameObject);
        }

        /// <summary>
        /// A button with a visible label child.
        /// </summary>
        public Button Button(string name, string label, Component parent)
        {
            Button button = Make<Button>(name, parent);
            Make<TextMeshProUGUI>("label", button).text = label;
            return button;
        }

        public void Text(string key, string text)
        {
            Texts.m_localizedStrings[key] = new List<string> { text };
        }

        /// <summary>
        /// Selects without the focus speech counting: the spoken list is cleared afterwards.
        /// </summary>
        public void Select(Component target)
        {
            Events.SetSelectedGameObject(target == null ? null : target.gameObject);
            ScreenReader.Clear();
        }

        public static void Set(object target, string field, object value)
        {
            AccessTools.Field(target.GetType(), field).SetValue(target, value);
        }

        public void OnDispose(Action undo)
        {
            _undo.Add(undo);
        }

        public void Dispose()
        {
            Events.SetSelectedGameObject(null);
            foreach (Action undo in _undo)
            {
                undo();
            }

            foreach (GameObject made in _made)
            {
                UnityEngine.Object.Destroy(made);
            }

            InputSystemBhv.Instance = null;
            ScreenStackBhv.Instance = null;
            GameLocalization.Instance = null;
            GameModeMgr.CurrentMode = _mode;
            ScreenReader.Clear();
        }
    }
}
