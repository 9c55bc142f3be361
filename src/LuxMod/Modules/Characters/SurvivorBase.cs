/*
 * Builds a survivor from its model in an asset bundle and registers it with the game. Initialize
 * loads the bundle into the shared assetBundle property and then runs InitializeCharacter. That
 * method builds the body prefab and its CharacterModel, fills a new item display rule set, makes
 * the lobby display when the bundle has one, and registers the body and a SurvivorDef through
 * Content. The subclass supplies every name and setting through the abstract properties, which
 * also hold the built prefabs. The other four Initialize methods are declared for the subclass and
 * are not called here.
 */
using RoR2;
using UnityEngine;

namespace LuxMod.Modules.Characters
{
    /// <summary>
    /// The shared survivor set-up: loads the survivor's asset bundle, builds its body, model and
    /// lobby display, and registers the body and the survivor. The survivor builds its state
    /// machines, skills, skins and master itself.
    /// </summary>
    public abstract class SurvivorBase<T> where T : SurvivorBase<T>
    {
        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string masterName { get; }
        public abstract string modelPrefabName { get; }
        public abstract string displayPrefabName { get; }
        /// <summary>
        /// The SurvivorDef's text tokens are this prefix followed by NAME, DESCRIPTION,
        /// OUTRO_FLAVOR or OUTRO_FAILURE.
        /// </summary>
        public abstract string survivorTokenPrefix { get; }

        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        /// <summary>
        /// These six are written during set-up through the protected setters, and
        /// InitializeCharacter reads the ones set before it.
        /// </summary>
        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }
        public abstract GameObject displayPrefab { get; protected set; }

        // The bundle is loaded first: the body info and the survivor's own set-up read from it.
        public void Initialize()
        {
            assetBundle = Asset.LoadAssetBundle(assetBundleName);
            InitializeCharacter();
        }

        public virtual void InitializeCharacter()
        {
            // The bodyInfo getter is read once, so the body prefab and the SurvivorDef use the
            // same instance's values.
            BodyInfo info = bodyInfo;
            bodyPrefab = Prefabs.CreateBodyPrefab(assetBundle.LoadAsset<GameObject>(modelPrefabName), info);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            characterModelObject = bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            prefabCharacterModel = Prefabs.SetupCharacterModel(characterModelObject, prefabCharacterBody, customRendererInfos);
            // A fresh rule set is attached before itemDisplays fills it, so the model never shares
            // a rule set with another prefab.
            prefabCharacterModel.itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            itemDisplays.SetItemDisplays(prefabCharacterModel.itemDisplayRuleSet);

            GameObject displayModel = assetBundle.LoadAsset<GameObject>(displayPrefabName);
            // The display prefab is optional. Without it, displayPrefab keeps its current value,
            // and that value is what the SurvivorDef receives.
            if (displayModel)
            {
                displayPrefab = Prefabs.CreateDisplayPrefab(displayModel, bodyName + "Display");
                // The display model is set up with no body, using the same renderer settings as
                // the body's model.
                Prefabs.SetupCharacterModel(displayPrefab, null, customRendererInfos);
            }

            Content.AddCharacterBodyPrefab(bodyPrefab);

            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            // The survivor's cached name is the body name itself.
            survivorDef.cachedName = bodyName;
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = info.bodyColor;
            survivorDef.displayNameToken = survivorTokenPrefix + "NAME";
            survivorDef.descriptionToken = survivorTokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = survivorTokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = survivorTokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = info.sortPosition;
            survivorDef.unlockableDef = characterUnlockableDef;
            Content.AddSurvivorDef(survivorDef);
        }

        /// <summary>
        /// These four steps are not run by Initialize; the subclass decides when to call them.
        /// </summary>
        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();
    }

    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;
        public Texture characterPortrait;
        /// <summary>
        /// Unset colours default to white, and jumpCount defaults to a single jump.
        /// </summary>
        public Color bodyColor = Color.white;
        public float sortPosition;
        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth;
        public float healthRegen;
        public float armor;
        public float damage;
        public float moveSpeed;
        public int jumpCount = 1;
    }

    public class CustomRendererInfo
    {
        public string childName;
        public Material material;
    }
}
