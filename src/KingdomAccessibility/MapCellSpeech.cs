/*
 * Produces screen reader text for kingdom map cells and the actors placed on them. The entry
 * points read the KingdomBhv and Localization singletons, find the KingdomMapCellBase for a
 * coordinate, and feed ordered fragment lists to KingdomMapCellSpeechContent.Build. TryBuild
 * collects identity, stagecoach and type-specific fragments into a short list and a detailed-only
 * list, yielding a short text and a detailed text that begins with the short one. Failures are
 * logged, and the shared _isUnavailableAnnounced flag limits the generic unavailable message to
 * once until a cell description succeeds again.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Kingdom;
using Assets.Code.Kingdom.Presentation;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;

namespace KingdomAccessibility
{
    internal static class MapCellSpeech
    {
        /// <summary>
        /// Set when the unavailable message has been spoken and cleared only by a successful
        /// TryBuild, so repeated failures on consecutive cells stay silent after the first.
        /// </summary>
        private static bool _isUnavailableAnnounced;

        public static bool CanDescribeCell(GameObject gameObject)
        {
            return KingdomMapFocus.IsNavigableCellObject(gameObject);
        }

        public static string DescribeCellUnderObject(GameObject gameObject)
        {
            if (!CanDescribeCell(gameObject))
            {
                return string.Empty;
            }

            string speech;
            string detailedSpeech;
            // Only the short text is returned and the detailed text is discarded. A failed build
            // reports through MarkFallbackUnavailable instead of speaking an error each time.
            if (!TryBuild(gameObject.GetComponentInParent<KingdomMapCellBhv>(true), out speech, out detailedSpeech))
            {
                MarkFallbackUnavailable(StringTable.Text2539());
                return string.Empty;
            }

            return speech;
        }

        /// <summary>
        /// Returns true whenever the focused object is a navigable cell, even when the build fails,
        /// so callers treat that focus as handled. It speaks the detailed text, not the short one.
        /// </summary>
        public static bool DescribeSelectedCell()
        {
            GameObject focused = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            if (!CanDescribeCell(focused))
            {
                return false;
            }

            KingdomMapCellBhv cellBehaviour = focused.GetComponentInParent<KingdomMapCellBhv>(true);
            string shortSpeech;
            string detailedSpeech;
            if (!TryBuild(cellBehaviour, out shortSpeech, out detailedSpeech))
            {
                MarkFallbackUnavailable(StringTable.Text2540());
                return true;
            }

            ModLog.LogLabeled(
                StringTable.Text1504(),
                string.Format(StringTable.Text2541(), cellBehaviour.Coordinates, TextSanitizer.ForLog(detailedSpeech)));
            ScreenReaderService.Say(detailedSpeech);
            return true;
        }

        /// <summary>
        /// Yields only the cell's display name, with no type label, stagecoach or detail parts.
        /// readableText stays empty when the singletons, the map or the cell are missing.
        /// </summary>
        public static bool TryDescribeCell(Vector2Int cell, out string readableText)
        {
            readableText = string.Empty;
            if (!SingletonMonoBehaviour<KingdomBhv>.HasInstance(false) ||
                !Singleton<Localization>.HasInstance())
            {
                return false;
            }

            KingdomBhv kingdomBhv = SingletonMonoBehaviour<KingdomBhv>.Instance;
            KingdomMapManager mapManager = kingdomBhv.KingdomMapManager;
            KingdomMapCellBase mapCell = mapManager == null || mapManager.KingdomMap == null
                ? null
                : mapManager.KingdomMap.TryGetCell(cell);

            return TryGetCellDisplayName(kingdomBhv, mapCell, out readableText);
        }

        public static void AnnounceActorAtCell(uint actorGuid, Vector2Int cell)
        {
            string actorName;
            // A failed name lookup is reported as an error instead of falling back to a generic
            // line, which is what AnnounceActor does.
            if (!TryResolveActorDisplayName(actorGuid, out actorName) ||
                !SingletonMonoBehaviour<KingdomBhv>.HasInstance(false) ||
                !Singleton<Localization>.HasInstance())
            {
                AnnounceError(StringTable.Text2550());
                return;
            }

            KingdomBhv kingdomBhv = SingletonMonoBehaviour<KingdomBhv>.Instance;
            KingdomMapManager mapManager = kingdomBhv.KingdomMapManager;
            KingdomMapCellBase mapCell = mapManager == null || mapManager.KingdomMap == null
                ? null
                : mapManager.KingdomMap.TryGetCell(cell);

            // Only identity parts are gathered here, so the announcement names the actor and the
            // cell with its type label but none of the travel or detail fragments.
            List<string> parts = new List<string>();
            if (mapCell == null ||
                !TryAppendCellIdentityParts(kingdomBhv, mapCell, parts))
            {
                AnnounceError(StringTable.Text2551());
                return;
            }

            string cellSpeech = KingdomMapCellSpeechContent.Build(parts, GetString(StringTable.Text734()));
            string speech = Loc.Get(StringTable.Text2552(), actorName, cellSpeech);
            ModLog.LogNotice(
                string.Format(StringTable.Text2553(), actorGuid, cell) +
                StringTable.Text2554() + TextSanitizer.ForLog(speech) +
                StringTable.CachedText252());
            ScreenReaderService.Say(speech);
        }

        /// <summary>
        /// Always speaks one of two localized lines: one with the resolved name, or a separate line
        /// when the name cannot be resolved.
        /// </summary>
        public static void AnnounceActor(uint actorGuid)
        {
            string actorName;
            string speech = TryResolveActorDisplayName(actorGuid, out actorName)
                ? Loc.Get(StringTable.Text2556(), actorName)
                : Loc.Get(StringTable.Text2555());

            ModLog.LogNotice(
                string.Format(StringTable.Text2557(), actorGuid, TextSanitizer.ForLog(speech)));
            ScreenReaderService.Say(speech);
        }

        /// <summary>
        /// Each call logs the reason and speaks the same generic localized error, with no once-only
        /// guard.
        /// </summary>
        public static void AnnounceError(string reason)
        {
            ModLog.LogError2(StringTable.Text2558() + reason);
            ScreenReaderService.Say(Loc.Get(StringTable.Text2535()));
        }

        /// <summary>
        /// Always logs the reason, but speaks only on the first failure after the last successful
        /// build.
        /// </summary>
        private static void MarkFallbackUnavailable(string reason)
        {
            ModLog.LogError2(StringTable.Text2584() + reason);
            if (!_isUnavailableAnnounced)
            {
                _isUnavailableAnnounced = true;
                ScreenReaderService.Say(Loc.Get(StringTable.Text2585()));
            }
        }

        /// <summary>
        /// Fails for a zero guid or a missing actor library or actor. It also fails when both name
        /// and class are blank, because the combined text is then blank. The name and class rules
        /// match those used for actor headers.
        /// </summary>
        private static bool TryResolveActorDisplayName(uint actorGuid, out string speech)
        {
            speech = string.Empty;
            Library<uint, ActorInstance> actorLibrary;
            if (actorGuid == 0U ||
                !SingletonMonoBehaviour<Library<uint, ActorInstance>>.TryGetInstance(out actorLibrary))
            {
                return false;
            }

            ActorInstance actor = actorLibrary.GetLibraryElement(actorGuid);
            if (actor == null)
            {
                return false;
            }

            string actorName = TextSanitizer.ForLog(actor.ActorName);
            string className = TextSanitizer.ForLog(ActorDescription.GetClassName(actor));
            if (string.IsNullOrWhiteSpace(actorName))
            {
                speech = className;
            }
            else if (string.IsNullOrWhiteSpace(className) ||
                     string.Equals(actorName, className, StringComparison.OrdinalIgnoreCase))
            {
                speech = actorName;
            }
            else
            {
                speech = actorName + StringTable.CachedText133() + className;
            }

            return !string.IsNullOrWhiteSpace(speech);
        }

        private static bool TryBuild(
            KingdomMapCellBhv cellBehaviour,
            out string text,
            out string detailedText)
        {
            text = string.Empty;
            detailedText = string.Empty;

            // GetString and the other localization helpers read the Localization instance without
            // checking it, so its presence is confirmed here first.
            if (cellBehaviour == null || !SingletonMonoBehaviour<KingdomBhv>.HasInstance(false) || !Singleton<Localization>.HasInstance())
            {
                ModLog.LogError2(StringTable.Text2542());
                return false;
            }

            KingdomBhv kingdomBhv = SingletonMonoBehaviour<KingdomBhv>.Instance;
            KingdomMapManager mapManager = kingdomBhv.KingdomMapManager;
            if (mapManager == null || mapManager.KingdomMap == null)
            {
                ModLog.LogError2(StringTable.Text2543());
                return false;
            }

            KingdomMapCellBase mapCell = mapManager.KingdomMap.TryGetCell(cellBehaviour.Coordinates);
            if (mapCell == null)
            {
                ModLog.LogError2(
                    string.Format(StringTable.Text2544(), cellBehaviour.Coordinates));
                return false;
            }

            // The order of the appends sets the spoken order: identity first, then stagecoach
            // state, then type-specific details.
            List<string> speechParts = new List<string>();
            List<string> detailedOnlyParts = new List<string>();
            if (!TryAppendCellIdentityParts(kingdomBhv, mapCell, speechParts))
            {
                ModLog.LogError2(
                    string.Format(StringTable.Text2545(), cellBehaviour.Coordinates));
                return false;
            }

            AppendOperativeParts(kingdomBhv, mapManager, mapCell, speechParts);
            // A false result from the detail step fails the whole build, for example an inn with
            // missing data or a biome whose kill contract cannot be found.
            if (!AppendDetailParts(kingdomBhv, mapCell, speechParts, detailedOnlyParts))
            {
                return false;
            }

            // Prepending happens only after every append, so the detailed text repeats the full
            // short text first. For short parts A, B and detailed-only part C, the detailed list
            // becomes A, B, C, and Build removes any repeats across the two.
            detailedOnlyParts.InsertRange(0, speechParts);
            string separator = GetString(StringTable.Text734());
            text = KingdomMapCellSpeechContent.Build(speechParts, separator);
            detailedText = KingdomMapCellSpeechContent.Build(detailedOnlyParts, separator);

            // Blank results are possible even after identity parts were added, because Build drops
            // every part whose sanitized form is blank.
            if (string.IsNullOrWhiteSpace(text) || string.IsNullOrWhiteSpace(detailedText))
            {
                ModLog.LogError2(
                    string.Format(StringTable.Text2546(), cellBehaviour.Coordinates));
                return false;
            }

            _isUnavailableAnnounced = false;
            ModLog.LogNotice(
                string.Format(StringTable.Text2547(), cellBehaviour.Coordinates, mapCell.CellType) +
                StringTable.Text2548() +
                TextSanitizer.ForLog(text) +
                StringTable.Text2549() +
                TextSanitizer.ForLog(detailedText) +
                StringTable.CachedText252());
            return true;
        }
        /// <summary>
        /// Adds the display name and, for inns and biomes, a localized type label; a
        /// KingdomMapCellCamp, tested inside the inn-container branch, gets its own label. Boss
        /// cells get the name only. Any other cell type fails, which makes TryBuild and
        /// AnnounceActorAtCell fail too.
        /// </summary>
        private static bool TryAppendCellIdentityParts(
            KingdomBhv kingdomBhv,
            KingdomMapCellBase mapCell,
            ICollection<string> speechParts)
        {
            string displayName;
            if (!TryGetCellDisplayName(kingdomBhv, mapCell, out displayName))
            {
                return false;
            }

            speechParts.Add(displayName);

            KingdomMapCellInnContainer innCell = mapCell as KingdomMapCellInnContainer;
            if (innCell != null)
            {
                speechParts.Add(GetString(mapCell is KingdomMapCellCamp ? StringTable.Text2560() : StringTable.Text2559()));
                return true;
            }

            if (mapCell is KingdomMapCellBiome)
            {
                speechParts.Add(GetString(StringTable.Text2561()));
                return true;
            }

            return mapCell is KingdomMapCellBoss;
        }

        /// <summary>
        /// Resolves a name by cell type, checking inn containers before biomes and bosses. Inns use
        /// the sanitized inn name, biomes a key formatted from the biome type, and bosses a key
        /// built from the gang definition id.
        /// </summary>
        private static bool TryGetCellDisplayName(
            KingdomBhv kingdomBhv,
            KingdomMapCellBase mapCell,
            out string displayName)
        {
            displayName = string.Empty;
            if (kingdomBhv == null || mapCell == null)
            {
                return false;
            }

            KingdomMapCellInnContainer innCell = mapCell as KingdomMapCellInnContainer;
            if (innCell != null)
            {
                displayName = innCell.InnInstance == null ? string.Empty : TextSanitizer.ForLog(innCell.InnInstance.Name);
                return !string.IsNullOrWhiteSpace(displayName);
            }

            KingdomMapCellBiome biomeCell = mapCell as KingdomMapCellBiome;
            if (biomeCell != null)
            {
                if (biomeCell.HasBiomeType)
                {
                    displayName = GetString(string.Format(StringTable.Text2562(), biomeCell.BiomeType));
                }
                else if (biomeCell.IsBossBiome)
                {
                    displayName = GetString(StringTable.Text2563());
                }

                return !string.IsNullOrWhiteSpace(displayName);
            }

            KingdomMapCellBoss bossCell = mapCell as KingdomMapCellBoss;
            if (bossCell != null)
            {
                string gangDefinitionId = kingdomBhv.KingdomManager == null || kingdomBhv.KingdomManager.Gang == null
                    ? string.Empty
                    : kingdomBhv.KingdomManager.Gang.m_Id;
                // If the gang id is blank or its lookup yields a blank string, the generic boss
                // key is used instead.
                string boss = string.IsNullOrWhiteSpace(gangDefinitionId) ? string.Empty : TryGetString(StringTable.Text2564() + gangDefinitionId + StringTable.Text2565());
                displayName = string.IsNullOrWhiteSpace(boss) ? GetString(StringTable.Text2563()) : boss;
                return !string.IsNullOrWhiteSpace(displayName);
            }

            return false;
        }

        /// <summary>
        /// Adds stagecoach fragments; the current-stagecoach label can combine with the others.
        /// When the cell is the next stagecoach target, that label ends the method, so no travel
        /// label follows. While a transfer actor is selected, no travel label is added. Otherwise
        /// regular stagecoach travel is tested before fast travel, and at most one of the two
        /// labels is added.
        /// </summary>
        private static void AppendOperativeParts(
            KingdomBhv kingdomBhv,
            KingdomMapManager mapManager,
            KingdomMapCellBase mapCell,
            ICollection<string> parts)
        {
            if (mapManager.CurrentStageCoachCoordinates == mapCell.Coordinates)
            {
                parts.Add(GetString(StringTable.Text2566()));
            }

            if (mapManager.HasNextStageCoachCoordinates && mapManager.NextStageCoachCoordinates == mapCell.Coordinates)
            {
                parts.Add(Loc.Get(StringTable.Text2567()));
                return;
            }
            if (mapManager.GetHasSelectedTransferActor())
            {
                return;
            }
            else if (mapManager.AreCoordinatesValidForStagecoachTravel(mapCell.Coordinates, true))
            {
                parts.Add(GetString(StringTable.Text2568()));
            }
            else if (mapManager.AreCoordinatesValidForStagecoachFastTravel(mapCell.Coordinates))
            {
                parts.Add(GetString(StringTable.Text2479()));
            }
        }
        /// <summary>
        /// Dispatches by cell type. Inn and biome checks can fail the build, boss cells add one
        /// detailed-only label, and any other type adds nothing and succeeds.
        /// </summary>
        private static bool AppendDetailParts(
            KingdomBhv kingdomBhv,
            KingdomMapCellBase mapCell,
            ICollection<string> speechParts,
            ICollection<string> detailedOnlyParts)
        {
            KingdomMapCellInnContainer innCell = mapCell as KingdomMapCellInnContainer;
            if (innCell != null)
            {
                return TryAppendInnParts(kingdomBhv, innCell, speechParts, detailedOnlyParts);
            }

            KingdomMapCellBiome biomeCell = mapCell as KingdomMapCellBiome;
            if (biomeCell != null)
            {
                return TryAppendBiomeParts(biomeCell, speechParts, detailedOnlyParts);
            }

            if (mapCell is KingdomMapCellBoss)
            {
                detailedOnlyParts.Add(GetString(StringTable.Text2569()));
            }

            return true;
        }

        private static bool TryAppendInnParts(
            KingdomBhv kingdomBhv,
            KingdomMapCellInnContainer innCell,
            ICollection<string> speechParts,
            ICollection<string> detailedOnlyParts)
        {
            // Missing inn data or a missing siege manager fails the build rather than giving a
            // partial description.
            if (innCell.InnInstance == null || kingdomBhv.KingdomSiegeManager == null)
            {
                ModLog.LogError2(
                    string.Format(StringTable.Text2570(), innCell.Coordinates));
                return false;
            }

            // Added only when the inn has the fast travel feature, picking between two labels by
            // whether it is currently a valid destination.
            if (innCell.InnInstance.GetIsInnFeatureEnabled(InnFeatureType.FAST_TRAVEL))
            {
                detailedOnlyParts.Add(GetString(innCell.InnInstance.GetIsValidFastTravelDestination()
                    ? StringTable.Text2572()
                    : StringTable.Text2571()));
            }

            // A siege adds a short label. The detailed text gets a further label plus the delay
            // filled into the one-argument format also used for treasure and contract durations.
            KingdomSiegeInstance siege = kingdomBhv.KingdomSiegeManager.TryGetSiege(innCell.Coordinates);
            if (siege != null)
            {
                speechParts.Add(GetString(StringTable.Text2573()));
                detailedOnlyParts.Add(GetString(StringTable.Text2574()));
                detailedOnlyParts.Add(Format(StringTable.Text2575(), siege.Delay));
            }

            KingdomMapCellBase currentCell = kingdomBhv.KingdomMapManager.GetCurrentMapCell();
            if (currentCell == null)
            {
                ModLog.LogError2(
                    string.Format(StringTable.Text2576(), innCell.Coordinates));
                return false;
            }

            // Treasure is reported only on cells other than the one GetCurrentMapCell returns,
            // which is why a missing current cell fails the build.
            if (innCell.TreasureInstance != null && currentCell.Coordinates != innCell.Coordinates)
            {
                speechParts.Add(GetString(StringTable.Text1019()));
                detailedOnlyParts.Add(Format(StringTable.Text2575(), innCell.TreasureInstance.DurationRemaining));
            }

            return true;
        }

        private static bool TryAppendBiomeParts(
            KingdomMapCellBiome biomeCell,
            ICollection<string> speechParts,
            ICollection<string> detailedOnlyParts)
        {
            if (biomeCell.HasBiomeType)
            {
                // The enum name of the biome type is lowercased into the key, so a value named ABC
                // contributes abc.
                detailedOnlyParts.Add(GetString(StringTable.Text2577() +
                                                biomeCell.BiomeType.ToString().ToLowerInvariant() +
                                                StringTable.Text2578()));
            }

            if (biomeCell.BiomeModifier != null)
            {
                // The short modifier name comes from TryGetString. If it is blank, Build drops it,
                // while the detailed description is still added.
                speechParts.Add(TryGetString(StringTable.Text2579() + biomeCell.BiomeModifier.m_Id));
                detailedOnlyParts.Add(BiomeDescription.GetBiomeModifierDescription(biomeCell.BiomeModifier));
            }

            if (biomeCell.BiomeUpgradeInstances != null && biomeCell.BiomeUpgradeInstances.Count > 0)
            {
                detailedOnlyParts.Add(BiomeDescription.GetBiomeUpgradesDescription(biomeCell.BiomeUpgradeInstances));
            }

            // Without a kill contract this returns true. With a contract but no GameTypeMgr it
            // returns false, since the contract cannot be looked up.
            if (!biomeCell.GetHasKillContract() || !Singleton<GameTypeMgr>.HasInstance())
            {
                return !biomeCell.GetHasKillContract();
            }

            BiomeKillContractInstance contract = Singleton<GameTypeMgr>.Instance.BiomeManager
                .GetBiomeKillContractInstance(biomeCell.BiomeKillContractGuid);
            // A contract guid that resolves to nothing, or to an instance without a definition,
            // fails the build.
            if (contract == null || contract.m_BiomeKillContractDefinition == null)
            {
                ModLog.LogError2(
                    string.Format(StringTable.Text2580(), biomeCell.BiomeKillContractGuid, biomeCell.Coordinates));
                return false;
            }

            speechParts.Add(GetString(StringTable.Text2581()));
            string contractId = contract.m_BiomeKillContractDefinition.m_Id;
            // The definition id is appended to two key prefixes, giving two detailed lines,
            // followed by the remaining duration.
            detailedOnlyParts.Add(GetString(StringTable.Text2582() + contractId));
            detailedOnlyParts.Add(GetString(StringTable.Text2583() + contractId));
            detailedOnlyParts.Add(Format(StringTable.Text2575(), contract.DurationRemaining));
            return true;
        }

        /// <summary>
        /// GetString, TryGetString and Format all read the Localization instance unchecked, so
        /// callers must have confirmed it exists. Each result passes through TextSanitizer.ForLog.
        /// GetString passes true and TryGetString passes false as the lookup's second argument.
        /// </summary>
        private static string GetString(string id)
        {
            return TextSanitizer.ForLog(Singleton<Localization>.Instance.GetString(id, true));
        }

        private static string TryGetString(string id)
        {
            return TextSanitizer.ForLog(Singleton<Localization>.Instance.TryGetString(id, false));
        }

        /// <summary>
        /// Looks the format string up by key and inserts a single argument, such as a remaining
        /// duration.
        /// </summary>
        private static string Format(string id, object argument)
        {
            return TextSanitizer.ForLog(string.Format(Singleton<Localization>.Instance.GetString(id, true), argument));
        }

    }
}
