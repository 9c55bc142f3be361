// Stand-in for RoR2's EntityStateCatalog and EntityStateConfiguration (with HG.GeneralSerializer's
// serialized field types): plain C#, no game here. The catalog keeps the registered state types and
// makes state instances; a configuration holds a state's serialized field values, like the Titan
// laser charge's laserPrefab.
using System;
using System.Collections.Generic;
using EntityStates;
using HG.GeneralSerializer;
using UnityEngine;

namespace RoR2
{
    public static partial class EntityStateCatalog
    {
        private static readonly List<Type> stateTypes = new List<Type>();

        /// <summary>Every registered state type, in registration order.</summary>
        public static IReadOnlyList<Type> allStateTypes => stateTypes;

        /// <summary>Registers a state type; false when it is not an EntityState or already there.</summary>
        public static bool Register(Type stateType)
        {
            if (stateType == null || !typeof(EntityState).IsAssignableFrom(stateType) || stateTypes.Contains(stateType)) return false;
            stateTypes.Add(stateType);
            return true;
        }

        /// <summary>A new state of that type; Idle when the type is missing.</summary>
        public static EntityState InstantiateState(Type stateType) =>
            (EntityState)Activator.CreateInstance(stateType != null && typeof(EntityState).IsAssignableFrom(stateType) ? stateType : typeof(Idle));

        public static EntityState InstantiateState(SerializableEntityStateType serializableStateType) => InstantiateState(serializableStateType.stateType);
    }

    /// <summary>Serialized field values for one state type.</summary>
    public partial class EntityStateConfiguration : ScriptableObject
    {
        public SerializedFieldCollection serializedFieldsCollection;

        /// <summary>The game's Titan "ChargeMegaLaser" configuration (address
        /// RoR2/Base/Titan/EntityStates.TitanMonster.ChargeMegaLaser.asset): its laserPrefab is a
        /// prefab with a LineRenderer. Built once, on first request.</summary>
        public static EntityStateConfiguration titanChargeMegaLaser => titanConfig ? titanConfig : titanConfig = MakeTitanConfig();

        private static EntityStateConfiguration titanConfig;

        private static EntityStateConfiguration MakeTitanConfig()
        {
            var laser = new GameObject("LaserTitanCharge");
            laser.AddComponent<LineRenderer>();
            Engine.MakePrefab(laser);
            var config = CreateInstance<EntityStateConfiguration>();
            config.name = "EntityStates.TitanMonster.ChargeMegaLaser";
            config.serializedFieldsCollection.serializedFields = new[]
            {
                new SerializedField { fieldName = "laserPrefab", fieldValue = new SerializedValue { objectValue = laser } }
            };
            return config;
        }
    }
}

namespace HG.GeneralSerializer
{
    [Serializable]
    public partial struct SerializedFieldCollection
    {
        public SerializedField[] serializedFields;
    }

    [Serializable]
    public partial struct SerializedField
    {
        public string fieldName;
        public SerializedValue fieldValue;
    }

    [Serializable]
    public partial struct SerializedValue
    {
        public UnityEngine.Object objectValue;
    }
}
