// Stand-in for the asset bundle "pykeassetbundle" that the Unity editor builds: the same content, made
// in C#. The build puts this assembly beside Pyke.dll under that name; its assets are its public
// static fields.
using System;
using Pyke;
using Pyke.States;
using Pyke.States.Skills;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;

/// <summary>
/// Builds one content pack in code: three projectile prefabs, one body prefab, two buffs, one
/// survivor and three state configurations. The static field is built once, when the class is first
/// used, so every reader gets the same objects.
/// </summary>
public static class PykeBundle
{
    public static readonly SerializableContentPack PykeContentPack = Build();

    static SerializableContentPack Build()
    {
        // Projectile gives the harpoon its controller, damage and rigidbody. The numbers set below
        // are read by HarpoonComponent's own code.
        var harpoon = Projectile("PykeHarpoon");
        var harpoonComponent = harpoon.AddComponent<HarpoonComponent>();
        harpoonComponent.damageCoefficient = 3;
        harpoonComponent.pullForce = 4;
        harpoonComponent.hopUpFraction = 0.3f;
        harpoonComponent.baseSpeed = 100;
        harpoonComponent.speedGrowth = 100;
        harpoonComponent.range = 30;
        harpoonComponent.killDistance = 2;

        var phantom = Projectile("PykePhantom");
        // ProjectileOverlapAttack copies ProjectileDamage.damageType into its attack in Start, so
        // every phantom hit carries the Stun1s flag.
        phantom.GetComponent<ProjectileDamage>().damageType = DamageType.Stun1s;
        var phantomAttack = phantom.AddComponent<ProjectileOverlapAttack>();
        phantomAttack.damageCoefficient = 1.5f;
        // A ProjectileOverlapAttack fires on each fixed step only while it is enabled. Disabled
        // here, the phantom deals no overlap damage until its attack is switched on.
        phantomAttack.enabled = false;
        var phantomController = phantom.AddComponent<PhantomController>();
        phantomController.waitDuration = 1.5f;
        phantomController.speed = 30;
        phantomController.killDistance = 1;
        // The group needs no name, because ProjectileOverlapAttack takes the object's one
        // HitBoxGroup through GetComponent. HitBox.Contains treats the scale as the box size, so
        // this is a 3 m cube centred on the phantom.
        AddHitBoxGroup(phantom, null, NewHitBox(phantom, Vector3.zero, Quaternion.identity, new Vector3(3, 3, 3)));

        var skewer = Projectile("PykeSkewer");
        // The attack damage is fixed in Start as ProjectileDamage.damage × 2. A skewer fired with
        // damage 12 hits for 24.
        skewer.AddComponent<ProjectileOverlapAttack>().damageCoefficient = 2;
        var skewerComponent = skewer.AddComponent<SkewerComponent>();
        skewerComponent.range = 15;
        skewerComponent.baseSpeed = 20;
        skewerComponent.speedGrowth = 5;
        // The box is longer along local z, the projectile's forward: it reaches 1 m ahead of and 1
        // m behind its centre.
        AddHitBoxGroup(skewer, null, NewHitBox(skewer, Vector3.zero, Quaternion.identity, new Vector3(1, 1, 2)));

        var body = new GameObject("PykeBody");
        var characterBody = body.AddComponent<CharacterBody>();
        characterBody.baseNameToken = "BLAZER_PYKE_BODY_NAME";
        characterBody.subtitleNameToken = "BLAZER_PYKE_BODY_SUBTITLE";
        characterBody.teamIndex = TeamIndex.Player;
        // With these values, maxHealth = 110 + 33 × (level − 1) and damage = 12 + 2.4 × (level −
        // 1). At level 3 that gives 176 health and 16.8 damage.
        characterBody.baseMaxHealth = 110;
        characterBody.levelMaxHealth = 33;
        characterBody.baseDamage = 12;
        characterBody.levelDamage = 2.4f;
        characterBody.baseMoveSpeed = 7;
        // Kept so that the hurt box below can point at this body's health.
        var healthComponent = body.AddComponent<HealthComponent>();
        body.AddComponent<CharacterMotor>().mass = 100;
        body.AddComponent<InputBankTest>();
        var pykeComponent = body.AddComponent<PykeComponent>();
        pykeComponent.healDuration = 2;
        pykeComponent.rememberDuration = 12;
        // All four skills below share this one "Body" machine, so activating a skill replaces
        // whatever state it is running. The machine enters PykeMain in Start.
        var stateMachine = body.AddComponent<EntityStateMachine>();
        stateMachine.customName = "Body";
        stateMachine.mainStateType = typeof(PykeMain);
        var skillLocator = body.AddComponent<SkillLocator>();
        // The order primary, secondary, utility, special is the order of SkillLocator.allSkills,
        // of input skill1 to skill4, and of Game's slot names. The intervals are seconds. With 0,
        // a spent primary stock comes back on the next fixed step.
        skillLocator.primary = Skill(body, stateMachine, "PRIMARY", typeof(Slash), 0);
        skillLocator.secondary = Skill(body, stateMachine, "SECONDARY", typeof(BoneSkewer), 4);
        skillLocator.utility = Skill(body, stateMachine, "UTILITY", typeof(GhostwaterUndertow), 10);
        skillLocator.special = Skill(body, stateMachine, "SPECIAL", typeof(DeathFromBelowCharge), 20);
        skillLocator.passiveNameToken = "BLAZER_PYKE_SKILL_PASSIVE_NAME";
        skillLocator.passiveDescriptionToken = "BLAZER_PYKE_SKILL_PASSIVE_DESCRIPTION";

        // The model sits at the body's origin. FindHitBoxGroup and CharacterBody.hurtBoxGroup both
        // reach it through the ModelLocator.
        var model = Child(body, "Model", Vector3.zero);
        body.AddComponent<ModelLocator>().modelTransform = model.transform;
        var hurtBoxObject = Child(model, "HurtBox", Vector3.up);
        // Attacks test against the entityPrecise layer. The 1×2×1 collider, set 1 m up, spans from
        // the feet to 2 m.
        hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;
        hurtBoxObject.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        var hurtBox = hurtBoxObject.AddComponent<HurtBox>();
        hurtBox.healthComponent = healthComponent;
        // A HurtBoxGroup deactivator counter above 0 switches this one hurt box off.
        model.AddComponent<HurtBoxGroup>().hurtBoxes = new[] { hurtBox };
        // The box centre is (0, 1, 1.5) and its depth is 3, so it reaches from the body's centre
        // to 3 m in front. It turns with the body, which faces its aim.
        AddHitBoxGroup(model, "Sword", NewHitBox(model, new Vector3(0, 1, 1.5f), Quaternion.identity, new Vector3(2.5f, 2, 3)));
        // Each 2×2×10 arm is turned 45° either way about the vertical axis. Together they make an
        // X whose arms reach 5 m each way from 1 m above the body.
        var crossArm = new Vector3(2, 2, 10);
        AddHitBoxGroup(model, "DeathFromBelow",
            NewHitBox(model, Vector3.up, Quaternion.LookRotation(new Vector3(1, 0, 1)), crossArm),
            NewHitBox(model, Vector3.up, Quaternion.LookRotation(new Vector3(-1, 0, 1)), crossArm));

        // LoadContent numbers the buffs after the game's two. If this is the only pack with buffs,
        // PykeDamage gets index 2 and PykeInvisibility index 3. ExecuteIfReady writes each
        // configuration's values, by name, into every new state of its target type. Each key must
        // name a public field of that type.
        return new SerializableContentPack
        {
            buffDefs = new[] { new BuffDef { name = "PykeDamage" }, new BuffDef { name = "PykeInvisibility" } },
            projectilePrefabs = new[] { harpoon, phantom, skewer },
            bodyPrefabs = new[] { body },
            survivorDefs = new[]
            {
                new SurvivorDef
                {
                    // The survivor uses the same object as the one in bodyPrefabs. Game
                    // instantiates it once per session.
                    bodyPrefab = body,
                    displayNameToken = "BLAZER_PYKE_BODY_NAME",
                    descriptionToken = "BLAZER_PYKE_BODY_DESCRIPTION",
                    outroFlavorToken = "BLAZER_PYKE_BODY_OUTRO",
                    mainEndingEscapeFailureFlavorToken = "BLAZER_PYKE_BODY_OUTRO_FAILURE"
                }
            },
            entityStateConfigurations = new[]
            {
                new EntityStateConfiguration { targetType = typeof(BoneSkewer), fieldValues = { ["skewerPrefab"] = skewer, ["harpoonPrefab"] = harpoon } },
                new EntityStateConfiguration { targetType = typeof(GhostwaterUndertow), fieldValues = { ["phantomPrefab"] = phantom } },
                // The area indicator's art is a blank placeholder.
                new EntityStateConfiguration { targetType = typeof(DeathFromBelowCharge), fieldValues = { ["areaIndicatorPrefab"] = new GameObject("PykeAreaIndicator") } }
            }
        };
    }

