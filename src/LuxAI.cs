/*
 * Builds the computer-controlled master for a body prefab: a blank master is created, its aiming
 * is tuned, and five skill drivers are attached. The drivers are added in the order secondary,
 * utility, special, primary, then a skill-less chase. BaseAI tries them in that order and takes
 * the first whose distance, sight, health and readiness conditions hold, so the order of the
 * AddComponent calls sets each skill's priority.
 */
using LuxMod.Modules;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace LuxMod.Survivors.Lux
{
    public static class LuxAI
    {
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            // The master comes from a helper elsewhere in the mod; the GetComponent call below
            // expects it to carry a BaseAI, and setting fields on a missing one throws.
            var master = Modules.Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);

            BaseAI baseAI = master.GetComponent<BaseAI>();
            // A short damping time with a high turn-speed cap lets the aim settle quickly on a
            // moving enemy rather than lagging behind it.
            baseAI.aimVectorDampTime = 0.1f;
            baseAI.aimVectorMaxSpeed = 360f;

            // Highest priority: it is picked whenever the secondary is ready and the enemy is
            // within 50. Neither selection nor activation checks sight, but the button is pressed
            // only once the aim is confirmed on the enemy, so it can be used on targets behind
            // cover as long as the aim lines up.
            AISkillDriver desiredSingularity = master.AddComponent<AISkillDriver>();
            desiredSingularity.customName = "Use Secondary Lucent Singularity";
            desiredSingularity.skillSlot = SkillSlot.Secondary;
            desiredSingularity.requireSkillReady = true;
            desiredSingularity.minDistance = 0f;
            desiredSingularity.maxDistance = 50f;
            desiredSingularity.selectionRequiresTargetLoS = false;
            desiredSingularity.selectionRequiresOnGround = false;
            desiredSingularity.selectionRequiresAimTarget = false;
            // -1 leaves uncapped the number of times this driver may be chosen; the next three
            // skill drivers use the same value.
            desiredSingularity.maxTimesSelected = -1;
            desiredSingularity.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            desiredSingularity.activationRequiresTargetLoS = false;
            desiredSingularity.activationRequiresAimTargetLoS = false;
            desiredSingularity.activationRequiresAimConfirmation = true;
            desiredSingularity.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            desiredSingularity.moveInputScale = 1f;
            desiredSingularity.aimType = AISkillDriver.AimType.AtCurrentEnemy;
            desiredSingularity.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            AISkillDriver desiredShield = master.AddComponent<AISkillDriver>();
            desiredShield.customName = "Use Utility Prismatic Barrier";
            desiredShield.skillSlot = SkillSlot.Utility;
            desiredShield.requireSkillReady = true;
            desiredShield.minDistance = 0f;
            desiredShield.maxDistance = 40f;
            // Selected only while the character's own health fraction is at most 0.6. For example,
            // at 0.7 of full health this driver is skipped and the special is tried next. It also
            // needs the enemy in sight and within 40.
            desiredShield.maxUserHealthFraction = 0.6f;
            desiredShield.selectionRequiresTargetLoS = true;
            desiredShield.selectionRequiresOnGround = false;
            desiredShield.selectionRequiresAimTarget = false;
            desiredShield.maxTimesSelected = -1;
            desiredShield.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            desiredShield.activationRequiresTargetLoS = false;
            desiredShield.activationRequiresAimTargetLoS = false;
            desiredShield.activationRequiresAimConfirmation = false;
            desiredShield.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            desiredShield.moveInputScale = 1f;
            desiredShield.aimType = AISkillDriver.AimType.AtMoveTarget;
            desiredShield.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            // At 55 this has the widest range of the attack drivers, so an enemy between 50 and 55
            // away can draw only this attack. Stop movement keeps the character still while the
            // button is held.
            AISkillDriver desiredBeam = master.AddComponent<AISkillDriver>();
            desiredBeam.customName = "Use Special Final Spark";
            desiredBeam.skillSlot = SkillSlot.Special;
            desiredBeam.requireSkillReady = true;
            desiredBeam.minDistance = 0f;
            desiredBeam.maxDistance = 55f;
            desiredBeam.selectionRequiresTargetLoS = true;
            desiredBeam.selectionRequiresOnGround = false;
            desiredBeam.selectionRequiresAimTarget = false;
            desiredBeam.maxTimesSelected = -1;
            desiredBeam.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            desiredBeam.activationRequiresTargetLoS = false;
            desiredBeam.activationRequiresAimTargetLoS = false;
            desiredBeam.activationRequiresAimConfirmation = true;
            desiredBeam.movementType = AISkillDriver.MovementType.Stop;
            desiredBeam.moveInputScale = 1f;
            desiredBeam.aimType = AISkillDriver.AimType.AtCurrentEnemy;
            desiredBeam.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            AISkillDriver desiredProjectileBarrage = master.AddComponent<AISkillDriver>();
            desiredProjectileBarrage.customName = "Use Primary Light Binding";
            desiredProjectileBarrage.skillSlot = SkillSlot.Primary;
            desiredProjectileBarrage.requiredSkill = null;
            // Primary is picked even on cooldown and comes after the other skills, so it is the
            // default attack whenever none of them is ready and the enemy is within 50 and in sight.
            desiredProjectileBarrage.requireSkillReady = false;
            desiredProjectileBarrage.requireEquipmentReady = false;
            // Infinite bounds on both health fractions mean neither the user's nor the target's
            // health can exclude this driver.
            desiredProjectileBarrage.minUserHealthFraction = Mathf.NegativeInfinity;
            desiredProjectileBarrage.maxUserHealthFraction = Mathf.Infinity;
            desiredProjectileBarrage.minTargetHealthFraction = Mathf.NegativeInfinity;
            desiredProjectileBarrage.maxTargetHealthFraction = Mathf.Infinity;
            desiredProjectileBarrage.minDistance = 0f;
            desiredProjectileBarrage.maxDistance = 50f;
            desiredProjectileBarrage.selectionRequiresTargetLoS = true;
            desiredProjectileBarrage.selectionRequiresOnGround = false;
            desiredProjectileBarrage.selectionRequiresAimTarget = false;
            desiredProjectileBarrage.maxTimesSelected = -1;
            desiredProjectileBarrage.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            // Unlike the other attack drivers, activation also needs sight of the target, so the
            // primary is not held while the enemy is hidden even after this driver is chosen.
            desiredProjectileBarrage.activationRequiresTargetLoS = true;
            desiredProjectileBarrage.activationRequiresAimTargetLoS = false;
            desiredProjectileBarrage.activationRequiresAimConfirmation = false;
            desiredProjectileBarrage.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            desiredProjectileBarrage.moveInputScale = 1f;
            desiredProjectileBarrage.aimType = AISkillDriver.AimType.AtCurrentEnemy;
            desiredProjectileBarrage.ignoreNodeGraph = false;
            desiredProjectileBarrage.shouldSprint = false;
            desiredProjectileBarrage.shouldFireEquipment = false;
            desiredProjectileBarrage.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            desiredProjectileBarrage.driverUpdateTimerOverride = -1f;
            desiredProjectileBarrage.resetCurrentEnemyOnNextDriverSelection = false;
            desiredProjectileBarrage.noRepeat = false;
            desiredProjectileBarrage.nextHighPriorityOverride = null;

            // Fallback with no skill and no distance limit, so it matches at any range. When every
            // driver above is rejected, for example for an enemy 60 away and beyond all attack
            // ranges, the character runs toward it.
            AISkillDriver chaseDriver = master.AddComponent<AISkillDriver>();
            chaseDriver.customName = "Chase";
            chaseDriver.skillSlot = SkillSlot.None;
            chaseDriver.requireSkillReady = false;
            chaseDriver.minDistance = 0f;
            chaseDriver.maxDistance = Mathf.Infinity;
            chaseDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            chaseDriver.activationRequiresTargetLoS = false;
            chaseDriver.activationRequiresAimTargetLoS = false;
            chaseDriver.activationRequiresAimConfirmation = false;
            chaseDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            chaseDriver.moveInputScale = 1f;
            chaseDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            chaseDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
        }
    }
}
