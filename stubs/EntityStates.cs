// Stand-in for the game's entity states and skill definitions (EntityStates, RoR2.Skills): the
// states a machine runs, the main character state that moves, jumps and fires skills, and the skill
// defs that make states. Not the real game.
using System;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType { get; }
        public SerializableEntityStateType(Type stateType) => this.stateType = stateType;
        internal EntityState Instantiate() => (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>
        /// This is fixed true in this stub, so every state acts as the controlling side, while in
        /// the game it follows the object's network authority.
        /// </summary>
        public bool isAuthority => true;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        protected Transform GetModelTransform()
        {
            ModelLocator l = GetComponent<ModelLocator>();
            return l ? l.modelTransform : null;
        }

        protected Animator GetModelAnimator()
        {
            Transform m = GetModelTransform();
            return m ? m.GetComponent<Animator>() : null;
        }

        /// <summary>
        /// This only prints a line here, while the game plays the named state on the model's
        /// Animator and sets the playback rate parameter from the duration.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
            => Host.Print($"[anim] {(GetModelTransform() ? GetModelTransform().name : "no model")} {layerName} {animationStateName} ({duration:F2} s)");
    }

    public class BaseState : EntityState
    {
        protected float damageStat, attackSpeedStat, moveSpeedStat, critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            damageStat = characterBody.damage;
            attackSpeedStat = characterBody.attackSpeed;
            moveSpeedStat = characterBody.moveSpeed;
            critStat = characterBody.crit;
        }

        protected Ray GetAimRay() => inputBank ? new Ray(inputBank.aimOrigin, inputBank.aimDirection) : new Ray(transform.position, transform.forward);
        protected bool RollCrit() => Util.CheckRoll(critStat);
        protected TeamIndex GetTeam() => TeamComponent.GetObjectTeam(gameObject);

        /// <summary>Turns the body to face the aim, flat.</summary>
        protected void StartAimMode(float duration = 2f, bool snap = false)
        {
            if (!characterDirection || !inputBank) return;
            Vector3 d = inputBank.aimDirection;
            d.y = 0f;
            if (d.sqrMagnitude > 1e-6f) characterDirection.forward = d;
        }

        protected OverlapAttack InitMeleeOverlap(float damageCoefficient, GameObject hitEffectPrefab, Transform modelTransform, string hitboxGroupName)
        {
            HitBoxGroup group = null;
            if (modelTransform)
                foreach (HitBoxGroup g in modelTransform.GetComponents<HitBoxGroup>())
                    if (g.groupName == hitboxGroupName) group = g;
            return new OverlapAttack
            {
                attacker = gameObject, inflictor = gameObject, teamIndex = GetTeam(), damage = damageCoefficient * damageStat,
                hitEffectPrefab = hitEffectPrefab, hitBoxGroup = group, isCrit = RollCrit(),
            };
        }
    }

    public class BaseSkillState : BaseState { }

    public class Idle : EntityState { }

    /// <summary>The body's main state: moves from the input bank, jumps, and fires skills while held.</summary>
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !inputBank) return;
            HandleMovements();
            ProcessJump();
            if (characterBody) characterBody.isSprinting = inputBank.sprint.down;
            SkillLocator s = skillLocator;
            if (!s) return;
            if (inputBank.skill1.down && s.primary) s.primary.ExecuteIfReady();
            if (inputBank.skill2.down && s.secondary) s.secondary.ExecuteIfReady();
            if (inputBank.skill3.down && s.utility) s.utility.ExecuteIfReady();
            if (inputBank.skill4.down && s.special) s.special.ExecuteIfReady();
        }

        public virtual void HandleMovements()
        {
            if (characterMotor) characterMotor.moveDirection = inputBank.moveVector;
        }

        public virtual void ProcessJump()
        {
            if (!characterMotor || !inputBank.jump.justPressed || !characterMotor.isGrounded) return;
            characterMotor.isGrounded = false;
            // This allows one jump from the ground only, straight up, while the game's main state
            // also allows air jumps up to the body's maximum jump count.
            characterMotor.velocity.y = characterBody ? characterBody.baseJumpPower : 15f;
        }
    }
}

namespace RoR2.Skills
{
    using EntityStates;

    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;
        public float baseRechargeInterval;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool isCombatSkill, cancelSprintingOnActivation, canceledFromSprinting, fullRestockOnAssign;

        internal virtual EntityState InstantiateNextState(GenericSkill skill) => activationState.Instantiate();
        internal virtual void OnFixedUpdate(GenericSkill skill) { }
    }

    /// <summary>Hands the step through IStepSetter; starts over after stepGraceDuration out of its state.</summary>
    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter
        {
            void SetStep(int i);
        }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        internal override EntityState InstantiateNextState(GenericSkill skill)
        {
            EntityState state = base.InstantiateNextState(skill);
            if (state is IStepSetter setter) setter.SetStep(skill.step);
            skill.step = (skill.step + 1) % stepCount;
            skill.sinceStep = 0f;
            return state;
        }

        internal override void OnFixedUpdate(GenericSkill skill)
        {
            EntityStateMachine m = skill.stateMachine;
            if (m && m.state != null && m.state.GetType() == activationState.stateType) return;
            skill.sinceStep += Time.fixedDeltaTime;
            if (skill.sinceStep > stepGraceDuration) skill.step = 0;
        }
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = new Variant[0];
    }
}
