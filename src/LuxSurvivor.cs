/*
 * Defines the Lux survivor on top of SurvivorBase: the overridden name, stat and renderer
 * properties feed the base setup, and InitializeCharacter then runs the Lux-specific steps in a
 * fixed order. Config is loaded before the base call because bodyInfo reads LuxConfig, and the
 * base call fills bodyPrefab, the model and displayPrefab that every later step edits. The Weapon,
 * Weapon2 and Weapon3 machines added during setup are the ones the skill definitions name as
 * activation machines. Skins are built from the model's ChildLocator and given to both the body
 * and the lobby display.
 */
using BepInEx.Configuration;
using RoR2;
using UnityEngine;
using LuxMod.Modules.Characters;
using LuxMod.Survivors.Lux.Components;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Linq;
using R2API;
using UnityEngine.AddressableAssets;
using RoR2.CharacterAI;
using RoR2.Skills;
using LuxMod.Modules;
using LuxMod.Survivors.Lux.SkillStates;
using UnityEngine.ResourceManagement.AsyncOperations;
using EntityStates;

namespace LuxMod.Survivors.Lux
{
    public class LuxSurvivor : SurvivorBase<LuxSurvivor>
    {
        /// <summary>
        /// Prefix for every language token the survivor registers; bodyInfo writes "LUX_LUX_NAME"
        /// and "LUX_LUX_SUBTITLE" as literals, so changing this constant alone would break those
        /// two lookups.
        /// </summary>
        public const string LUX_PREFIX = "LUX_LUX_";

        //used when building the character AssetBundle
        public override string assetBundleName => "luxassetbundle";

        //the name of the prefab your character's body will have
        public override string bodyName => "LuxBody";

        //name of the ai master
        public override string masterName => "LuxMonsterMaster";

        //the name of the prefab we will create for your character's model
        public override string modelPrefabName => "mdlLux";
        public override string displayPrefabName => "LuxDisplay";

        /// <summary>
        /// Handed to the base class as the survivor's token prefix; LuxTokens registers its keys
        /// under the same constant.
        /// </summary>
        public override string survivorTokenPrefix => LUX_PREFIX;

        /// <summary>
        /// Expression-bodied, so every read builds a new BodyInfo, reloads the portrait and
        /// crosshair and reads the current LuxConfig stat values; LuxConfig.Init must run before
        /// the first read.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            //name of your body prefab gameobject
            bodyName = bodyName,

            //names
            bodyNameToken = "LUX_LUX_NAME",
            subtitleNameToken = "LUX_LUX_SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texLuxIcon"),
            bodyColor = Color.white,
            sortPosition = 1f,

            crosshair = Modules.Asset.LoadCrosshair("Standard"),
            podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            //fixed stats
            maxHealth = LuxConfig.maxHealth.Value,
            healthRegen = LuxConfig.healthRegen.Value, 
            armor = LuxConfig.armor.Value,
            damage = LuxConfig.damage.Value,
            moveSpeed = LuxConfig.moveSpeed.Value,

