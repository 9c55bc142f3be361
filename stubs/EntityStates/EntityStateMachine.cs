// Stand-in for RoR2's EntityStateMachine and NetworkStateMachine: plain C#, no game here. A machine
// runs one EntityState at a time: a pending next state is entered at the start of FixedUpdate
// (OnExit of the old, OnEnter of the new), then the state's FixedUpdate runs; Update runs the state's
// Update. Interrupt requests only replace a state whose minimum priority they reach.
using System.Collections.Generic;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public partial class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        [System.NonSerialized] public EntityState state;
        [System.NonSerialized] public EntityState nextState;

        /// <summary>The machine on obj whose customName matches, or null.</summary>
        public static EntityStateMachine FindByCustomName(GameObject obj, string customName)
        {
            var list = new List<EntityStateMachine>();
            obj.GetComponents(list);
            return list.Find(m => m.customName == customName);
        }

        private void Start()
        {
            if (state == null) SetState(nextState ?? EntityStateCatalog.InstantiateState(initialStateType.stateType ?? mainStateType.stateType));
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update() => state?.Update();

        private void OnDestroy()
        {
            var old = state;
            state = null;
            old?.OnExit();
        }

        /// <summary>Leaves the current state and enters newState now.</summary>
        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            var old = state;
            state = newState;
            old?.OnExit();
            if (state == newState) newState.OnEnter();
        }

        /// <summary>newState is entered at the next FixedUpdate.</summary>
        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType.stateType));

        public bool HasPendingState() => nextState != null;

        /// <summary>True when priority reaches the minimum of the pending (or else current) state.</summary>
        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            var target = nextState ?? state;
            return target == null || target.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }
    }

    /// <summary>Lists a body's state machines (for the network in the game; here a plain list).</summary>
    public partial class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }
}
