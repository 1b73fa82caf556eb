// Stand-in for the game (RoR2, RoR2.Skills, RoR2.SurvivorMannequins, RoR2.ConVar): bodies, stats,
// health and damage, attacks, skills, skins, the lobby mannequin and the catalogs, written from what
// the plugin calls. Not the real game.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster }

    public struct TeamMask
    {
        byte bits;
        public bool HasTeam(TeamIndex t) => t >= 0 && (bits & (1 << (int)t)) != 0;
        public static TeamMask GetEnemyTeams(TeamIndex team)
            => new TeamMask { bits = (byte)(0b111 & ~(team >= 0 ? 1 << (int)team : 0)) };
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 13 };
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags] public enum BodyFlags : uint { None = 0, IgnoreFallDamage = 1 }

        public string baseNameToken, subtitleNameToken;
        public Color bodyColor;
        public Texture portraitIcon;
        public BodyFlags bodyFlags;
        public float baseMaxHealth = 100f, levelMaxHealth, baseDamage = 12f, levelDamage, baseArmor, levelArmor;
        public float baseRegen, levelRegen, baseMoveSpeed = 7f, levelMoveSpeed, baseAttackSpeed = 1f, levelAttackSpeed;
        public float baseCrit, levelCrit, baseJumpPower = 15f;
        public float level = 1f;
        public bool isSprinting, isBoss;
        public BodyIndex bodyIndex = BodyIndex.None;

        public float maxHealth { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float moveSpeed { get; private set; }
        public float crit { get; private set; }
        public float armor { get; private set; }

        bool statsDirty = true;
        readonly List<(BuffDef buff, float until)> buffs = new List<(BuffDef, float)>();

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        /// <summary>
        /// This is fixed true in this stub, while in the game it follows network authority.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position;

        void Awake() => bodyIndex = BodyCatalog.FindBodyIndex(gameObject);

        /// <summary>Spawns at full health.</summary>
        void Start()
        {
            RecalculateStats();
            if (!healthComponent) return;
            healthComponent.health = maxHealth;
            RecalculateStats();
        }

        void FixedUpdate()
        {
            buffs.RemoveAll(b => b.until <= Time.fixedTime);
            if (statsDirty) RecalculateStats();
        }

        public void MarkAllStatsDirty() => statsDirty = true;

        public void RecalculateStats() => On.RoR2.CharacterBody.RecalculateStatsChain(this);

        internal void RecalculateStatsBody()
        {
            statsDirty = false;
            // Stats come from base and per-level values alone here, while the game also folds in
            // items and buffs.
            float l = level - 1f;
            maxHealth = baseMaxHealth + levelMaxHealth * l;
            damage = baseDamage + levelDamage * l;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * l;
            moveSpeed = baseMoveSpeed + levelMoveSpeed * l;
            crit = baseCrit + levelCrit * l;
            armor = baseArmor + levelArmor * l;
        }

        /// <summary>One stack that ends after the duration; one at most where the buff cannot stack.</summary>
        public void AddTimedBuff(BuffDef buff, float duration)
        {
            if (!buff.canStack) buffs.RemoveAll(b => b.buff == buff);
            buffs.Add((buff, Time.fixedTime + duration));
        }

        public int GetBuffCount(BuffDef buff) => buffs.Count(b => b.buff == buff);
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : 0f;
        public bool alive => health > 0f;

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.TakeDamageChain(this, damageInfo);

        internal void TakeDamageBody(DamageInfo info)
        {
            // Buffs are not consulted, so HiddenInvincibility blocks nothing here, while in the
            // game it rejects incoming damage; shields and barrier are also absent.
            if (!alive) return;
            float d = info.damage * (info.crit ? 2f : 1f);
            if ((info.damageType.damageType & DamageType.BypassArmor) == 0 && body)
                d *= 100f / (100f + body.armor);
            health = Mathf.Max(0f, health - d);
            CharacterMotor motor = GetComponent<CharacterMotor>();
            if (motor) motor.velocity += info.force / motor.mass;
            Host.Print($"[damage] {name} took {d:F1} ({info.damageType.damageType}), health {health:F1}");
            if (health > 0f) return;
            var report = new DamageReport
            {
                damageInfo = info, victimBody = body,
                attackerBody = info.attacker ? info.attacker.GetComponent<CharacterBody>() : null,
            };
            GlobalEventManager.onCharacterDeathGlobal?.Invoke(report);
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.Neutral;
        public static TeamIndex GetObjectTeam(GameObject go)
        {
            TeamComponent t = go ? go.GetComponent<TeamComponent>() : null;
            return t ? t.teamIndex : TeamIndex.None;
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public bool isBullseye;
        public HurtBoxGroup hurtBoxGroup;
        public short indexInGroup;
        public TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;
        internal Vector3 center => GetComponent<Collider>() is Collider c && c ? c.worldCenter : transform.position;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes;
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public class HitBox : MonoBehaviour
    {
        /// <summary>The box is the hitbox transform's unit cube.</summary>
        internal bool Contains(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p);
            return Mathf.Abs(l.x) <= 0.5f && Mathf.Abs(l.y) <= 0.5f && Mathf.Abs(l.z) <= 0.5f;
        }
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes;
    }

    public struct CharacterGravityParameters { public int channeledAntiGravityGranterCount; }
    public struct CharacterFlightParameters { public int channeledFlightGranterCount; }

    /// <summary>
    /// Velocity and root motion move the transform each step; with a flight granter the velocity
    /// follows moveDirection x moveSpeed, on foot its horizontal part turns toward it. isGrounded is the host's.
    /// </summary>
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity, rootMotion, moveDirection;
        public bool isGrounded = true;
        public float airControl = 0.25f;
        public float acceleration = 80f;
        public float mass = 100f;
        public CharacterGravityParameters gravityParameters { get; set; }
        public CharacterFlightParameters flightParameters { get; set; }
        public bool isFlying => flightParameters.channeledFlightGranterCount > 0;
        public KinematicCharacterController.KinematicCharacterMotor Motor => new KinematicCharacterController.KinematicCharacterMotor(this);

        void FixedUpdate()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            Vector3 want = moveDirection * (body ? body.moveSpeed : 0f);
            if (isFlying) velocity = want;
            else
            {
                // the horizontal part turns toward it at the acceleration, scaled by air control aloft
                var gap = new Vector3(want.x - velocity.x, 0f, want.z - velocity.z);
                float most = acceleration * (isGrounded ? 1f : airControl) * Time.fixedDeltaTime;
                velocity += gap.magnitude <= most ? gap : gap.normalized * most;
                if (!isGrounded && gravityParameters.channeledAntiGravityGranterCount <= 0)
                    velocity += Physics.gravity * Time.fixedDeltaTime;
            }
            if (isGrounded) velocity.y = Mathf.Max(velocity.y, 0f);
            // The transform moves with no collision checks, while the game's kinematic motor
            // sweeps the capsule through the world and finds ground itself.
            transform.position += velocity * Time.fixedDeltaTime + rootMotion;
            rootMotion = Vector3.zero;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        Transform target => targetTransform ? targetTransform : transform;
        public Vector3 forward
        {
            get => target.forward;
            set => target.rotation = Quaternion.LookRotation(value);
        }
        public float yaw => Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            bool wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;
        public Vector3 aimOrigin => transform.position;
        public ButtonState skill1, skill2, skill3, skill4, jump, sprint;
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }

    /// <summary>A skill slot: its family, the chosen variant (the first by default), stock and recharge.</summary>
    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public bool hideInCharacterSelect;
        SkillFamily _skillFamily = null;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef skillDef;
        public int stock;
        public float rechargeStopwatch;
        internal int step;
        internal float sinceStep;

        void Awake()
        {
            if (!skillDef && _skillFamily && _skillFamily.variants.Length > 0) skillDef = _skillFamily.variants[0].skillDef;
            if (skillDef) stock = skillDef.baseMaxStock;
        }

        void FixedUpdate()
        {
            if (!skillDef) return;
            if (stock < skillDef.baseMaxStock)
            {
                rechargeStopwatch += Time.fixedDeltaTime;
                // baseRechargeInterval is used as set, while the game shortens it by the body's
                // cooldown reductions.
                if (rechargeStopwatch >= skillDef.baseRechargeInterval)
                {
                    stock = Math.Min(skillDef.baseMaxStock, stock + skillDef.rechargeStock);
                    rechargeStopwatch = 0f;
                }
            }
            skillDef.OnFixedUpdate(this);
        }

        internal EntityStateMachine stateMachine => EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);

        public bool ExecuteIfReady()
        {
            if (!skillDef || stock < skillDef.requiredStock) return false;
            EntityStateMachine machine = stateMachine;
            if (!machine || !machine.CanInterruptState(skillDef.interruptPriority)) return false;
            // cancelSprintingOnActivation is not read here, while in the game activating such a
            // skill stops the body sprinting.
            machine.SetNextState(skillDef.InstantiateNextState(this));
            stock -= skillDef.stockToConsume;
            return true;
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state { get; private set; }
        EntityState nextState;

        void Start() => SetState(initialStateType.Instantiate());

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update() => state?.Update();

        void SetState(EntityState s)
        {
            nextState = null;
            state?.OnExit();
            state = s;
            s.outer = this;
            s.OnEnter();
        }

        public void SetNextState(EntityState s) => nextState = s;
        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate());
        public bool CanInterruptState(InterruptPriority p) => (nextState ?? state) == null || (nextState ?? state).GetMinimumInterruptPriority() <= p;

        public static EntityStateMachine FindByCustomName(GameObject go, string name)
            => go.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == name);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
    }

    public class ItemDisplayRuleSet : ScriptableObject { }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public bool autoPopulateLightInfos;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public ItemDisplayRuleSet itemDisplayRuleSet;
    }

    public class ChildLocator : MonoBehaviour
    {
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        internal NameTransformPair[] transformPairs = new NameTransformPair[0];
        public Transform FindChild(string childName) => transformPairs.FirstOrDefault(p => p.name == childName).transform;
    }

    public class FootstepHandler : MonoBehaviour
    {
        public string baseFootstepString;
        public bool enableFootstepDust;
        public GameObject footstepDustPrefab;

        /// <summary>
        /// This only prints here, while the game plays the footstep sound and, with
        /// enableFootstepDust, spawns footstepDustPrefab.
        /// </summary>
        public void Footstep(string childName, GameObject footstepEffect)
            => Host.Print($"[footstep] {baseFootstepString} {childName} at {transform.position}");
    }

    public class SkinDefParams : ScriptableObject
    {
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }
        public struct MeshReplacement { }
        public struct ProjectileGhostReplacement { }
        public struct MinionSkinReplacement { }
        public struct LightReplacement { }

        public CharacterModel.RendererInfo[] rendererInfos;
        public GameObjectActivation[] gameObjectActivations;
        public MeshReplacement[] meshReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public LightReplacement[] lightReplacements;
    }

    public class SkinDef : ScriptableObject
    {
        public string nameToken;
        public GameObject rootObject;
        public SkinDefParams skinDefParams;
        public SkinDef[] baseSkins;
        public Sprite icon;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
        public RuntimeAnimatorController _animatorController;
        public Avatar _avatar;
        public bool DelayLoadingAnimatorUntilMaterialsHaveCompleted;
        public int currentSkinIndex;
        public Action<int> onSkinApplied;

        /// <summary>Finds each object of the skin in this model by its path under the skin's root.</summary>
        public void ApplySkin(int skinIndex)
        {
            SkinDef skin = skins[skinIndex];
            Transform Mine(GameObject o)
            {
                var path = new List<string>();
                for (Transform t = o.transform; t && t.gameObject != skin.rootObject; t = t.parent) path.Insert(0, t.name);
                return path.Count == 0 ? transform : transform.Find(string.Join("/", path));
            }
            // Only object activations and renderer materials are applied here; the mesh, light,
            // minion and projectile ghost replacements, which the game's skins apply, are ignored.
            foreach (var a in skin.skinDefParams.gameObjectActivations)
                if (Mine(a.gameObject) is Transform t && t) t.gameObject.SetActive(a.shouldActivate);
            foreach (var ri in skin.skinDefParams.rendererInfos)
                if (ri.defaultMaterial && Mine(ri.renderer.gameObject) is Transform t && t)
                    t.GetComponent<Renderer>().sharedMaterial = ri.defaultMaterial;
            currentSkinIndex = skinIndex;
            onSkinApplied?.Invoke(skinIndex);
        }
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab, displayPrefab;
        public string displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public Color primaryColor;
        public float desiredSortPosition;
    }

    public class BuffDef : ScriptableObject
    {
        public bool canStack, isHidden;
        public Color buffColor;
    }

    public enum NetworkSoundEventIndex { Invalid = -1 }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef HiddenInvincibility = new BuffDef { name = "bdHiddenInvincibility" };
            public static readonly BuffDef Pulverized = new BuffDef { name = "bdPulverized" };
        }
    }

    public static class RoR2Application
    {
        /// <summary>Raised by the host when the game has finished loading.</summary>
        public static Action onLoad;
    }

    public static class BodyCatalog
    {
        static IEnumerable<GameObject> bodies
            => new[] { Addressables.LoadAssetAsync<GameObject>(GameAssets.CommandoKey).WaitForCompletion() }.Concat(AddedContent.bodies);

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            int i = bodies.Select(b => b.name).ToList().IndexOf(bodyName);
            return i < 0 ? BodyIndex.None : (BodyIndex)i;
        }

        public static BodyIndex FindBodyIndex(GameObject body) => FindBodyIndex(body.name.Replace("(Clone)", ""));
    }

    public class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public readonly bool isFolder;
            public readonly Node parent;
            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name;
                this.isFolder = isFolder;
                this.parent = parent;
            }
        }
    }

    public class Loadout
    {
        public BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();

        /// <summary>A skin and a variant per skill slot, per body.</summary>
        public class BodyLoadoutManager
        {
            readonly Dictionary<(BodyIndex, int), uint> variants = new Dictionary<(BodyIndex, int), uint>();
            readonly Dictionary<BodyIndex, uint> skins = new Dictionary<BodyIndex, uint>();

            public uint GetSkillVariant(BodyIndex body, int skillSlot) => variants.TryGetValue((body, skillSlot), out uint v) ? v : 0u;
            public void SetSkillVariant(BodyIndex body, int skillSlot, uint variant) => variants[(body, skillSlot)] = variant;
            public uint GetSkinIndex(BodyIndex body) => skins.TryGetValue(body, out uint v) ? v : 0u;
            public void SetSkinIndex(BodyIndex body, uint skinIndex) => skins[body] = skinIndex;
        }
    }

    public class LocalUser
    {
        public CharacterBody cachedBody;
    }

    public static class LocalUserManager
    {
        static readonly LocalUser first = new LocalUser();
        /// <summary>The host sets its cachedBody.</summary>
        public static LocalUser GetFirstLocalUser() => first;
    }

    /// <summary>The game's console; its convars are the host's.</summary>
    public class Console : MonoBehaviour
    {
        public static Console instance;
        public readonly Dictionary<string, ConVar.BaseConVar> conVars = new Dictionary<string, ConVar.BaseConVar>();
        void Awake() => instance = this;
        public ConVar.BaseConVar FindConVar(string name) => conVars.TryGetValue(name, out var v) ? v : null;
    }

    /// <summary>The game's assets that the plugin loads by key: the commando body and blank effects.</summary>
    internal static class GameAssets
    {
        internal const string CommandoKey = "RoR2/Base/Commando/CommandoBody.prefab";
        internal static readonly string[] EffectKeys =
        {
            "RoR2/Base/Loader/OmniImpactVFXLoader.prefab", "RoR2/Base/Treebot/TreebotShockwaveEffect.prefab",
            "RoR2/Base/FallBoots/BootShockwave.prefab", "RoR2/Base/Brother/BrotherSlamImpact.prefab",
            "RoR2/Base/Golem/GolemClapCharge.prefab", "RoR2/Base/Common/VFX/GenericLargeFootstepDust.prefab",
        };

        /// <summary>Item anchors of the commando model: name, and the bone's place (x, height).</summary>
        static readonly (string name, float x, float y)[] Anchors =
        {
            ("Base", 0f, 0f), ("Pelvis", 0f, 0.9f), ("Stomach", 0f, 1.05f), ("Chest", 0f, 1.25f), ("Neck", 0f, 1.4f),
            ("Head", 0f, 1.5f), ("UpperArmL", -0.2f, 1.35f), ("UpperArmR", 0.2f, 1.35f), ("LowerArmL", -0.3f, 1.1f),
            ("LowerArmR", 0.3f, 1.1f), ("HandL", -0.35f, 0.9f), ("HandR", 0.35f, 0.9f), ("MuzzleLeft", -0.4f, 0.9f),
            ("MuzzleRight", 0.4f, 0.9f), ("ThighL", -0.1f, 0.8f), ("ThighR", 0.1f, 0.8f), ("CalfL", -0.1f, 0.45f),
            ("CalfR", 0.1f, 0.45f), ("FootL", -0.1f, 0.05f), ("FootR", 0.1f, 0.05f),
        };

        internal static GameObject Commando()
        {
            var body = new GameObject("CommandoBody") { isPrefab = true };
            var cb = body.AddComponent<CharacterBody>();
            cb.baseMaxHealth = 110f;
            cb.levelMaxHealth = 33f;
            cb.baseNameToken = "COMMANDO_BODY_NAME";
            body.AddComponent<CharacterMotor>();
            var direction = body.AddComponent<CharacterDirection>();
            body.AddComponent<InputBankTest>();
            var hc = body.AddComponent<HealthComponent>();
            body.AddComponent<TeamComponent>().teamIndex = TeamIndex.Player;
            var skills = body.AddComponent<SkillLocator>();
            skills.primary = body.AddComponent<GenericSkill>();
            skills.secondary = body.AddComponent<GenericSkill>();
            skills.utility = body.AddComponent<GenericSkill>();
            skills.special = body.AddComponent<GenericSkill>();
            var main = body.AddComponent<EntityStateMachine>();
            main.customName = "Body";
            main.initialStateType = main.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weapon = body.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            weapon.initialStateType = weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));

            var modelBase = new GameObject("ModelBase").transform;
            modelBase.SetParent(body.transform, false);
            var model = new GameObject("mdlCommando");
            model.transform.SetParent(modelBase, false);
            var locator = body.AddComponent<ModelLocator>();
            locator.modelBaseTransform = modelBase;
            locator.modelTransform = model.transform;
            direction.targetTransform = modelBase;

            model.AddComponent<CharacterModel>().itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            model.AddComponent<ChildLocator>().transformPairs = Anchors.Select(a =>
            {
                var bone = new GameObject(a.name.ToLowerInvariant()).transform;
                bone.SetParent(model.transform, false);
                bone.localPosition = new Vector3(a.x, a.y, 0f);
                return new ChildLocator.NameTransformPair { name = a.name, transform = bone };
            }).ToArray();
            var feet = model.AddComponent<FootstepHandler>();
            feet.baseFootstepString = "Play_player_footstep";
            feet.footstepDustPrefab = Addressables.LoadAssetAsync<GameObject>(EffectKeys[5]).WaitForCompletion();

            var hurtbox = new GameObject("MainHurtbox") { layer = LayerIndex.entityPrecise.intVal };
            hurtbox.transform.SetParent(model.transform, false);
            var capsule = hurtbox.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 0.9f, 0f);
            capsule.radius = 0.4f;
            var hb = hurtbox.AddComponent<HurtBox>();
            hb.healthComponent = hc;
            hb.isBullseye = true;
            var group = model.AddComponent<HurtBoxGroup>();
            hb.hurtBoxGroup = group;
            group.hurtBoxes = new[] { hb };
            group.mainHurtBox = hb;
            group.bullseyeCount = 1;
            return body;
        }
    }
}