            jumpCount = 1
        };

        public override CustomRendererInfo[] customRendererInfos
        {
            get
            {
                // A fresh array is built on each read; its two entries pair the Model and
                // StaffModel children with the same matLux material.
                return new CustomRendererInfo[] 
                {
                    new CustomRendererInfo
                    {
                        childName = "Model",
                        material = Modules.Materials.LoadMaterial(assetBundle, "matLux"),
                    },
                    new CustomRendererInfo
                    {
                        childName = "StaffModel",
                        material = Modules.Materials.LoadMaterial(assetBundle, "matLux"),
                    }
                };
            }
        }

        public override UnlockableDef characterUnlockableDef => null;

        public override ItemDisplaysBase itemDisplays => new LuxItemDisplays();

        //set in base classes
        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            // LuxConfig.Init comes first because bodyInfo, read during the base setup, and the
            // LuxStaticValues properties all pull from config.
            LuxConfig.Init();
            base.InitializeCharacter();
            // Tokens are built here, after config, because their text embeds the config-backed
            // coefficients as they stand at this moment.
            LuxStates.Init();
            LuxTokens.Init();
            LuxAssets.Init(assetBundle);
            LuxBuffs.Init(assetBundle);

            // Machines are rebuilt before skills so the Weapon, Weapon2 and Weapon3 names the
            // skill definitions point at exist on the body.
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();
            AdditionalBodySetup();

            AddHooks();
        }

        private void AdditionalBodySetup()
        {
            // Added to the body prefab, so every spawned Lux body carries a LuxSingularityTracker.
            bodyPrefab.AddComponent<LuxMod.Survivors.Lux.Components.LuxSingularityTracker>();

            // displayPrefab may be missing; the lobby voice component is only added when it
            // exists.
            if (displayPrefab)
            {
                displayPrefab.AddComponent<LuxMod.Survivors.Lux.Components.LuxLobbyVoice>();
            }

            var deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // Swaps the death state for LuxDeathState; a body prefab without
            // CharacterDeathBehavior gets no override and is left as it is.
            if (deathBehavior)
            {
                deathBehavior.deathState = new EntityStates.SerializableEntityStateType(typeof(LuxMod.Survivors.Lux.SkillStates.LuxDeathState));
            }
        }

        //these reference the entitystates in your character's statemachine
        public override void InitializeEntityStateMachines()
        {
            //clear existing state machines from your cloned body
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            //the main "Body" state machine has some special properties
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(LuxMain), typeof(EntityStates.SpawnTeleporterState));

            // Weapon hosts both Light Binding and Final Spark, so those two share one machine and
            // cannot run at once, while Weapon2 and Weapon3 let Lucent Singularity and Prismatic
            // Barrier run alongside them.
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon", null, null, true, true);
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2", null, null, true, true);
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon3", null, null, true, true);
        }



        //set up skills your character has
        public override void InitializeSkills()
        {
            //remove default skills
            Skills.ClearGenericSkills(bodyPrefab);

            //add passive skill
            AddPassiveSkill();

            //add primary skill
            AddPrimarySkills();

            //add secondary skill
            AddSecondarySkills();

            //add utility skill
            AddUtilitySkills();

            //add special skill
            AddSpecialSkills();
        }

        private void AddPassiveSkill()
        {
            // PassiveSkill carries display data only: name, description, keyword token and icon.
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = LUX_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = LUX_PREFIX + "PASSIVE_DESCRIPTION",
                keywordToken = LUX_PREFIX + "KEYWORD_ILLUMINATION",
                icon = assetBundle.LoadAsset<Sprite>("texLuxPassiveIcon"),
            };
            Components.LuxIllumination.Init();
        }

        private void AddPrimarySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);

            // Uses the positional SkillDefInfo constructor, unlike the other slots, and names the
            // Weapon machine; the keyword token added next links the Rooting keyword text that
            // LuxTokens defines.
            SkillDef primarySkillDef = Skills.CreateSkillDef(new SkillDefInfo
            (
                "LuxLightBinding",
                "LUX_LUX_PRIMARY_LIGHTBINDING_NAME",
                "LUX_LUX_PRIMARY_LIGHTBINDING_DESCRIPTION",
                assetBundle.LoadAsset<Sprite>("texLuxLightBindingIcon"),
                new EntityStates.SerializableEntityStateType(typeof(LightBinding)),
                "Weapon",
                false
            ));
            primarySkillDef.keywordTokens = new string[] { LUX_PREFIX + "KEYWORD_ROOT" };

            //add all of the skills defined earlier to the survivor
            Skills.AddPrimarySkills(bodyPrefab, primarySkillDef);
        }

        private void AddSecondarySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);

            // Built as LuxLucentSingularitySkillDef rather than a plain SkillDef and run on
            // Weapon2. mustKeyPress demands a fresh press for each activation, and the description
            // asks for a second activation to detonate; the cooldown is copied from config once,
            // here.
            var secondarySkillDef = Skills.CreateSkillDef<LuxLucentSingularitySkillDef>(new SkillDefInfo
            {
                skillName = "LuxLucentSingularity",
                skillNameToken = LUX_PREFIX + "SECONDARY_LUCENTSINGULARITY_NAME",
                skillDescriptionToken = LUX_PREFIX + "SECONDARY_LUCENTSINGULARITY_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texLuxLucentSingularityIcon"),

                activationState = new EntityStates.SerializableEntityStateType(typeof(LucentSingularity)),
                activationStateMachineName = "Weapon2",
                interruptPriority = EntityStates.InterruptPriority.Skill,

                baseRechargeInterval = LuxStaticValues.lucentSingularityCooldown,
                baseMaxStock = 1,

                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,

                dontAllowPastMaxStocks = false,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,

                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = true,
                forceSprintDuringState = false,
            });

            //add all of the skills defined earlier to the survivor
            Skills.AddSecondarySkills(bodyPrefab, secondarySkillDef);
        }

        private void AddUtilitySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);

            // Runs on Weapon3 with mustKeyPress false, so holding the key recasts as soon as a
            // stock is back, and with isCombatSkill false. The cooldown config value is copied
            // once, here.
            var utilitySkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "LuxPrismaticBarrier",
                skillNameToken = LUX_PREFIX + "UTILITY_PRISMATICBARRIER_NAME",
                skillDescriptionToken = LUX_PREFIX + "UTILITY_PRISMATICBARRIER_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texLuxPrismaticBarrierIcon"),

                activationState = new EntityStates.SerializableEntityStateType(typeof(PrismaticBarrier)),
                activationStateMachineName = "Weapon3",
                interruptPriority = EntityStates.InterruptPriority.Skill,

                baseRechargeInterval = LuxStaticValues.prismaticBarrierCooldown,
                baseMaxStock = 1,

                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,

                dontAllowPastMaxStocks = false,
                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = false,

                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false,
            });

            //add all of the skills defined earlier to the survivor
            Skills.AddUtilitySkills(bodyPrefab, utilitySkillDef);
        }

        private void AddSpecialSkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);

            // Shares the Weapon machine with Light Binding; its PrioritySkill interrupt priority
            // ranks above the Skill level given to the secondary and utility. Fields not set here
            // keep the SkillDefInfo defaults.
            SkillDef specialSkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "LuxFinalSpark",
                skillNameToken = LUX_PREFIX + "SPECIAL_FINALSPARK_NAME",
                skillDescriptionToken = LUX_PREFIX + "SPECIAL_FINALSPARK_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texLuxFinalSparkIcon"),

                activationState = new EntityStates.SerializableEntityStateType(typeof(FinalSpark)),
                activationStateMachineName = "Weapon",
                interruptPriority = EntityStates.InterruptPriority.PrioritySkill,

                baseMaxStock = 1,
                baseRechargeInterval = LuxStaticValues.finalSparkCooldown,

                isCombatSkill = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = true,

            });

            Skills.AddSpecialSkills(bodyPrefab, specialSkillDef);
        }

        public override void InitializeSkins()
        {
            ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
            ChildLocator childLocator = prefabCharacterModel.GetComponent<ChildLocator>();

            // Model and StaffModel are looked up by ChildLocator name; either can come back null,
            // and the AddSkins call below passes null in its place.
            SkinnedMeshRenderer mainRenderer = childLocator.FindChildComponent<SkinnedMeshRenderer>("Model");
            Transform staffTransform = childLocator.FindChild("StaffModel");

            // League skins are built from the body model, its main renderer and the display prefab
            // before the SkinDef list exists, and are appended to it by AddSkins below.
            System.Collections.Generic.List<Modules.LeagueSkins.BuiltLeagueSkin> leagueSkins = Modules.LeagueSkins.LeagueSkinBuilder.BuildAll(
                prefabCharacterModel.gameObject, mainRenderer, prefabCharacterModel, displayPrefab
            );

            //RendererInfos hold the Renderer, material, and some other properties
            CharacterModel.RendererInfo[] defaultRendererinfos = prefabCharacterModel.baseRendererInfos;

            System.Collections.Generic.List<SkinDef> skins = new System.Collections.Generic.List<SkinDef>();

            //this creates a SkinDef with all default fields
            SkinDef defaultSkin = Modules.Skins.CreateSkinDef("DEFAULT_SKIN",
                assetBundle.LoadAsset<Sprite>("texLuxIcon"),
                defaultRendererinfos,
                prefabCharacterModel.gameObject,
                null);

            // The default skin goes in first, so it holds index 0 and the league skins follow it.
            skins.Add(defaultSkin);

            // The two-object array is passed in Model, StaffModel order.
            Modules.LeagueSkins.LeagueSkinBuilder.AddSkins(skins, leagueSkins,
                prefabCharacterModel.gameObject, new UnityEngine.GameObject[] {
                    mainRenderer != null ? mainRenderer.gameObject : null,
                    staffTransform != null ? staffTransform.gameObject : null },
                prefabCharacterModel);

            // ToArray runs once per controller, so body and display get separate arrays in the
            // same order; a skin index picked in the lobby therefore names the same skin on the
            // body.
            skinController.skins = skins.ToArray();
            if (displayPrefab)
            {
                ModelSkinController displaySkinController = displayPrefab.GetComponent<ModelSkinController>();
                // Reuses an existing controller on the display prefab and only adds one when none
                // is there, so the prefab never ends up with two.
                if (!displaySkinController)
                {
                    displaySkinController = displayPrefab.AddComponent<ModelSkinController>();
                }
                displaySkinController.skins = skins.ToArray();
            }
        }

        public override void InitializeCharacterMaster()
        {
            // Builds the AI master under masterName, bound to this body prefab.
            LuxAI.Init(bodyPrefab, masterName);
        }

        private void AddHooks()
        {
            // LuxSkinRowScroll is set up through its static Init; nothing else is hooked from
            // here.
            Survivors.Lux.Components.LuxSkinRowScroll.Init();
        }
    }
}
