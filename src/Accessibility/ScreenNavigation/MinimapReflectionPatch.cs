/*
 * Switches the driving-mode minimap among four states of a non-public nested enum on MinimapMgrBhv
 * by calling one of its methods through reflection. The method and the enum type are looked up
 * once in static initializers, and each state value is parsed from its name. TryReportMinimap maps
 * a command to one of those values, makes sure a minimap is showing, and invokes the method.
 * Failures are logged and reported as false.
 */
using System;
using System.Reflection;
using App.Text;
using Assets.Code.Map.Minimap;
using Assets.Code.UI.Managers;
using Assets.Code.Game;
using Assets.Code.Utils;
using Diagnostics;
using HarmonyLib;

namespace Accessibility.ScreenNavigation
{
    internal static class MinimapReflectionPatch
    {
        /// <summary>
        /// Null when the method is not found; InvokeStateChange then logs a warning and returns
        /// false.
        /// </summary>
        private static readonly MethodInfo stateChangeMethod = AccessTools.Method(typeof(MinimapMgrBhv), StringTable.aCE());
        /// <summary>
        /// Declared before the state fields because static field initializers run in text order,
        /// and ParseState reads this field.
        /// </summary>
        private static readonly Type stateType = typeof(MinimapMgrBhv).GetNestedType(StringTable.aCe(), BindingFlags.NonPublic);
        /// <summary>
        /// Each of these is null when stateType was not found.
        /// </summary>
        private static readonly object firstState = ParseState(StringTable.aCF());
        private static readonly object secondState = ParseState(StringTable.aCf());
        private static readonly object thirdState = ParseState(StringTable.aCG());
        private static readonly object fourthState = ParseState(StringTable.aCg());

        public static bool TryReportMinimap(MinimapCommand command)
        {
            // Checked before the state lookup so that nothing is logged outside driving mode;
            // TryGetMinimap repeats the check and logs it.
            if (GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                return false;
            }

            // A command with no case gives null and is refused without logging.
            object obj = GetStateValue(command);
            if (obj == null)
            {
                return false;
            }

            ModLog.LogLabeled(command.ToString(), StringTable.aby());
            MinimapMgrBhv minimap;
            if (!TryGetMinimap(command, out minimap))
            {
                return false;
            }

            if (!InvokeStateChange(minimap, obj, command))
            {
                return false;
            }

            return true;
        }

        private static bool TryGetMinimap(MinimapCommand command, out MinimapMgrBhv minimap)
        {
            minimap = null;
            if (GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                LogSkipped(command, StringTable.abZ());
                return false;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                LogSkipped(command, StringTable.abz());
                return false;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.Instance.IsMinimapActive)
            {
                LogSkipped(command, StringTable.aCA());
                return false;
            }

            // Searches the scene for a loaded instance instead of using a singleton accessor, then
            // checks below that it is active and showing.
            minimap = UnityEngine.Object.FindObjectOfType<MinimapMgrBhv>();
            if (minimap == null)
            {
                LogSkipped(command, StringTable.aCa());
                return false;
            }

            if (!minimap.gameObject.activeInHierarchy)
            {
                LogSkipped(command, StringTable.aCB());
                return false;
            }

            if (!minimap.IsShowing)
            {
                LogSkipped(command, StringTable.aCb());
                return false;
            }

            return true;
        }

        private static object GetStateValue(MinimapCommand command)
        {
            switch (command)
            {
                case MinimapCommand.First:
                    return firstState;
                case MinimapCommand.Second:
                    return secondState;
                case MinimapCommand.Third:
                    return thirdState;
                case MinimapCommand.Fourth:
                    return fourthState;
                default:
                    return null;
            }
        }

        private static bool InvokeStateChange(MinimapMgrBhv minimap, object state, MinimapCommand command)
        {
            if (stateChangeMethod == null || state == null)
            {
                ModLog.LogWarning2(StringTable.aCC());
                return false;
            }

            try
            {
                // The state is passed boxed as the nested enum type that was parsed, which is the
                // type the method's parameter expects.
                stateChangeMethod.Invoke(minimap, new object[1] { state });
                ModLog.LogLabeled(command.ToString(), StringTable.aCc());
                return true;
            }
            catch (TargetInvocationException ex)
            {
                // For TargetInvocationException the inner exception's message is preferred,
                // because it carries the error raised inside the invoked method.
                ModLog.LogWarning2(string.Format(StringTable.aCD(), command, ex.GetType().Name, ex.InnerException?.Message ?? ex.Message));
            }
            catch (global::System.Reflection.TargetException ex2)
            {
                ModLog.LogWarning2(string.Format(StringTable.aCD(), command, ex2.GetType().Name, ex2.Message));
            }
            catch (ArgumentException ex3)
            {
                ModLog.LogWarning2(string.Format(StringTable.aCD(), command, ex3.GetType().Name, ex3.Message));
            }
            catch (global::System.MemberAccessException ex4)
            {
                ModLog.LogWarning2(string.Format(StringTable.aCD(), command, ex4.GetType().Name, ex4.Message));
            }

            return false;
        }

        private static void LogSkipped(MinimapCommand command, string reason)
        {
            ModLog.LogNotice(string.Format(StringTable.aCd(), command, reason));
        }

        /// <summary>
        /// Returns null when the nested type was not found. Otherwise it uses the case-sensitive
        /// Enum.Parse overload.
        /// </summary>
        private static object ParseState(string name)
        {
            if (stateType == null)
            {
                return null;
            }

            return Enum.Parse(stateType, name);
        }
    }
}
