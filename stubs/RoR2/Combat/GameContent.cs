// Stand-in for the game's own content loaded by resource path (LegacyResourcesAPI): plain C#, no
// game here. Each asset is built in code at its first load: the base survivor body (CommandoBody),
// an enemy body for the host (LemurianBody), the monster master, CommandoGrenadeProjectile with its
// ghost, the SurvivorPod, the Standard crosshair and the standard deferred shader.
using EntityStates;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static partial class LegacyResourcesAPI
    {
        static partial void RegisterGameContent()
        {
            Register("Prefabs/CharacterBodies/CommandoBody", () => MakeBody("CommandoBody", "mdlCommandoDualies", TeamIndex.Player, 110f, 1f, typeof(SpawnTeleporterState)));
            // In this stub LemurianBody gets 500 base max health (150 per level). RoR2's Lemurian
            // has far less.
            Register("Prefabs/CharacterBodies/LemurianBody", () => MakeBody("LemurianBody", "mdlLemurian", TeamIndex.Monster, 500f, 0f, typeof(GenericCharacterMain)));
            Register("Prefabs/CharacterMasters/CommandoMonsterMaster", MakeMonsterMaster);
            Register("Prefabs/Projectiles/CommandoGrenadeProjectile", MakeGrenade);
            Register("Prefabs/NetworkedObjects/SurvivorPod", () => MakePrefab("SurvivorPod", typeof(NetworkIdentity)));
            Register("Prefabs/Crosshair/StandardCrosshair", () => MakePrefab("StandardCrosshair", typeof(RectTransform)));
            Register("Shaders/Deferred/HGStandard", () => Shader.Register("Hopoo Games/Deferred/Standard"));
        }

        /// <summary>An object out of the scene (a prefab) with the components, added in order.</summary>
        private static GameObject MakePrefab(string name, params System.Type[] components)
        {
            var go = new GameObject(name);
            Engine.MakePrefab(go);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        private static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            var child = new GameObject(name).transform;
            child.SetParent(parent, false);
            child.localPosition = localPosition;
            return child;
        }

        /// <summary>A survivor-style body: capsule 1.82 high (its centre is the body's position),
        /// motor, input bank, team, health, a model under ModelBase whose capsule HurtBox is on the
        /// entityPrecise layer, four empty skill slots, "Body" and "Weapon" state machines, and death
        /// through the Body machine.</summary>
        private static GameObject MakeBody(string name, string modelName, TeamIndex team, float maxHealth, float regen, System.Type initialState)
        {
            const float height = 1.82f, radius = 0.5f;
            var go = MakePrefab(name, typeof(NetworkIdentity), typeof(CharacterBody), typeof(HealthComponent), typeof(TeamComponent),
                typeof(CharacterMotor), typeof(CharacterDirection), typeof(InputBankTest), typeof(ModelLocator), typeof(CameraTargetParams),
                typeof(CharacterDeathBehavior), typeof(SetStateOnHurt), typeof(SkillLocator));
            go.layer = LayerIndex.body.intVal;
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.radius = radius;
            capsule.height = height;

            var modelBase = Child(go.transform, "ModelBase", Vector3.down * (height * 0.5f));
            var model = Child(modelBase, modelName, Vector3.zero);
            var group = model.gameObject.AddComponent<HurtBoxGroup>();
            var hurtBoxObject = Child(model, "HurtBox", Vector3.up * (height * 0.5f)).gameObject;
            hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;
            var hurtCapsule = hurtBoxObject.AddComponent<CapsuleCollider>();
            hurtCapsule.radius = radius;
            hurtCapsule.height = height;
            var hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = go.GetComponent<HealthComponent>();
            hurtBox.hurtBoxGroup = group;
            hurtBox.isBullseye = true;
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;

            var body = go.GetComponent<CharacterBody>();
            body.baseNameToken = name.Replace("Body", "").ToUpperInvariant() + "_BODY_NAME";
            body.aimOriginTransform = Child(go.transform, "AimOrigin", Vector3.up * 0.5f);
            body.mainHurtBox = hurtBox;
            body.baseMaxHealth = maxHealth;
            body.levelMaxHealth = maxHealth * 0.3f;
            body.baseRegen = regen;
            body.levelRegen = regen * 0.2f;
            go.GetComponent<TeamComponent>().teamIndex = team;
            go.GetComponent<ModelLocator>().modelTransform = model;
            go.GetComponent<ModelLocator>().modelBaseTransform = modelBase;
            go.GetComponent<CharacterDirection>().targetTransform = modelBase;

            var bodyMachine = go.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.initialStateType = new SerializableEntityStateType(initialState);
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weaponMachine = go.AddComponent<EntityStateMachine>();
            weaponMachine.customName = "Weapon";
            weaponMachine.initialStateType = new SerializableEntityStateType(typeof(Idle));
            weaponMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            go.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weaponMachine };
            var death = go.GetComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.idleStateMachine = new[] { weaponMachine };
            go.GetComponent<SetStateOnHurt>().idleStateMachine = new[] { weaponMachine };

            var skills = go.GetComponent<SkillLocator>();
            skills.primary = go.AddComponent<GenericSkill>();
            skills.secondary = go.AddComponent<GenericSkill>();
            skills.utility = go.AddComponent<GenericSkill>();
            skills.special = go.AddComponent<GenericSkill>();
            return go;
        }

        /// <summary>A monster master for the base body, with its AI (and no skill drivers).</summary>
        private static GameObject MakeMonsterMaster()
        {
            var go = MakePrefab("CommandoMonsterMaster", typeof(NetworkIdentity), typeof(CharacterMaster), typeof(BaseAI));
            var master = go.GetComponent<CharacterMaster>();
            master.bodyPrefab = Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            master.teamIndex = TeamIndex.Monster;
            return go;
        }

        /// <summary>A grenade that flies forward under gravity; its ghost is the visible part.</summary>
        private static GameObject MakeGrenade()
        {
            var ghost = MakePrefab("CommandoGrenadeGhost", typeof(ProjectileGhostController));
            var go = MakePrefab("CommandoGrenadeProjectile", typeof(NetworkIdentity), typeof(Rigidbody), typeof(SphereCollider), typeof(TeamFilter),
                typeof(ProjectileController), typeof(ProjectileNetworkTransform), typeof(ProjectileSimple), typeof(ProjectileDamage));
            go.layer = LayerIndex.projectile.intVal;
            go.GetComponent<SphereCollider>().radius = 0.5f;
            var controller = go.GetComponent<ProjectileController>();
            controller.ghostPrefab = ghost;
            controller.startSound = "Play_commando_M2_grenade_throw";
            var simple = go.GetComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = 45f;
            simple.lifetime = 5f;
            return go;
        }
    }
}
