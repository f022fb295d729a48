/*
 * Wraps each call into EasySettings behind methods marked with the no-inlining, no-optimization
 * options, and reports through enabled whether the EasySettings plugin is recorded in the
 * chainloader. Callers read enabled first, then use the events and the mod tab methods only when
 * it is true.
 */
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.Events;

namespace Galmenix.AppearanceOffsets.SoftDependencies
{
    /// <summary>
    /// Wrapper around EasySettings, like CodeYapper: it reports whether that plugin is loaded and
    /// keeps every call into EasySettings inside methods this class controls.
    /// </summary>
    public static class EasySettingsCompatibility
    {
        /// <summary>
        /// Without inlining, a reference to EasySettings stays inside these small method bodies, so
        /// the JIT resolves that assembly only when one of them is actually called.
        /// </summary>
        private const MethodImplOptions SoftDepend =
            MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization;

        public const string modGUID = "EasySettings";

        private static bool? _enabled;

        public static bool enabled
        {
            get
            {
                // The check runs once and is cached. If enabled is first read before EasySettings
                // is loaded, false is kept for good, and the warning is logged only that one time.
                if(_enabled == null)
                {
                    _enabled = BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(modGUID);

                    if(!_enabled.Value)
                    {
                        Mod.Log.LogWarning($"Soft dependency {modGUID} was not found.");
                    }
                }

                return _enabled.Value;
            }
        }

        public static UnityEvent OnInitialized
        {
            [MethodImpl(SoftDepend)]
            get => EasySettings.Settings.OnInitialized;
        }

        public static UnityEvent OnApplySettings
        {
            [MethodImpl(SoftDepend)]
            get => EasySettings.Settings.OnApplySettings;
        }

        [MethodImpl(SoftDepend)]
        public static void AddHeader(string label)
        {
            EasySettings.Settings.ModTab.AddHeader(label);
        }

        [MethodImpl(SoftDepend)]
        public static void AddToggle(string label, ConfigEntry<bool> entry)
        {
            EasySettings.Settings.ModTab.AddToggle(label, entry);
        }

        [MethodImpl(SoftDepend)]
        public static void AddKeyButton(string label, ConfigEntry<KeyCode> entry)
        {
            EasySettings.Settings.ModTab.AddKeyButton(label, entry);
        }
    }
}
