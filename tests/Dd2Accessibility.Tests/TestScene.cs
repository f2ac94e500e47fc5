using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameTexts = Assets.Code.Locale.Localization;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// What the job tests stand on: a game mode, an input device, an EventSystem, the common UI, an
    /// empty screen stack, the game's localization and the actor library, with helpers that build
    /// objects, screens and labelled buttons. Dispose undoes all of it, and every reset handed to
    /// <see cref="OnDispose"/>.
    /// </summary>
    internal class TestScene : IDisposable
    {
        private readonly List<GameObject> _made = new List<GameObject>();
        private readonly List<Action> _resets = new List<Action>();
        private readonly GameModeType _mode = GameModeMgr.CurrentMode;
        private readonly GameTexts _texts = GameTexts.Instance;

        public TestScene(GameModeType mode, InputSystemBhv.InputDevice device = InputSystemBhv.InputDevice.KEYBOARD)
        {
            ScreenReader.Clear();
            GameModeMgr.CurrentMode = mode;
            Events = Make<EventSystem>("events");
            InputSystemBhv.Instance = Make<InputSystemBhv>("input");
            InputSystemBhv.Instance.ActiveInputDevice = device;
            CommonUiBhv.Instance = CommonUi = Make<CommonUiBhv>("common ui");
            ScreenStackBhv.Instance = Stack = Make<ScreenStackBhv>("screen stack");
            GameTexts.Instance = Texts = new GameTexts();
            SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance = Actors = new Library<uint, ActorInstance>();
        }

        public EventSystem Events { get; }

        public CommonUiBhv CommonUi { get; }

        public ScreenStackBhv Stack { get; }

        public GameTexts Texts { get; }

        public Library<uint, ActorInstance> Actors { get; }

        public GameObject Selected => Events.currentSelectedGameObject;

        /// <summary>Writes a field the game keeps private (the stand-ins keep the game's names).</summary>
        public static void Set(object owner, string field, object value)
        {
            AccessTools.Field(owner.GetType(), field).SetValue(owner, value);
        }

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

        /// <summary>Puts the object on top of the screen stack.</summary>
        public void Push(Component screen)
        {
            Stack.m_screens.Add(new ScreenStackBhv.ScreenOrderItem { m_screenObj = screen.gameObject });
        }

        /// <summary>A new object carrying T, put on top of the screen stack.</summary>
        public T Push<T>(string name) where T : Component
        {
            T screen = Make<T>(name);
            Push(screen);
            return screen;
        }

        public void Pop(Component screen)
        {
            Stack.m_screens.RemoveAll(item => item.m_screenObj == screen.gameObject);
        }

        /// <summary>A button under the parent, with a visible label when one is given.</summary>
        public Button Button(string name, Component parent, string label = null)
        {
            Button button = Make<Button>(name, parent);
            if (label != null)
            {
                Label(label, button);
            }

            return button;
        }

        public TextMeshProUGUI Label(string text, Component parent)
        {
            TextMeshProUGUI label = Make<TextMeshProUGUI>("label " + text, parent);
            label.text = text;
            return label;
        }

        public void Text(string key, string text)
        {
            Texts.m_localizedStrings[key] = new List<string> { text };
        }

        /// <summary>An actor in the library, with a class when one is given.</summary>
        public ActorInstance Actor(uint guid, string name, string className = null)
        {
            ActorInstance actor = new ActorInstance { ActorGuid = guid, ActorName = name };
            if (className != null)
            {
                actor.ActorDataClass = new ActorDataClass { Id = className };
            }

            Actors.Add(guid, actor);
            return actor;
        }

        public void OnDispose(Action reset)
        {
            _resets.Add(reset);
        }

        public void Dispose()
        {
            Events.SetSelectedGameObject(null);
            foreach (Action reset in _resets)
            {
                reset();
            }

            foreach (GameObject made in _made)
            {
                UnityEngine.Object.Destroy(made);
            }

            InputSystemBhv.Instance = null;
            CommonUiBhv.Instance = null;
            ScreenStackBhv.Instance = null;
            SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance = null;
            GameTypeMgr.Instance = null;
            GameTexts.Instance = _texts;
            GameModeMgr.CurrentMode = _mode;
            ScreenReader.Clear();
        }
    }
}
