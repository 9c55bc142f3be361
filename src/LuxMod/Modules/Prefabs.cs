/*
 * Builds survivor prefabs by cloning the game's Commando body and master and rewiring the clones.
 * CreateBodyPrefab copies the stats from BodyInfo onto the clone's CharacterBody, then SetupModel
 * swaps in the mod's model with a single hurtbox. ClearEntityStateMachines has to run before the
 * Add methods, because it empties the arrays on NetworkStateMachine and CharacterDeathBehavior
 * that those methods append to, and running it later would drop the machines already added.
 * SetupCharacterModel fills the model's renderer infos by child name, and CreateBlankMasterPrefab
 * clones an AI master with its skill drivers stripped.
 */
using EntityStates;
using LuxMod.Modules.Characters;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LuxMod.Modules
{
    public static class Prefabs
    {
        // The game's base survivor body; every new body starts as a clone of it.
        private const string BodyToClone = "CommandoBody";

        public static GameObject CreateBodyPrefab(GameObject modelPrefab, BodyInfo bodyInfo)
        {
            GameObject baseBody = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/" + BodyToClone);
            // Passing true registers the body clone for networking, unlike the model and display
            // clones below, which pass false.
            GameObject newBody = PrefabAPI.InstantiateClone(baseBody, bodyInfo.bodyName, true);

            CharacterBody body = newBody.GetComponent<CharacterBody>();
            body.baseNameToken = bodyInfo.bodyNameToken;
            body.subtitleNameToken = bodyInfo.subtitleNameToken;
            body.portraitIcon = bodyInfo.characterPortrait;
            body.bodyColor = bodyInfo.bodyColor;
            body._defaultCrosshairPrefab = bodyInfo.crosshair;
            body.preferredPodPrefab = bodyInfo.podPrefab;

            // Per level: 30% of the base health, 20% of the base regen and damage.
            body.baseMaxHealth = bodyInfo.maxHealth;
            // With maxHealth 110 this gives 33 extra health per level, and a damage of 12 gives
            // 2.4 extra damage per level.
            body.levelMaxHealth = bodyInfo.maxHealth * 0.3f;
            body.baseRegen = bodyInfo.healthRegen;
            body.levelRegen = bodyInfo.healthRegen * 0.2f;
            body.baseArmor = bodyInfo.armor;
            body.baseDamage = bodyInfo.damage;
            body.levelDamage = bodyInfo.damage * 0.2f;
            body.baseMoveSpeed = bodyInfo.moveSpeed;
            body.baseJumpCount = bodyInfo.jumpCount;

            SetupModel(newBody, modelPrefab);
            return newBody;
        }

        // Swaps the cloned body's model for ours and gives it a hurtbox.
        private static void SetupModel(GameObject bodyPrefab, GameObject modelPrefab)
        {
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            Transform modelBase = modelLocator.modelBaseTransform;
            // DestroyImmediate removes the old model at once; Unity's Destroy would only take
            // effect at the end of the frame, leaving both models under modelBase in the meantime.
            UnityEngine.Object.DestroyImmediate(modelLocator.modelTransform.gameObject);

            GameObject model = PrefabAPI.InstantiateClone(modelPrefab, modelPrefab.name, false);
            // Passing false keeps the model's local position and rotation as they are in the
            // prefab, now taken relative to modelBase.
            model.transform.SetParent(modelBase, false);
            modelLocator.modelTransform = model.transform;

            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            HealthComponent healthComponent = bodyPrefab.GetComponent<HealthComponent>();
            HurtBoxGroup hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
            // The model must carry a ChildLocator with a child named MainHurtbox, and nothing here
            // handles the case where it is missing.
            HurtBox mainHurtBox = childLocator.FindChild("MainHurtbox").gameObject.AddComponent<HurtBox>();
            mainHurtBox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            mainHurtBox.healthComponent = healthComponent;
            mainHurtBox.isBullseye = true;
            mainHurtBox.hurtBoxGroup = hurtBoxGroup;
            // This box is the group's only hurtbox, so the group, the health component and the
            // body all point at the same object.
            hurtBoxGroup.hurtBoxes = new HurtBox[] { mainHurtBox };
            hurtBoxGroup.mainHurtBox = mainHurtBox;
            bodyPrefab.GetComponent<CharacterBody>().mainHurtBox = mainHurtBox;
        }

        public static GameObject CreateDisplayPrefab(GameObject displayModelPrefab, string displayName)
        {
            return PrefabAPI.InstantiateClone(displayModelPrefab, displayName, false);
        }

        // Each renderer info's child becomes one of the model's base renderer infos, in order.
        public static CharacterModel SetupCharacterModel(GameObject model, CharacterBody body, CustomRendererInfo[] customInfos)
        {
            // An existing CharacterModel is reused, so its other settings from the model prefab
            // are kept.
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            if (!characterModel)
            {
                characterModel = model.AddComponent<CharacterModel>();
            }
            characterModel.body = body;

            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();
            foreach (CustomRendererInfo info in customInfos)
            {
                // A missing renderer is logged and skipped, so baseRendererInfos can end up
                // shorter than customInfos, and the later entries move up in index.
                Renderer renderer = childLocator.FindChildComponent<Renderer>(info.childName);
                if (!renderer)
                {
                    Debug.LogError("No renderer on child " + info.childName + " of " + model.name);
                    continue;
                }
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = info.material,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                });
                // Setting sharedMaterial assigns the material without making a per-renderer copy.
                renderer.sharedMaterial = info.material;
            }
            characterModel.baseRendererInfos = rendererInfos.ToArray();
            return characterModel;
        }

        // Removes the cloned body's state machines and every reference to them.
        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
            {
                UnityEngine.Object.DestroyImmediate(machine);
            }

            NetworkStateMachine networkMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            // These arrays are set to empty rather than null because Append reads their Length.
            networkMachine.stateMachines = new EntityStateMachine[0];

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // This stays null until AddMainEntityStateMachine sets it.
            deathBehavior.deathStateMachine = null;
            deathBehavior.idleStateMachine = new EntityStateMachine[0];
        }

        // The main machine is the one the body dies through.
        public static EntityStateMachine AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            // Both flags are false, so the machine the body dies through is never on the hurt or
            // death idle lists.
            EntityStateMachine machine = AddEntityStateMachine(bodyPrefab, machineName, mainStateType, initialStateType, false, false);
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathStateMachine = machine;
            return machine;
        }

        // A machine without a state of its own idles. addToHurt and addToDeath put it among the
        // machines a stun or death sets idle.
        public static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType, bool addToHurt, bool addToDeath)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            machine.mainStateType = new SerializableEntityStateType(mainStateType ?? typeof(Idle));
            // For example, with mainStateType null and initialStateType null, both become Idle;
            // with a main state given and no initial state, the machine starts in the main state.
            machine.initialStateType = new SerializableEntityStateType(initialStateType ?? mainStateType ?? typeof(Idle));

            NetworkStateMachine networkMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            // Machines land in the network array in the order the Add calls are made.
            Append(ref networkMachine.stateMachines, machine);

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            // The hurt list is touched only when the body has a SetStateOnHurt, whereas adding to
            // the death list assumes a CharacterDeathBehavior is present.
            if (addToHurt && setStateOnHurt)
            {
                Append(ref setStateOnHurt.idleStateMachine, machine);
            }
            if (addToDeath)
            {
                Append(ref bodyPrefab.GetComponent<CharacterDeathBehavior>().idleStateMachine, machine);
            }
            return machine;
        }

        private static void Append(ref EntityStateMachine[] machines, EntityStateMachine machine)
        {
            // Array.Resize allocates a new array one element longer, copies the old entries over,
            // and writes the new array back through ref, so the component's field sees the result.
            Array.Resize(ref machines, machines.Length + 1);
            machines[machines.Length - 1] = machine;
        }

        // A master with a BaseAI and no skill drivers: the caller adds them in priority order.
        public static GameObject CreateBlankMasterPrefab(GameObject bodyPrefab, string masterName)
        {
            GameObject baseMaster = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster");
            // Passing true registers the master clone for networking, just as for bodies.
            GameObject master = PrefabAPI.InstantiateClone(baseMaster, masterName, true);
            master.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            foreach (AISkillDriver driver in master.GetComponents<AISkillDriver>())
            {
                UnityEngine.Object.DestroyImmediate(driver);
            }

            // The master is handed to Content.AddMasterPrefab here, so callers don't pass it on
            // again.
            Content.AddMasterPrefab(master);
            return master;
        }
    }
}
