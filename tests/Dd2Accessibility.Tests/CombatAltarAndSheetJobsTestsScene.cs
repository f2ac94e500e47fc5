using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Inputs;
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
    /// What the combat, altar and character sheet jobs' tests stand on: a game mode, an input
    /// device, an EventSystem, the common UI, an empty screen stack, the game's localization and
    /// the actor library. Dispose undoes all of it, and every reset handed to <see cref="OnDispose"/>.
    /// </summary>
    internal sealed class CombatSheetScene : IDisposable
    {
        private readonly List<GameObject> _made = new List<GameObject>();
        private readonly List<Action> _resets = new List<Action>();
        private readonly GameModeType _mode = GameModeMgr.CurrentMode;
        private readonly GameTexts _texts = GameTexts.Instance;

        public CombatSheetScene(GameModeType mode, InputSystemBhv.InputDevice device)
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

        public ActorInstance Actor(uint guid, string className)
        {
            ActorInstance actor = new ActorInstance { ActorGuid = guid, ActorDataClass = new ActorDataClass { Id = className } };
            Actors.Add(guid, actor);
            return actor;
        }

        public void Text(string key, string text)
        {
            Texts.m_localizedStrings[key] = new List<string> { text };
        }

        /// <summary>Puts the object on top of the screen stack.</summary>
        public void Push(Component screen)
        {
            Stack.m_screens.Add(new ScreenStackBhv.ScreenOrderItem { m_screenObj = screen.gameObject });
        }

        public void OnDispose(Action reset)
        {
            _resets.Add(reset);
        }

        public GameObject Make(string name, Component parent = null, float x = 0f)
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

            made.transform.position = new Vector3(x, 0f, 0f);
            return made;
        }

        public T Make<T>(string name, Component parent = null, float x = 0f) where T : Component
        {
            return Make(name, parent, x).AddComponent<T>();
        }

        /// <summary>A game component with a Button on its object and a visible label under it.</summary>
        public T Labelled<T>(string label, Component parent = null, float x = 0f) where T : Component
        {
            T made = Make<T>(label + " " + typeof(T).Name, parent, x);
            if (made.GetComponent<Selectable>() == null)
            {
                made.gameObject.AddComponent<Button>();
            }

            Make<TextMeshProUGUI>("label", made).text = label;
            return made;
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
            SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance = null;
            GameTexts.Instance = _texts;
            GameModeMgr.CurrentMode = _mode;
            ScreenReader.Clear();
        }
    }
}
