// Stand-in for RoR2's teams: TeamIndex, TeamComponent (a body's team), TeamFilter (a projectile's
// team), TeamMask and FriendlyFireManager: plain C#, no game here. Friendly fire is off: hits on
// one's own team are refused.
using System;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Team indices from Neutral up to Count, set on bodies through TeamComponent and on
    /// projectiles through TeamFilter, and read back by GetObjectTeam. TeamMask keeps one bit per
    /// team and skips None or out-of-range indices. Direct and splash hits go ahead unless the
    /// victim has a team and it matches the attacker's team.
    /// </summary>
    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral = 0,
        Player,
        Monster,
        Count
    }

    public partial class TeamComponent : MonoBehaviour
    {
        [SerializeField] private TeamIndex _teamIndex = TeamIndex.None;

        public TeamIndex teamIndex
        {
            get => _teamIndex;
            set => _teamIndex = value;
        }

        /// <summary>The team of a body (TeamComponent) or projectile (TeamFilter), else None.</summary>
        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            if (!gameObject) return TeamIndex.None;
            var team = gameObject.GetComponent<TeamComponent>();
            if (team) return team.teamIndex;
            var filter = gameObject.GetComponent<TeamFilter>();
            return filter ? filter.teamIndex : TeamIndex.None;
        }
    }

    public partial class TeamFilter : MonoBehaviour
    {
        [SerializeField] private TeamIndex teamIndexInternal = TeamIndex.None;

        public TeamIndex teamIndex
        {
            get => teamIndexInternal;
            set => teamIndexInternal = value;
        }
    }

    [Serializable]
    public partial struct TeamMask
    {
        public byte a;

        public void AddTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0 && teamIndex < TeamIndex.Count) a |= (byte)(1 << (int)teamIndex);
        }

        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;

        /// <summary>Every team but the given one.</summary>
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            var mask = new TeamMask();
            for (var t = TeamIndex.Neutral; t < TeamIndex.Count; t++)
            {
                if (t != teamIndex) mask.AddTeam(t);
            }
            return mask;
        }
    }

    public static partial class FriendlyFireManager
    {
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex)
        {
            TeamIndex victimTeam = victim ? TeamComponent.GetObjectTeam(victim.gameObject) : TeamIndex.None;
            return victimTeam == TeamIndex.None || victimTeam != attackerTeamIndex;
        }

        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex) => ShouldDirectHitProceed(victim, attackerTeamIndex);
    }
}
