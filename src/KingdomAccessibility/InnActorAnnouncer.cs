/*
 * Turns a UI object inside an inn panel into spoken text about the actor in that slot.
 * DescribeActorAt finds the panel actor and its panel. A nonzero guid is looked up as a real
 * actor, described by a label built from name and class plus a location taken from its travel
 * state. An empty slot instead takes its class from the selected inn's siege defense. Failures go
 * through ReportFailure, which logs, speaks a generic message and yields an empty string, so
 * callers get empty text both when nothing applies and when something failed.
 */
using System;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Inn;
using Assets.Code.Kingdom;
using Assets.Code.Kingdom.UI;
using Assets.Code.Library;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using UnityEngine;
using GameLocalization = Assets.Code.Locale.Localization;

namespace KingdomAccessibility;

/// <summary>
///     Describes the actor shown in an inn panel slot, with its travel status.
/// </summary>
internal static class InnActorAnnouncer
{
    public static string DescribeActorAt(GameObject target)
    {
        if (target == null)
        {
            return string.Empty;
        }

        // Both lookups include inactive objects, so the activeInHierarchy checks below are what
        // keep hidden panels silent; a null or hidden panel returns empty without any report.
        KingdomInnPanelActorBhv panelActor = target.GetComponentInParent<KingdomInnPanelActorBhv>(true);
        ScreenKingdomMapInnPanel panel = panelActor == null ? null : panelActor.GetComponentInParent<ScreenKingdomMapInnPanel>(true);
        if (panelActor == null || panel == null || !panelActor.gameObject.activeInHierarchy || !panel.gameObject.activeInHierarchy)
        {
            return string.Empty;
        }

        // A nonzero guid names a real actor; zero falls through to describing the slot from the
        // inn's siege defense.
        if (panelActor.ActorGuid != 0u)
        {
            return DescribeActor(panelActor.ActorGuid);
        }

        return DescribeSiegeSlot(panelActor, panel);
    }

    private static string DescribeActor(uint actorGuid)
    {
        if (!SingletonMonoBehaviour<Library<uint, ActorInstance>>.TryGetInstance(out Library<uint, ActorInstance> library))
        {
            return ReportFailure(StringTable.rp(), actorGuid);
        }

        ActorInstance actor = library.GetLibraryElement(actorGuid);
        if (actor == null)
        {
            return ReportFailure(StringTable.rQ(), actorGuid);
        }

        string label = GetActorLabel(actor);
        if (string.IsNullOrWhiteSpace(label))
        {
            return ReportFailure(StringTable.yU(), actorGuid);
        }

        // A false result has already been reported inside TryGetActorLocation, so only the empty
        // string is returned here.
        if (!TryGetActorLocation(actor, out string location))
        {
            return string.Empty;
        }

        // An empty location, as for a travelling actor with no transfer inn found, yields the
        // wrapped label alone; otherwise the wrapped label and the location are combined.
        if (string.IsNullOrWhiteSpace(location))
        {
            return Loc.Get(StringTable.YV(), new object[] { label });
        }

        return Loc.Get(StringTable.RV(), new object[] { Loc.Get(StringTable.YV(), new object[] { label }), location });
    }

    private static string DescribeSiegeSlot(KingdomInnPanelActorBhv panelActor, ScreenKingdomMapInnPanel panel)
    {
        KingdomSiegeDefenseDefinition siegeDefense = panel.SelectedCell?.InnInstance?.GetKingdomSiegeDefense();
        int slot = panelActor.GetSlot();
        // The siege definition must list exactly four class ids and the slot must index one of
        // them; for slot 2 the class id at index 2 is read.
        if (siegeDefense == null || siegeDefense.ActorClassIds == null || siegeDefense.ActorClassIds.Count != 4 || slot < 0 || slot >= siegeDefense.ActorClassIds.Count)
        {
            return ReportFailure(StringTable.yu(), panelActor.ActorGuid);
        }

        string className = TextSanitizer.ForLog(ActorDescription.GetClassName(siegeDefense.ActorClassIds[slot]));
        if (!string.IsNullOrWhiteSpace(className))
        {
            return Loc.Get(StringTable.YV(), new object[] { className });
        }

        return ReportFailure(StringTable.yV(), panelActor.ActorGuid);
    }

    private static string GetActorLabel(ActorInstance actor)
    {
        string name = TextSanitizer.ForLog(actor.ActorName);
        string className = TextSanitizer.ForLog(ActorDescription.GetClassName(actor));
        // With no name the class name stands alone, and if that is empty too DescribeActor reports
        // it. A name equal to the class name, ignoring case, is spoken once instead of twice.
        if (string.IsNullOrWhiteSpace(name))
        {
            return className;
        }

        if (string.IsNullOrWhiteSpace(className) || string.Equals(name, className, StringComparison.OrdinalIgnoreCase))
        {
            return name;
        }

        return Loc.Get(StringTable.RV(), new object[] { name, className });
    }

    private static bool TryGetActorLocation(ActorInstance actor, out string location)
    {
        location = string.Empty;
        if (!SingletonMonoBehaviour<KingdomBhv>.HasInstance(false) || !Singleton<GameLocalization>.TryGetInstance(out GameLocalization localization))
        {
            ReportFailure(StringTable.yv(), actor.ActorGuid);
            return false;
        }

        // Travel distance is rounded to the nearest whole number, so 0.4 counts as zero and uses
        // the zero-distance text formatted with an empty argument, while 0.6 goes on to the
        // transfer inn lookup.
        if (Mathf.RoundToInt(actor.GetClampedStatValue(ActorStatType.KINGDOM_ACTOR_TRAVEL_DISTANCE)) == 0)
        {
            location = TextSanitizer.ForLog(string.Format(localization.GetString(StringTable.yW(), true), string.Empty));
            return true;
        }

        InnInstance transferInn = null;
        if (SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomMapManager.TryGetTransferInnInstanceForActor(actor.ActorGuid, ref transferInn) && transferInn != null)
        {
            location = TextSanitizer.ForLog(string.Format(localization.GetString(StringTable.xq(), true), transferInn.Name));
            return true;
        }

        // A travelling actor without a transfer inn still succeeds, leaving location empty.
        return true;
    }

    private static string ReportFailure(string reason, uint actorGuid)
    {
        // Logs the reason together with the guid, speaks the shared failure message, and returns
        // empty so callers can return its result directly.
        ModLog.LogWarning2(string.Format(StringTable.yw(), reason, actorGuid));
        ScreenReaderService.Say(Loc.Get(StringTable.Yt()));
        return string.Empty;
    }
}
