/*
 * Speaks the player's three currency amounts while a store is open and one of its screens is on
 * top of the screen stack. TryAnnounceInventoryCurrency reads two private fields by reflection:
 * first the inventory widget's currency container, then that container's data context. It pulls
 * three string values from the data context and pairs each with a localized label. The return
 * value tells the caller whether the request was handled. It is false only when no store is open
 * or another screen is on top; past that gate it returns true even on failure, after speaking a
 * generic message.
 */
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Data;
using Assets.Code.Locale;
using App.Text;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using System;
using System.Reflection;
using UnityEngine;
using HarmonyLib;

namespace AccessibilityAnnouncements
{
    internal static class InventoryCurrencyAnnouncer
    {
        /// <summary>
        /// Both fields are resolved once, when the class is first used. A field that cannot be
        /// found stays null and is checked before use, so a missing field produces a spoken warning
        /// rather than an exception.
        /// </summary>
        private static readonly FieldInfo InventoryCurrencyField = AccessTools.Field(typeof(InventoryUiBhv), StringTable.Text3578());
        private static readonly FieldInfo CurrencyDataContextField = AccessTools.Field(typeof(CurrencyContainerBhv), StringTable.CachedText231());

        /// <summary>
        /// False lets the caller route the request elsewhere. True means the request was consumed,
        /// whether the amounts or a failure message were spoken.
        /// </summary>
        public static bool TryAnnounceInventoryCurrency()
        {
            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance())
            {
                return false;
            }

            CommonUiBhv common = SingletonMonoBehaviour<CommonUiBhv>.Instance;
            if (!common.IsAnyStoreActive)
            {
                return false;
            }

            UiScreenBhv inventoryInstance = common.GetActiveInventoryInstance(true);
            // This check runs before the null test on inventoryInstance. A null inventory can
            // therefore still pass here when the store, hospital or inn screen is top-most, and it
            // then reaches the warning below instead of returning false.
            if (!IsStoreInventoryTopMost(common, inventoryInstance))
            {
                return false;
            }

            if (inventoryInstance == null || InventoryCurrencyField == null || CurrencyDataContextField == null)
            {
                Warn(StringTable.Text3560());
                return true;
            }

            InventoryUiBhv inventory = inventoryInstance.GetWidget<InventoryUiBhv>();
            if (inventory == null)
            {
                Warn(StringTable.Text3561());
                return true;
            }

            try
            {
                // Both reflection reads are inside the try, so a GetValue exception is logged and
                // spoken as the generic failure instead of propagating. A container of the wrong
                // type or a null container becomes null data through the as casts and ends in the
                // data == null warning.
                object? currencyValue = InventoryCurrencyField.GetValue(inventory);
                CurrencyContainerBhv? currency = currencyValue as CurrencyContainerBhv;
                object? dataValue = currency == null ? null : CurrencyDataContextField.GetValue(currency);
                DataContextBhv? data = dataValue as DataContextBhv;

                if (data == null)
                {
                    Warn(StringTable.Text3562());
                    return true;
                }

                string? coins = data.GetStringValue(StringTable.Text3563());
                string? runes = data.GetStringValue(StringTable.Text3564());
                string? pips = data.GetStringValue(StringTable.Text3565());

                // All three amounts must be present; a partial announcement is never spoken.
                if (string.IsNullOrWhiteSpace(coins) || string.IsNullOrWhiteSpace(runes) || string.IsNullOrWhiteSpace(pips))
                {
                    Warn(StringTable.Text3566());
                    return true;
                }

                string coinLabel = GetLocalized(StringTable.Text3567());
                string runeLabel = GetLocalized(StringTable.Text3568());
                string pipLabel = GetLocalized(StringTable.Text3569());

                if (string.IsNullOrWhiteSpace(coinLabel) ||
                    string.IsNullOrWhiteSpace(runeLabel) || string.IsNullOrWhiteSpace(pipLabel))
                {
                    Warn(StringTable.Text3570());
                    return true;
                }

                // Each label is passed just before its value, in coin, rune, pip order, so the
                // template's arguments alternate label, value.
                string text = Loc.Get(StringTable.Text3571(), coinLabel, coins, runeLabel, runes, pipLabel, pips);

                // The log gets only the raw amounts, not the localized labels.
                ModLog.LogLabeled(StringTable.Text1504(), StringTable.Text3572() + coins + StringTable.Text3573() + runes + StringTable.Text3574() + pips);
                ScreenReaderService.Say(text);
                return true;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.Text3575(), ex));
                ScreenReaderService.Say(Loc.Get(StringTable.Text3576()));
                return true;
            }
        }

        /// <summary>
        /// Compares the GameObject of the top-most stack entry with each candidate screen in turn.
        /// The candidates are the inventory, the active store, the hospital (only while the
        /// hospital store is flagged active) and the inn store found by PeekScreen. The first match
        /// returns true. A missing stack or an empty top entry returns false.
        /// </summary>
        private static bool IsStoreInventoryTopMost(CommonUiBhv common, UiScreenBhv? inventory)
        {
            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance())
            {
                return false;
            }

            ScreenStackBhv stack = SingletonMonoBehaviour<ScreenStackBhv>.Instance;
            ScreenStackBhv.ScreenOrderItem top = stack.GetTopMostScreenInstance();
            GameObject? topScreen = top?.m_screenObj;
            if (topScreen == null)
            {
                return false;
            }

            if (inventory != null && topScreen == inventory.gameObject)
            {
                return true;
            }

            UiScreenBhv? store = common.GetActiveStoreInstance();
            if (store != null && topScreen == store.gameObject)
            {
                return true;
            }

            if (common.IsHospitalStoreActive)
            {
                UiScreenBhv? hospital = common.GetActiveHospitalInstance();
                if (hospital != null && topScreen == hospital.gameObject)
                {
                    return true;
                }
            }

            InnStoreUiBhv? innStore = stack.PeekScreen<InnStoreUiBhv>();
            return innStore != null && topScreen == innStore.gameObject;
        }

        private static string GetLocalized(string id)
        {
            // The trim order matters. Example: "Name :" stays "Name :" after the first Trim,
            // becomes "Name " after TrimEnd removes the ASCII or full-width colon, and becomes
            // "Name" after the final Trim.
            return TextSanitizer.ForLog(Singleton<Assets.Code.Locale.Localization>.Instance.GetString(id, true)).Trim().TrimEnd(':', '：').Trim();
        }

        /// <summary>
        /// Every failure path speaks the same generic message, and so does the catch block, so the
        /// user always hears one fixed text. Which step failed is recorded only in the log.
        /// </summary>
        private static void Warn(string reason)
        {
            ModLog.LogWarning2(StringTable.Text3577() + reason + StringTable.CachedText128());
            ScreenReaderService.Say(Loc.Get(StringTable.Text3576()));
        }
    }
}
