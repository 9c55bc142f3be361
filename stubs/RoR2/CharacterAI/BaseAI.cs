// Stand-in for RoR2's RoR2.CharacterAI.BaseAI and AISkillDriver: plain C#, no game here. Each fixed
// step the AI takes the nearest living body of another team as its enemy, picks the first driver (in
// component order) whose conditions hold, and drives its master's body through the input bank: aim,
// movement and the driver's skill button.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.CharacterAI
{
    public partial class AISkillDriver : MonoBehaviour
    {
        public enum TargetType { CurrentEnemy }

        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }

        public enum AimType { None, AtMoveTarget, AtCurrentEnemy, AtCurrentLeader, MoveDirection }

        public enum ButtonPressType { Hold, Abstain, TapContinuous }

        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public Skills.SkillDef requiredSkill;
        public bool requireSkillReady;
        /// <summary>
        /// Never checked in this stub; in the game, a driver with this set is skipped until the
        /// body's equipment is ready.
        /// </summary>
        public bool requireEquipmentReady;
        public float minUserHealthFraction = float.NegativeInfinity;
        public float maxUserHealthFraction = float.PositiveInfinity;
        public float minTargetHealthFraction = float.NegativeInfinity;
        public float maxTargetHealthFraction = float.PositiveInfinity;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS;
        public bool selectionRequiresOnGround;
        public bool selectionRequiresAimTarget;
        public int maxTimesSelected = -1;
        public TargetType moveTargetType;
        public bool activationRequiresTargetLoS;
        public bool activationRequiresAimTargetLoS;
        public bool activationRequiresAimConfirmation;
        public MovementType movementType = MovementType.ChaseMoveTarget;
        public float moveInputScale = 1f;
        public AimType aimType = AimType.AtMoveTarget;
        /// <summary>
        /// Never read in this stub. Movement always heads straight along the ground toward or away
        /// from the enemy, unlike the game's AI, which follows its node graph unless this is set.
        /// </summary>
        public bool ignoreNodeGraph;
        /// <summary>
        /// Never read here: the game's AI holds sprint while such a driver runs, but this stub
        /// leaves the sprint button untouched.
        /// </summary>
        public bool shouldSprint;
        /// <summary>
        /// Never read here, unlike the game, which fires the body's equipment while such a driver
        /// runs.
        /// </summary>
        public bool shouldFireEquipment;
        public ButtonPressType buttonPressType;
        /// <summary>
        /// Never read here: this stub picks a driver every fixed step, while the game picks again
        /// on a timer that this value overrides.
        /// </summary>
        public float driverUpdateTimerOverride = -1f;
        public bool resetCurrentEnemyOnNextDriverSelection;
        public bool noRepeat;
        public AISkillDriver nextHighPriorityOverride;

        [System.NonSerialized] internal int timesSelected;
    }

    public partial class BaseAI : MonoBehaviour
    {
        /// <summary>Aim within this cosine of the target direction counts as confirmed.</summary>
        private const float AimConfirmationDot = 0.98f;

        public float aimVectorDampTime = 0.2f;
        public float aimVectorMaxSpeed = 180f;

        [System.NonSerialized] public CharacterBody currentEnemy;
        [System.NonSerialized] private AISkillDriver currentSkillDriver;
        [System.NonSerialized] public string selectedSkilldriverName;

        [System.NonSerialized] private bool tapState;
        [System.NonSerialized] private float strafeSign = 1f;
        [System.NonSerialized] private float strafeTimer;

        private CharacterBody body => GetComponent<CharacterMaster>()?.GetBody();

        private void FixedUpdate()
        {
            var self = body;
            if (!self || !self.healthComponent || !self.healthComponent.alive) return;
            var bank = self.GetComponent<InputBankTest>();
            if (!bank) return;
            currentEnemy = FindEnemy(self);
            var previous = currentSkillDriver;
            currentSkillDriver = EvaluateDrivers(self);
            selectedSkilldriverName = currentSkillDriver ? currentSkillDriver.customName : null;
            if (currentSkillDriver && currentSkillDriver != previous) currentSkillDriver.timesSelected++;
            Drive(self, bank, currentSkillDriver);
        }

        /// <summary>The nearest living body on another team.</summary>
        private static CharacterBody FindEnemy(CharacterBody self)
        {
            CharacterBody best = null;
            float bestSqr = float.PositiveInfinity;
            TeamIndex team = self.teamComponent ? self.teamComponent.teamIndex : TeamIndex.None;
            foreach (var other in Engine.Find<CharacterBody>())
            {
                if (other == self || !other.healthComponent || !other.healthComponent.alive) continue;
                if (!other.teamComponent || other.teamComponent.teamIndex == team) continue;
                float sqr = (other.transform.position - self.transform.position).sqrMagnitude;
                if (sqr < bestSqr)
                {
                    best = other;
                    bestSqr = sqr;
                }
            }
            return best;
        }

        private AISkillDriver EvaluateDrivers(CharacterBody self)
        {
            var drivers = new List<AISkillDriver>();
            GetComponents(drivers);
            var preferred = currentSkillDriver ? currentSkillDriver.nextHighPriorityOverride : null;
            if (preferred && preferred.enabled && DriverHolds(self, preferred)) return preferred;
            foreach (var driver in drivers)
            {
                if (driver.enabled && DriverHolds(self, driver)) return driver;
            }
            return null;
        }

        private bool DriverHolds(CharacterBody self, AISkillDriver driver)
        {
            if (driver.noRepeat && driver == currentSkillDriver) return false;
            if (driver.maxTimesSelected >= 0 && driver.timesSelected >= driver.maxTimesSelected) return false;
            if (driver.skillSlot != SkillSlot.None)
            {
                var skill = self.skillLocator ? self.skillLocator.GetSkill(driver.skillSlot) : null;
                if (!skill) return false;
                if (driver.requireSkillReady && !skill.IsReady()) return false;
                if (driver.requiredSkill && skill.skillDef != driver.requiredSkill) return false;
            }
            float healthFraction = self.healthComponent.combinedHealthFraction;
            if (healthFraction < driver.minUserHealthFraction || healthFraction > driver.maxUserHealthFraction) return false;
            if (driver.selectionRequiresOnGround && !(self.characterMotor && self.characterMotor.isGrounded)) return false;
            var target = currentEnemy;
            if (!target) return false;
            float targetFraction = target.healthComponent.combinedHealthFraction;
            if (targetFraction < driver.minTargetHealthFraction || targetFraction > driver.maxTargetHealthFraction) return false;
            float distance = Vector3.Distance(self.transform.position, target.transform.position);
            if (distance < driver.minDistance || distance > driver.maxDistance) return false;
            return !driver.selectionRequiresTargetLoS || HasLoS(self, target);
        }

        /// <summary>No world geometry between the body's aim origin and the target's core.</summary>
        private static bool HasLoS(CharacterBody self, CharacterBody target)
        {
            var bank = self.GetComponent<InputBankTest>();
            Vector3 from = bank ? bank.aimOrigin : self.corePosition;
            Vector3 to = target.corePosition;
            return !Physics.Raycast(from, to - from, Vector3.Distance(from, to), LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
        }

        private void Drive(CharacterBody self, InputBankTest bank, AISkillDriver driver)
        {
            var target = currentEnemy;
            Vector3 move = Vector3.zero;
            bool press = false;
            if (driver && target)
            {
                Vector3 toTarget = target.transform.position - self.transform.position;
                Vector3 flat = Vector3.ProjectOnPlane(toTarget, Vector3.up).normalized;
                switch (driver.movementType)
                {
                    case AISkillDriver.MovementType.ChaseMoveTarget:
                        move = flat;
                        break;
                    case AISkillDriver.MovementType.FleeMoveTarget:
                        move = -flat;
                        break;
                    case AISkillDriver.MovementType.StrafeMovetarget:
                        strafeTimer -= Time.fixedDeltaTime;
                        if (strafeTimer <= 0f)
                        {
                            strafeTimer = 2f;
                            strafeSign = -strafeSign;
                        }
                        move = Vector3.Cross(flat, Vector3.up) * strafeSign;
                        break;
                }
                move *= driver.moveInputScale;

                Vector3 desiredAim = bank.aimDirection;
                if (driver.aimType == AISkillDriver.AimType.AtCurrentEnemy || driver.aimType == AISkillDriver.AimType.AtMoveTarget)
                {
                    desiredAim = target.corePosition - bank.aimOrigin;
                }
                else if (driver.aimType == AISkillDriver.AimType.MoveDirection && move != Vector3.zero)
                {
                    desiredAim = move;
                }
                Aim(bank, desiredAim);

                press = driver.skillSlot != SkillSlot.None;
                if (driver.activationRequiresTargetLoS && !HasLoS(self, target)) press = false;
                if (driver.activationRequiresAimConfirmation && Vector3.Dot(bank.aimDirection, (target.corePosition - bank.aimOrigin).normalized) < AimConfirmationDot) press = false;
                if (driver.buttonPressType == AISkillDriver.ButtonPressType.Abstain) press = false;
                else if (driver.buttonPressType == AISkillDriver.ButtonPressType.TapContinuous) press &= tapState = !tapState;
            }
            bank.moveVector = move;
            var slot = driver ? driver.skillSlot : SkillSlot.None;
            bank.skill1.PushState(press && slot == SkillSlot.Primary);
            bank.skill2.PushState(press && slot == SkillSlot.Secondary);
            bank.skill3.PushState(press && slot == SkillSlot.Utility);
            bank.skill4.PushState(press && slot == SkillSlot.Special);
        }

        /// <summary>Turns the aim toward desired, at most aimVectorMaxSpeed degrees a second, easing
        /// in over aimVectorDampTime.</summary>
        private void Aim(InputBankTest bank, Vector3 desired)
        {
            if (desired.sqrMagnitude < 1e-8f) return;
            Vector3 current = bank.aimDirection.sqrMagnitude > 1e-8f ? bank.aimDirection.normalized : desired.normalized;
            float angle = Vector3.Angle(current, desired);
            float step = Mathf.Min(aimVectorMaxSpeed * Time.fixedDeltaTime, aimVectorDampTime > 0f ? Mathf.Max(angle * Time.fixedDeltaTime / aimVectorDampTime, 1f) : angle);
            bank.aimDirection = Vector3.RotateTowards(current, desired.normalized, step * Mathf.Deg2Rad, 0f).normalized;
        }
    }
}
