using System.Collections;
using HarmonyLib;

namespace Galmenix.AppearanceOffsets
{
    /// <summary>
    /// Applied by harmony.PatchAll in Mod.Awake. Each PlayerVisual that starts gets its entry
    /// through GetPlayerData. A remote player is waited for, so that its first offsets are answered
    /// with the local ones; the local player's offsets are sent once its entry is loaded and it is
    /// in game.
    /// </summary>
    [HarmonyPatch(typeof(PlayerVisual), "Start")]
    internal static class PlayerVisualPatch
    {
        [HarmonyPostfix]
        private static void Postfix(PlayerVisual __instance)
        {
            if(__instance._player == Player._mainPlayer)
            {
                Mod.Instance.StartCoroutine(LoadThenSend(__instance));
            }
            else
            {
                Mod.Instance.waitForPing.Add(__instance._player);
                Mod.Instance.StartCoroutine(Mod.GetPlayerData(__instance));
            }
        }

        private static IEnumerator LoadThenSend(PlayerVisual pVisual)
        {
            yield return Mod.GetPlayerData(pVisual);
            yield return Mod.SendPlayerData(pVisual._player);
        }
    }
}
