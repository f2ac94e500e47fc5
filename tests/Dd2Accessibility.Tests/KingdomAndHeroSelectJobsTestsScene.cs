using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Kingdom;
using Assets.Code.Library;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameTexts = Assets.Code.Locale.Localization;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// The kingdom and hero select screens as their jobs' tests see them: keyboard input, an
    /// EventSystem, the game's text table and singletons, with helpers that build labelled objects.
    /// Dispose undoes all of it.
    /// </summary>
    internal sealed class KingdomAndHeroSelectJobsScene : IDisposable
    {
        private readonly List<GameObject> _made = new List<GameObject>();
        private readonly GameModeType _mode = GameModeMgr.CurrentMode;

        public KingdomAndHeroSelectJobsScene(InputSystemBhv.InputDevice device = InputSystemBhv.InputDevice.KEYBOARD)
        {
            ScreenReader.Clear();
            Events = Make("events").AddComponent<EventSystem>();
            InputSystemBhv.Instance = Make("input").AddComponent<InputSystemBhv>();
            InputSystemBhv.Instance.ActiveInputDevice = device;
            GameTexts.Instance = Texts = new GameTexts();
            ScreenStackBhv.Instance = Stack = Make("screen stack").AddComponent<ScreenStackBhv>();
            CommonUiBhv.Instance = CommonUi = Make("common ui").AddComponent<CommonUiBhv>();
            SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance = Actors = new Library<uint, ActorInstance>();
        }

        public EventSystem Events { get; }

        public GameTexts Texts { get; }

        public ScreenStackBhv Stack { get; }

        public CommonUiBhv CommonUi { get; }

        public Library<uint, ActorInstance> Actors { get; }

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

        /// <summary>A button with a visible label under the parent.</summary>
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

        public ActorInstance Actor(uint guid, string name, string dataId = null)
        {
            ActorInstance actor = new ActorInstance { ActorGuid = guid, ActorName = name, ActorDataId = dataId };
            Actors.Add(guid, actor);
            return actor;
        }

        /// <summary>Writes a field the game keeps private (the stand-ins keep the game's names).</summary>
        public static void Set(object owner, string field, object value)
        {
            FieldInfo info = null;
            for (Type type = owner.GetType(); info == null && type != null; type = type.BaseType)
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

            InputSystemBhv.Instance = null;
            GameTexts.Instance = null;
            ScreenStackBhv.Instance = null;
            CommonUiBhv.Instance = null;
            SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance = null;
            KingdomBhv.Instance = null;
            GameTypeMgr.Instance = null;
            GameModeMgr.CurrentMode = _mode;
            ScreenReader.Clear();
        }
    }
}
