/*
 * Checks CorePlugin's start and shutdown through the shared plugin fixture. At feature start the
 * ready message is the only speech, every class with a HarmonyPatch attribute has applied patches,
 * and more than twenty input actions are enabled. The private shutdown and initialize methods are
 * invoked by reflection to check that shutdown removes all patches and disables all actions, and
 * that starting again restores the same count. A second test checks that a scene load relatches
 * SessionGuard and sets Loc's language from UiLanguageResolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dd2Accessibility.Localization;
using Diagnostics;
using HarmonyLib;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace Dd2Accessibility.Tests
{
    [Collection("Plugin")]
    public sealed class StartJobTests
    {
        private readonly PluginFixture _fixture;

        public StartJobTests(PluginFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void FeaturesStartBehindTheCheckAndShutdownUndoesThem()
        {
            Assert.Equal(new[] { Loc.Get("aebase.ready") }, _fixture.SpokenAtFeatureStart);
            Type[] patchClasses = typeof(CorePlugin).Assembly.GetTypes()
                .Where(type => type.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
                .ToArray();
            Assert.NotEmpty(patchClasses);
            // Except leaves only the patch classes that are missing from the applied set, so an
            // empty result means each of them has at least one patch registered.
            Assert.Empty(patchClasses.Except(AppliedPatchClasses()));
            int enabledHotkeys = EnabledHotkeys();
            Assert.True(enabledHotkeys > 20);

            Invoke("ShutdownProtectedFeatures");
            try
            {
                Assert.Empty(AppliedPatchClasses());
                Assert.Equal(0, EnabledHotkeys());
            }
            finally
            {
                // Restarting in finally keeps later tests in the shared collection running with
                // patches and hotkeys, even when an assertion above fails.
                Invoke("InitializeProtectedFeatures");
                ScreenReader.Clear();
            }

            Assert.Equal(enabledHotkeys, EnabledHotkeys());
        }

        [Fact]
        public void SceneLoadRelatchesTheSessionGuardAndSetsTheLanguage()
        {
            FieldInfo latched = typeof(SessionGuard).GetField("_latched", BindingFlags.Static | BindingFlags.NonPublic);
            FieldInfo language = typeof(Loc).GetField("_language", BindingFlags.Static | BindingFlags.NonPublic);
            SessionGuard.Unlatch();
            // Both fields are cleared first, so the asserts can pass only if the scene load
            // handler writes them again.
            language.SetValue(null, null);

            SceneManager.RaiseSceneLoaded("Town");

            Assert.True((bool)latched.GetValue(null));
            Assert.Equal(UiLanguageResolver.Resolve(), language.GetValue(null));
        }

        private void Invoke(string method)
        {
            typeof(CorePlugin).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_fixture.Plugin, null);
        }

        private static HashSet<Type> AppliedPatchClasses()
        {
            HashSet<Type> applied = new HashSet<Type>();
            foreach (MethodBase target in Harmony.GetAllPatchedMethods())
            {
                HarmonyLib.Patches info = Harmony.GetPatchInfo(target);
                foreach (Patch patch in info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers))
                {
                    // Walking out through the declaring types also counts each enclosing class, so
                    // an outer class counts as applied when one of its nested patch classes is.
                    for (Type type = patch.PatchMethod.DeclaringType; type != null; type = type.DeclaringType)
                    {
                        applied.Add(type);
                    }
                }
            }

            return applied;
        }

        private static int EnabledHotkeys()
        {
            FieldInfo all = typeof(InputAction).GetField("All", BindingFlags.Static | BindingFlags.NonPublic);
            // Reads InputAction's private static All list and counts the actions that are
            // currently enabled.
            return ((List<InputAction>)all.GetValue(null)).Count(action => action.enabled);
        }
    }
}