    /// <summary>
    /// These are the components every projectile here needs. FireProjectile sets the controller's
    /// owner and the damage on each copy, and ProjectileOverlapAttack reads both in Start.
    /// </summary>
    static GameObject Projectile(string name)
    {
        var projectile = new GameObject(name);
        projectile.AddComponent<ProjectileController>();
        projectile.AddComponent<ProjectileDamage>();
        projectile.AddComponent<Rigidbody>();
        return projectile;
    }

    /// <summary>
    /// The tokens are built from the slot name: "SECONDARY" gives BLAZER_PYKE_SKILL_SECONDARY_NAME
    /// and BLAZER_PYKE_SKILL_SECONDARY_DESCRIPTION.
    /// </summary>
    static GenericSkill Skill(GameObject body, EntityStateMachine stateMachine, string slot, Type state, float rechargeInterval)
    {
        var skill = body.AddComponent<GenericSkill>();
        skill.skillNameToken = "BLAZER_PYKE_SKILL_" + slot + "_NAME";
        skill.skillDescriptionToken = "BLAZER_PYKE_SKILL_" + slot + "_DESCRIPTION";
        skill.activationState = state;
        skill.stateMachine = stateMachine;
        skill.baseRechargeInterval = rechargeInterval;
        return skill;
    }

    /// <summary>
    /// The object initializer sets parent before localPosition, so the position is relative to the
    /// parent.
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        => new GameObject(name) { transform = { parent = parent.transform, localPosition = localPosition } };

    /// <summary>
    /// The scale carries the size, because HitBox.Contains compares against half of localScale. The
    /// rotation turns the box about its centre.
    /// </summary>
    static HitBox NewHitBox(GameObject parent, Vector3 localPosition, Quaternion localRotation, Vector3 size)
    {
        var box = Child(parent, "HitBox", localPosition);
        box.transform.localRotation = localRotation;
        box.transform.localScale = size;
        return box.AddComponent<HitBox>();
    }

    /// <summary>
    /// One object can hold several groups. BaseState.FindHitBoxGroup tells them apart by groupName.
    /// </summary>
    static void AddHitBoxGroup(GameObject owner, string groupName, params HitBox[] hitBoxes)
    {
        var group = owner.AddComponent<HitBoxGroup>();
        group.groupName = groupName;
        group.hitBoxes = hitBoxes;
    }
}