namespace RoR2.ConVar
{
    public class BaseConVar
    {
        public readonly string name;
        string value;
        public BaseConVar(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
        public string GetString() => value;
    }
}

namespace RoR2.SurvivorMannequins
{
    /// <summary>A lobby slot: shows the survivor's display prefab dressed in its loadout's skin.</summary>
    public class SurvivorMannequinSlotController : MonoBehaviour
    {
        public SurvivorDef currentSurvivorDef;
        Loadout currentLoadout;
        Transform mannequinInstanceTransform;

        /// <summary>The lobby hands over a changed loadout and redresses the mannequin.</summary>
        public void SetLoadout(Loadout loadout)
        {
            currentLoadout = loadout;
            ApplyLoadoutToMannequinInstance();
        }

        public void ApplyLoadoutToMannequinInstance()
            => On.RoR2.SurvivorMannequins.SurvivorMannequinSlotController.ApplyLoadoutToMannequinInstanceChain(this);

        internal void ApplyLoadoutToMannequinInstanceBody()
        {
            if (!currentSurvivorDef || !currentSurvivorDef.displayPrefab) return;
            if (!mannequinInstanceTransform)
                mannequinInstanceTransform = UnityEngine.Object.Instantiate(currentSurvivorDef.displayPrefab, transform).transform;
            ModelSkinController skins = mannequinInstanceTransform.GetComponentInChildren<ModelSkinController>();
            if (skins && currentLoadout != null)
                skins.ApplySkin((int)currentLoadout.bodyLoadoutManager.GetSkinIndex(BodyCatalog.FindBodyIndex(currentSurvivorDef.bodyPrefab)));
        }
    }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor
    {
        readonly RoR2.CharacterMotor motor;
        internal KinematicCharacterMotor(RoR2.CharacterMotor motor) => this.motor = motor;
        /// <summary>
        /// time is ignored, so grounding stays off until the host sets it again, whereas the
        /// kinematic motor keeps the body from regrounding for that many seconds.
        /// </summary>
        public void ForceUnground(float time = 0.1f) => motor.isGrounded = false;
    }
}
