// Stand-in for Wesley's Moons' scripts, with only what this mod looks up: the LockMoons setting
// (WesleyScripts.ProtectionEnabled), the campaign moons (WesleyProgressionIntegration.AllLevels) and
// the tape player (LevelCassetteLoader), whose tape's end opens the route to the moon it names.
using System.Collections.Generic;
using LethalLevelLoader;
using UnityEngine;

namespace WesleyMoonScripts
{
    public static class WesleyScripts
    {
        /// <summary>The LockMoons setting: campaign moons stay locked until their tape is played. On by default.</summary>
        public static bool LockMoons = true;

        public static bool ProtectionEnabled() => LockMoons;
    }
}

namespace WesleyMoonScripts.ScriptableObjects
{
    /// <summary>One campaign moon: its scene, and whether it stays locked until its tape.</summary>
    public class WesleyProgressionIntegration : ScriptableObject
    {
        /// <summary>Every campaign moon; the host fills it.</summary>
        public static readonly List<WesleyProgressionIntegration> AllLevels = new();

        public string sceneName = "";
        public bool forceLock;
    }
}

namespace WesleyMoonScripts.Components
{
    /// <summary>A tape player whose tape unlocks a moon.</summary>
    public class LevelCassetteLoader : MonoBehaviour
    {
        /// <summary>The planet name of the moon the tape unlocks.</summary>
        public string unlockedLevelName = "";

        /// <summary>The tape has played to its end: the route to its moon opens.</summary>
        public void TapeEnded()
        {
            foreach (var level in PatchedContent.ExtendedLevels)
                if (level.SelectableLevel != null && level.SelectableLevel.PlanetName == unlockedLevelName)
                    level.IsRouteLocked = false;
        }
    }
}
