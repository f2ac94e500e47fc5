/*
 * Speaks the hunter hire poster and dialog, and rewires Unity UI navigation so keyboard users can
 * move between hire cards and the dialog's two action buttons. Poster events store the latest
 * poster in a static field that later reads rely on. OnHireWidgetShown starts a session by storing
 * the widget's instance id. It then speaks title, description and prompt, and sets explicit
 * navigation and the initial selection. ResetScreenState ends the session. Private widget and
 * poster fields are read through reflection. Failures go through ReportProblem, which logs every
 * time but speaks a generic problem message at most once per session.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Roster;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using HarmonyLib;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility
{
    /// <summary>
    /// Reads the hunter hire poster and dialog aloud and wires keyboard navigation between its cards and buttons.
    /// </summary>
    internal static class HunterHireScreenReader
    {
        /// <summary>
        /// These five fields are resolved once. A field that cannot be found stays null, and
        /// ReadField reports it as a problem every time it is needed.
        /// </summary>
        private static readonly FieldInfo CardPanelField = AccessTools.Field(
            typeof(HunterHireScreenWidgetBhv),
            StringTable.CardPanelFieldName());

        private static readonly FieldInfo CardObjectsField = AccessTools.Field(
            typeof(HunterHireScreenWidgetBhv),
            StringTable.CardObjectsFieldName());

        private static readonly FieldInfo DataContextField = AccessTools.Field(
            typeof(HunterHireScreenWidgetBhv),
            StringTable.CachedText231());

        private static readonly FieldInfo ExcludedButtonField = AccessTools.Field(
            typeof(HunterHireScreenWidgetBhv),
            StringTable.ExcludedButtonFieldName());

        private static readonly FieldInfo PosterSelectableField = AccessTools.Field(
            typeof(HunterPosterBhv),
            StringTable.PosterSelectableFieldName());

        /// <summary>
        /// Instance id of the widget for the current session. 0 means no session, which is what
        /// IsScreenActive tests.
        /// </summary>
        private static int activeWidgetId;
        /// <summary>
        /// Limits the spoken problem message to once per session. BeginScreen and ResetScreenState
        /// clear it.
        /// </summary>
        private static bool problemAnnounced;
        /// <summary>
        /// Set by every poster event, including disable and destroy, so it may point to an inactive
        /// or destroyed object. Readers check null and activeInHierarchy before use.
        /// </summary>
        private static HunterPosterBhv trackedPoster;

        public static bool IsScreenActive
        {
            get
            {
                return activeWidgetId != 0;
            }
        }

        public static void OnHunterPosterShown(HunterPosterBhv poster)
        {
            // The poster is tracked before the selectable check, so even an unusable poster
            // replaces the previously tracked one.
            TrackPoster(poster, StringTable.PosterShownEvent());
            Selectable selectable;
            if (!TryGetPosterSelectable(out selectable))
            {
                return;
            }

            string title = Localize(StringTable.HireTitleKey());
            // The log line is written even when the title is empty; only the speech is skipped
            // then.
            ModLog.LogNotice(StringTable.PosterFocusLogPrefix() + GetPath(selectable.transform) + StringTable.PosterFocusLogSeparator() + title);
            if (!string.IsNullOrWhiteSpace(title))
            {
                ScreenReaderService.Say(title);
            }
        }

        public static void OnHunterPosterDisabled(HunterPosterBhv poster)
        {
            TrackPoster(poster, StringTable.PosterDisabledEvent());
        }

        public static void OnHunterPosterDestroyed(HunterPosterBhv poster)
        {
            TrackPoster(poster, StringTable.PosterDestroyedEvent());
        }

        public static bool TryGetPosterSelectable(out Selectable selectable)
        {
            selectable = null;
            HunterPosterBhv poster = trackedPoster;
            if (poster == null || !poster.gameObject.activeInHierarchy)
            {
                return false;
            }

            selectable = ReadField<Selectable>(PosterSelectableField, poster, StringTable.PosterSelectableFieldName());
            // Returns false for an unusable selectable, but still hands that selectable out
            // through the out parameter.
            return IsUsable(selectable);
        }

        public static bool IsWithinHunterPoster(GameObject target)
        {
            if (target == null)
            {
                return false;
            }

            // Searches the target and its ancestors, including inactive ones, for a poster
            // component.
            HunterPosterBhv poster = target.GetComponentInParent<HunterPosterBhv>(true);
            return poster != null && IsSameOrChild(target, poster.gameObject);
        }

        public static void OnHireWidgetShown(HunterHireScreenWidgetBhv widget)
        {
            // The session starts before the null check, so a missing widget still resets the
            // problem flag and is reported under id 0.
            BeginScreen(widget);
            if (widget == null)
            {
                ReportProblem(StringTable.MissingHireWidgetMessage());
                return;
            }

            KingdomAccessibility.InventoryNavigator.ClearLeftSlot();
            GameObject cardPanel = ReadField<GameObject>(CardPanelField, widget, StringTable.CardPanelFieldName());
            if (cardPanel == null)
            {
                return;
            }

            // activeSelf of the card panel chooses between the card layout and the buttons-only
            // layout, for both speech and focus.
            bool hasCards = cardPanel.activeSelf;
            string speech = BuildDialogSpeech(widget, hasCards);
            if (!string.IsNullOrWhiteSpace(speech))
            {
                ModLog.LogNotice(StringTable.DialogSpeechLogPrefix() + TextSanitizer.ForLog(speech));
                ScreenReaderService.Say(speech);
            }

            // Speech happens for every input device. Navigation is rewired only when the keyboard
            // is active.
            if (!IsKeyboardActive())
            {
                ModLog.LogNotice(StringTable.KeyboardInactiveMessage());
                return;
            }

            ApplyInitialFocus(widget, hasCards);
        }

        public static void ResetScreenState()
        {
            activeWidgetId = 0;
            problemAnnounced = false;
            KingdomAccessibility.InventoryNavigator.FocusInventoryWithNavigation();
        }

        public static void FocusHireCard(HunterHireScreenWidgetBhv widget, int cardIndex)
        {
            if (widget == null || !IsKeyboardActive())
            {
                return;
            }

            List<GameObject> cards = GetCardObjects(widget);
            // The index must fall within the card list. The same index is then used as a party
            // roster position by GetPartyMemberName.
            if (cardIndex < 0 || cardIndex >= cards.Count)
            {
                ReportProblem(string.Format(StringTable.CardIndexOutOfRangeFormat(), cardIndex, cards.Count));
                return;
            }

            Button primaryButton;
            Button secondaryButton;
            if (!TryGetDialogButtons(widget, out primaryButton, out secondaryButton))
            {
                return;
            }

            Button cardButton = GetInteractableButton(cards[cardIndex]);
            if (cardButton == null)
            {
                ReportProblem(string.Format(StringTable.CardButtonMissingFormat(), cardIndex));
                return;
            }

            // Pointing the dialog buttons' Up at this card makes Up return to the card just
            // focused rather than to the first one.
            LinkButtons(primaryButton, secondaryButton, cardButton);
            string name = GetPartyMemberName(cardIndex);
            if (!string.IsNullOrWhiteSpace(name))
            {
                ModLog.LogNotice(string.Format(StringTable.CardFocusLogFormat(), cardIndex, name));
                ScreenReaderService.Say(name);
            }
        }

        public static string DescribeHunterCard(GameObject target)
        {
            if (target == null)
            {
                return string.Empty;
            }

            if (IsWithinHunterPoster(target))
            {
                return Localize(StringTable.HireTitleKey());
            }

            HunterHireScreenWidgetBhv widget = target.GetComponentInParent<HunterHireScreenWidgetBhv>(true);
            if (widget == null)
            {
                return string.Empty;
            }

            List<GameObject> cards = GetCardObjects(widget);
            for (int i = 0; i < cards.Count; i++)
            {
                GameObject card = cards[i];
                if (card != null && IsSameOrChild(target, card))
                {
                    return GetPartyMemberName(i);
                }
            }

            return string.Empty;
        }

        private static void ApplyInitialFocus(HunterHireScreenWidgetBhv widget, bool hasCards)
        {
            // Without Unity's current event system no selection can be set, so this is reported
            // and focus is left alone.
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                ReportProblem(StringTable.Text590());
                return;
            }

            Button primaryButton;
            Button secondaryButton;
            if (!TryGetDialogButtons(widget, out primaryButton, out secondaryButton))
            {
                return;
            }

            // Stays null when there are no cards; LinkButtons then makes Up on each dialog button
            // go to the other button.
            Button firstCardButton = null;
            if (hasCards)
            {
                List<GameObject> cards = GetCardObjects(widget);
                List<Button> cardButtons = new List<Button>();
                for (int i = 0; i < cards.Count; i++)
                {
                    Button cardButton = GetInteractableButton(cards[i]);
                    if (cardButton != null)
                    {
                        cardButtons.Add(cardButton);
                    }
                }

                if (cardButtons.Count == 0)
                {
                    ReportProblem(StringTable.NoCardButtonsMessage());
                    return;
                }

                firstCardButton = cardButtons[0];
                // Every usable card gets explicit navigation whose Down targets the primary
                // button. The card's other directions keep whatever values its navigation struct
                // already held.
                for (int i = 0; i < cardButtons.Count; i++)
                {
                    Navigation navigation = cardButtons[i].navigation;
                    navigation.mode = Navigation.Mode.Explicit;
                    navigation.selectOnDown = primaryButton;
                    cardButtons[i].navigation = navigation;
                }
            }

            LinkButtons(primaryButton, secondaryButton, firstCardButton);
            // With cards, focus lands on the first usable card; otherwise it lands on the primary
            // button.
            GameObject focusTarget = hasCards ? firstCardButton.gameObject : primaryButton.gameObject;
            ModLog.LogNotice(string.Format(StringTable.InitialFocusLogFormat(), hasCards, GetPath(focusTarget.transform)));
            eventSystem.SetSelectedGameObject(focusTarget);
        }

        private static void LinkButtons(Button primaryButton, Button secondaryButton, Button cardButton)
        {
            // Navigation is a struct, so each copy is edited and assigned back; without the
            // assignment the edit would be lost. Left, Right and Down on each button go to the
            // other button. Up goes to the card when one is given, or else to the other button as
            // well.
            Navigation primaryNavigation = primaryButton.navigation;
            primaryNavigation.mode = Navigation.Mode.Explicit;
            primaryNavigation.selectOnLeft = secondaryButton;
            primaryNavigation.selectOnRight = secondaryButton;
            primaryNavigation.selectOnUp = cardButton ?? secondaryButton;
            primaryNavigation.selectOnDown = secondaryButton;
            primaryButton.navigation = primaryNavigation;

            Navigation secondaryNavigation = secondaryButton.navigation;
            secondaryNavigation.mode = Navigation.Mode.Explicit;
            secondaryNavigation.selectOnLeft = primaryButton;
            secondaryNavigation.selectOnRight = primaryButton;
            secondaryNavigation.selectOnUp = cardButton ?? primaryButton;
            secondaryNavigation.selectOnDown = primaryButton;
            secondaryButton.navigation = secondaryNavigation;
        }

        private static string BuildDialogSpeech(HunterHireScreenWidgetBhv widget, bool hasCards)
        {
            string title = Localize(StringTable.HireTitleKey());
            // The description comes from the widget's data context. A blank description is
            // reported, but speech is still built from the remaining parts.
            DataContextBhv dataContext = ReadField<DataContextBhv>(DataContextField, widget, StringTable.CachedText231());
            string description = dataContext == null ? string.Empty : dataContext.GetStringValue(StringTable.DescriptionValueKey());
            // The select-hero prompt is included only when cards are shown.
            string prompt = hasCards ? Localize(StringTable.SelectHeroKey()) : string.Empty;
            if (string.IsNullOrWhiteSpace(description))
            {
                ReportProblem(StringTable.MissingDescriptionMessage());
            }

            return SpeechTextBuilder.BuildCharacterSpeech(title, description, prompt);
        }

        private static bool TryGetDialogButtons(HunterHireScreenWidgetBhv widget, out Button primaryButton, out Button secondaryButton)
        {
            primaryButton = null;
            secondaryButton = null;
            // The button held in this field is skipped while scanning. If the field cannot be
            // read, no scan happens and the method fails.
            Button excludedButton = ReadField<Button>(ExcludedButtonField, widget, StringTable.ExcludedButtonFieldName());
            if (excludedButton == null)
            {
                return false;
            }

            foreach (Button button in widget.GetComponentsInChildren<Button>(true))
            {
                if (button != null && button != excludedButton && IsUsable(button))
                {
                    // Buttons are told apart by the method name of a persistent onClick listener,
                    // not by their place in the hierarchy. If several match, the last one found in
                    // child order wins.
                    if (HasPersistentListener(button, StringTable.PrimaryButtonMethodName()))
                    {
                        primaryButton = button;
                    }
                    else if (HasPersistentListener(button, StringTable.SecondaryButtonMethodName()))
                    {
                        secondaryButton = button;
                    }
                }
            }

            if (primaryButton == null || secondaryButton == null)
            {
                ReportProblem(string.Format(StringTable.MissingDialogButtonsFormat(), primaryButton != null, secondaryButton != null));
                return false;
            }

            return true;
        }

        private static bool HasPersistentListener(Button button, string methodName)
        {
            // Only persistent, serialized listeners are counted; listeners added at runtime with
            // AddListener are not visible here.
            int count = button.onClick.GetPersistentEventCount();
            for (int i = 0; i < count; i++)
            {
                if (string.Equals(button.onClick.GetPersistentMethodName(i), methodName, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        private static List<GameObject> GetCardObjects(HunterHireScreenWidgetBhv widget)
        {
            // Never returns null, so callers can index and iterate the result directly.
            return ReadField<List<GameObject>>(CardObjectsField, widget, StringTable.CardObjectsFieldName())
                ?? new List<GameObject>();
        }

        private static string GetPartyMemberName(int partyIndex)
        {
            GameTypeMgr gameTypeMgr;
            if (!Singleton<GameTypeMgr>.TryGetInstance(out gameTypeMgr))
            {
                ReportProblem(StringTable.MissingGameTypeMessage());
                return string.Empty;
            }

            // Party guids are indexed by card position. An index beyond the party size is reported
            // and yields an empty name.
            IReadOnlyList<uint> partyGuids = gameTypeMgr.RosterManager.GetActorGuids(RosterStatusType.PARTY);
            if (partyIndex < 0 || partyIndex >= partyGuids.Count)
            {
                ReportProblem(string.Format(StringTable.PartyIndexOutOfRangeFormat(), partyIndex, partyGuids.Count));
                return string.Empty;
            }

            Library<uint, ActorInstance> actorLibrary;
            if (!SingletonMonoBehaviour<Library<uint, ActorInstance>>.TryGetInstance(out actorLibrary))
            {
                ReportProblem(StringTable.MissingActorLibraryMessage());
                return string.Empty;
            }

            ActorInstance actor = actorLibrary.GetLibraryElement(partyGuids[partyIndex]);
            if (actor == null)
            {
                ReportProblem(string.Format(StringTable.MissingActorFormat(), partyGuids[partyIndex]));
                return string.Empty;
            }

            // Falls back to the actor's own name when the class name is blank. Either one is
            // passed through TextSanitizer.ForLog before being returned.
            string name = ActorDescription.GetClassName(actor);
            if (string.IsNullOrWhiteSpace(name))
            {
                name = actor.ActorName;
            }

            return TextSanitizer.ForLog(name);
        }

        private static void TrackPoster(HunterPosterBhv poster, string eventName)
        {
            if (poster == null)
            {
                ModLog.LogWarning2(StringTable.PosterMissingPrefix() + eventName + StringTable.PosterMissingSuffix());
                return;
            }

            trackedPoster = poster;
            Selectable selectable = ReadField<Selectable>(PosterSelectableField, poster, StringTable.PosterSelectableFieldName());
            bool active = poster.gameObject.activeInHierarchy;
            bool usable = IsUsable(selectable);
            ModLog.LogNotice(string.Format(StringTable.PosterStateLogFormat(), eventName, active, usable, GetPath(poster.transform)));
            KingdomAccessibility.InventoryNavigator.FocusInventoryItems();
        }

        private static string Localize(string key)
        {
            Assets.Code.Locale.Localization localization;
            // A missing Localization instance is reported as a problem and yields an empty string.
            if (!Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out localization))
            {
                ReportProblem(StringTable.MissingLocalizationPrefix() + key);
                return string.Empty;
            }

            return localization.GetString(key, true);
        }

        private static bool IsKeyboardActive()
        {
            return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                && InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.Keyboard;
        }

        private static Button GetInteractableButton(GameObject target)
        {
            Button button = target == null ? null : target.GetComponent<Button>();
            if (!IsUsable(button))
            {
                return null;
            }

            return button;
        }

        private static bool IsUsable(Selectable selectable)
        {
            // Usable means the selectable exists, its component is enabled, its object is active
            // in the hierarchy and it is interactable.
            return selectable != null
                && selectable.enabled
                && selectable.gameObject.activeInHierarchy
                && selectable.IsInteractable();
        }

        private static T ReadField<T>(FieldInfo field, object owner, string fieldName) where T : class
        {
            // All of these return null and count as a problem: a null field or owner, a null or
            // wrongly typed value, and a thrown exception. An exception is also logged in full.
            if (field == null || owner == null)
            {
                ReportProblem(StringTable.FieldMissingPrefix() + fieldName);
                return null;
            }

            try
            {
                T value = field.GetValue(owner) as T;
                if (value == null)
                {
                    ReportProblem(StringTable.FieldEmptyPrefix() + fieldName);
                }

                return value;
            }
            catch (Exception exception)
            {
                ModLog.LogError2(string.Format(StringTable.FieldReadFailedFormat(), fieldName, exception));
                ReportProblem(StringTable.FieldReadFailedPrefix() + fieldName);
                return null;
            }
        }

        private static void BeginScreen(HunterHireScreenWidgetBhv widget)
        {
            // The widget's Unity instance id marks the session and appears in every problem log
            // line.
            activeWidgetId = widget == null ? 0 : widget.GetInstanceID();
            problemAnnounced = false;
        }

        private static void ReportProblem(string message)
        {
            // Every problem is logged with the session id, but only the first one in a session is
            // spoken.
            ModLog.LogWarning2(string.Format(StringTable.ProblemLogFormat(), activeWidgetId, message));
            if (problemAnnounced)
            {
                return;
            }

            problemAnnounced = true;
            ScreenReaderService.Say(Loc.Get(StringTable.ProblemAnnouncementKey()));
        }

        private static bool IsSameOrChild(GameObject target, GameObject container)
        {
            return target == container || target.transform.IsChildOf(container.transform);
        }

        private static string GetPath(Transform transform)
        {
            if (transform == null)
            {
                // A null transform is logged as the fixed StringTable.CachedText289() text.
                return StringTable.CachedText289();
            }

            // Walks up to the root, prepending each parent name with the
            // StringTable.CachedText75() separator. Example: a Button under Dialog under Canvas
            // becomes Canvas, Dialog, Button joined by that separator.
            string path = transform.name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + StringTable.CachedText75() + path;
            }

            return path;
        }
    }
}
