using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using UnityEngine;
using UnityEngine.EventSystems;
using GameTexts = Assets.Code.Locale.Localization;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// The road (driving, stage coach, hospital) as the road jobs' tests see it: a game mode, an input
    /// device, an EventSystem, the common UI, the screen stack and the game's localization. Dispose
    /// undoes all of it, and every reset handed to <see cref="OnDispose"/>.
    /// </summary>
    internal sealed class RoadJobsScene : IDisposable
    {
        private readonly List<GameObject> _made = new List<GameObject>();
        private readonly List<Action> _resets = new List<Action>();
        private readonly GameModeType _mode = GameModeMgr.CurrentMode;
        private readonly GameTexts _texts = GameTexts.Instance;

        public RoadJobsScene(GameModeType mode, InputSystemBhv.InputDevice device)
        {
            ScreenReader.Clear();
            GameModeMgr.CurrentMode = mode;
            Events = Make("events").AddComponent<EventSystem>();
            InputSystemBhv.Instance = Make("input").AddComponent<InputSystemBhv>();
            InputSystemBhv.Instance.ActiveInputDevice = device;
            CommonUiBhv.Instance = CommonUi = Make("common ui").AddComponent<CommonUiBhv>();
            ScreenStackBhv.Instance = Stack = Make("screen stack").AddComponent<ScreenStackBhv>();
            GameTexts.Instance = Texts = new GameTexts();
        }

        public EventSystem Events { get; }

        public CommonUiBhv CommonUi { get; }

        public ScreenStackBhv Stack { get; }

        public GameTexts Texts { get; }

        public GameObject Selected => Events.currentSelectedGameObject;

        public void Text(string key, string text)
        {
            Texts.m_localizedStrings[key] = new List<string> { text };
        }

        public void OnDispose(Action reset)
        {
            _resets.Add(reset);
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

        /// <summary>
        /// Sets a field the add-on reads by name (private in the game).
        /// </summary>
        public static void Set(object owner, string field, object value)
        {
            FieldInfo info = null;
            for (Type type = owner.GetType(); info == null; type = type.BaseType)
            {
                info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }

            info.SetValue(owner, value);
        }

        public void Dispose()
        {
            Events.SetSelectedGameObject(null);
            foreach (GameObject made in _made)
            {
                UnityEngine.Object.Destroy(made);
            }

            foreach (Action reset in _resets)
            {
                reset();
            }

            InputSystemBhv.Instance = null;
            CommonUiBhv.Instance = null;
            ScreenStackBhv.Instance = null;
            GameTexts.Instance = _texts;
            GameTypeMgr.Instance = null;
            GameModeMgr.CurrentMode = _mode;
            ScreenReader.Clear();
        }
    }
}
