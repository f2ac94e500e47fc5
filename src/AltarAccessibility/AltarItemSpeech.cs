/*
 * Speaks an altar item's title and description, but only in the ALTAR_OF_HOPE game mode while the
 * given item sub-screen is active. AnnounceItem checks the mode, a private activity flag read by
 * reflection and the item library singleton, then looks up the id. It builds text from the title
 * plus ItemSkillSpeech's rendering of the description, logs it, and hands it to the screen reader.
 * A missing definition or blank text logs a warning and says nothing.
 */
namespace AltarAccessibility
{
    internal static class AltarItemSpeech
    {
        public static void AnnounceItem(global::Assets.Code.UI.Screens.AltarItemSubScreenBhv subScreen, string itemId)
        {
            // Each guard here returns without logging. The library check must pass before Instance
            // is touched below.
            if (subScreen == null || global::Assets.Code.Game.GameModeMgr.CurrentMode != global::Assets.Code.Game.GameModeType.ALTAR_OF_HOPE || !IsSubScreenActive(subScreen) || string.IsNullOrWhiteSpace(itemId) || !global::Assets.Code.Utils.SingletonMonoBehaviour<global::Assets.Code.Library.Library<string, global::Assets.Code.Item.ItemDefinition>>.HasInstance(false))
            {
                return;
            }

            global::Assets.Code.Item.ItemDefinition definition = global::Assets.Code.Utils.SingletonMonoBehaviour<global::Assets.Code.Library.Library<string, global::Assets.Code.Item.ItemDefinition>>.Instance.GetLibraryElement(itemId);
            if (definition == null)
            {
                // An id unknown to the library ends here, with the id in the warning.
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.CachedText248() + itemId);
                return;
            }

            string text = BuildItemText(definition);
            if (string.IsNullOrWhiteSpace(text))
            {
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.CachedText249() + itemId);
                return;
            }

            // A notice logs the id and the exact text before it is spoken.
            Diagnostics.ModLog.LogNotice(App.Text.StringTable.CachedText250() + itemId + App.Text.StringTable.CachedText251() + text + App.Text.StringTable.CachedText252());
            Dd2Accessibility.Services.ScreenReaderService.Say(text);
        }

        private static bool IsSubScreenActive(global::Assets.Code.UI.Screens.AltarItemSubScreenBhv subScreen)
        {
            // A handle that AccessTools could not resolve at type load is null, so the screen
            // counts as inactive and nothing is spoken.
            if (subScreen == null || SubScreenActiveField == null)
            {
                return false;
            }

            try
            {
                object value = SubScreenActiveField.GetValue(subScreen);
                // Any value other than a boxed true reads as inactive, including a non-bool value.
                return value is bool && (bool)value;
            }
            catch (System.Exception ex)
            {
                // Reflection failures are logged with the exception type and message, and the
                // screen is treated as inactive.
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.CachedText253() + ex.GetType().Name + App.Text.StringTable.CachedText229() + ex.Message);
                return false;
            }
        }

        private static string BuildItemText(global::Assets.Code.Item.ItemDefinition definition)
        {
            if (definition == null)
            {
                return string.Empty;
            }

            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            // The title is added first, so the joined text reads title, separator, description. A
            // blank title leaves only the description, with no leading separator.
            AddPart(parts, global::Assets.Code.Item.ItemDescription.GetTitle(definition, 0));

            string description = global::Assets.Code.Item.ItemDescription.GetDescription(definition, -1, false, 0, false, false, true, false, true, null);
            AddPart(parts, KingdomAccessibility.ItemSkillSpeech.GetItemSpeech(definition, description));
            return string.Join(App.Text.StringTable.CachedText84(), parts.ToArray());
        }

        private static void AddPart(System.Collections.Generic.List<string> parts, string value)
        {
            // Unlike the AddPart in AltarSpeechText, this one drops only blank text and keeps
            // repeated parts.
            string text = Dd2Accessibility.Text.TextSanitizer.ForLog(value);
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            parts.Add(text);
        }

        /// <summary>
        /// Resolved once, by name, when the type is initialized. A non-public field is found too,
        /// and a name that matches nothing leaves null.
        /// </summary>
        private static readonly System.Reflection.FieldInfo SubScreenActiveField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.Screens.AltarItemSubScreenBhv), App.Text.StringTable.CachedText254());
    }
}
