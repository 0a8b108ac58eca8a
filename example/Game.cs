// The host's part, which the mod loader and the game would do: load the plugins of a folder, load
// content, then, in a session, put down a floor, spawn the survivor and play the player's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using static System.FormattableString;
using Object = UnityEngine.Object;

/// <summary>
/// Load must run once before any Game is made, because the constructor reads the static
/// survivorDef. Run feeds each input line to Execute. Execute parses the line and changes the
/// world, and only Wait advances it, by whole fixed steps.
/// </summary>
public class Game
{
    /// <summary>
    /// This order matches SkillLocator.allSkills and the InputBankTest buttons skill1 to skill4.
    /// </summary>
    static readonly string[] slots = { "primary", "secondary", "utility", "special" };
    public static SurvivorDef survivorDef;
    static bool loaded;

    readonly TextWriter output;
    public readonly CharacterBody survivor;
    public readonly List<CharacterBody> monsters = new List<CharacterBody>();
    /// <summary>
    /// This stays null until the first "aim" command. After that, Wait points the aim at it again
    /// on every step.
    /// </summary>
    Vector3? aimPoint;

    // Creates each [BepInPlugin] of the folder's assemblies (Awake, then Start on the first step),
    // then loads content; once a process, as the game does.
    public static void Load(string folder, TextWriter output)
    {
        if (loaded)
            return;
        loaded = true;
        // Only assemblies that reference the assembly holding BaseUnityPlugin are scanned for
        // plugins. Other DLLs in the folder are loaded but their types are never listed.
        var host = typeof(BaseUnityPlugin).Assembly.GetName().Name;
        var plugins = new GameObject("BepInEx");
        foreach (var file in Directory.GetFiles(folder, "*.dll"))
        {
            var assembly = Assembly.LoadFrom(file);
            if (assembly.GetReferencedAssemblies().Any(reference => reference.Name == host))
                foreach (var type in assembly.GetTypes())
                    if (type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.GetCustomAttribute<BepInPlugin>() is BepInPlugin plugin)
                    {
                        output.WriteLine($"Loading [{plugin.Name} {plugin.Version}]");
                        plugins.AddComponent(type);
                    }
        }
        // Each plugin's Start runs in this step, before LoadContent collects providers. A provider
        // added in Start is therefore included.
        Engine.Step();
        ContentManager.LoadContent();
        // This is the first survivor of any loaded pack. It is null when no pack has one, which
        // Program checks before making a Game.
        survivorDef = ContentManager.allLoadedContentPacks.SelectMany(pack => pack.survivorDefs).FirstOrDefault();
    }

    // A new session: the world cleared, a floor, and the survivor at the origin, as character select shows him.
    public Game(TextWriter output)
    {
        this.output = output;
        Engine.Clear();
        // The floor's centre is at y −5 and its height is 10, so its top is at y 0. The
        // CharacterMotor ground ray lands the survivor there.
        Box(new Vector3(0, -5, 0), new Vector3(1000, 10, 1000));
        survivor = Object.Instantiate(survivorDef.bodyPrefab).GetComponent<CharacterBody>();
        var skills = survivor.GetComponent<SkillLocator>();
        output.WriteLine($"{Language.GetString(survivor.baseNameToken)}, {Language.GetString(survivor.subtitleNameToken)}");
        output.WriteLine(Language.GetString(survivorDef.descriptionToken));
        output.WriteLine($"Passive: {Language.GetString(skills.passiveNameToken)}: {Language.GetString(skills.passiveDescriptionToken)}");
        // This assumes exactly four skills, as allSkills always returns.
        for (int i = 0; i < slots.Length; i++)
            output.WriteLine($"{slots[i]}: {Language.GetString(skills.allSkills[i].skillNameToken)}: {Language.GetString(skills.allSkills[i].skillDescriptionToken)}");
    }

    public void Run(TextReader input)
    {
        // Input is read up to its end. A bad line only prints "? …" and the next line still runs.
        for (string line; (line = input.ReadLine()) != null;)
            Execute(line);
        // A living survivor gets the outro text and a dead one the escape-failure text.
        output.WriteLine(Language.GetString(survivor.healthComponent.alive ? survivorDef.outroFlavorToken : survivorDef.mainEndingEscapeFailureFlavorToken));
    }

    public void Execute(string line)
    {
        // A blank line gives no words, so FirstOrDefault is null and the null case does nothing.
        var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        // Parsing uses the invariant culture, so "1.5" reads the same in every locale. A missing
        // or bad argument throws. For example, "wait x" prints "? 'wait' wants a number as
        // argument 1".
        float Number(int i) => i < words.Length && float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
            ? number : throw new ArgumentException($"'{words[0]}' wants a number as argument {i}");
        Vector3 Point(int i) => new Vector3(Number(i), Number(i + 1), Number(i + 2));
        try
        {
            switch (words.FirstOrDefault())
            {
                case null: break;
                case "aim": aimPoint = Point(1); break;
                // "press" with no slot passes null, which Press rejects through its default case.
                case "press": Press(words.ElementAtOrDefault(1), true); break;
                case "release": Press(words.ElementAtOrDefault(1), false); break;
                case "wait": Wait(Number(1)); break;
                case "monster":
                    // The form is "monster x y z maxHealth [health] [immune]". "monster 0 0 10 100
                    // immune" has words[5] == "immune", so health is null and the monster starts
                    // at 100. "monster 0 0 10 100 50" starts at 50, not immune.
                    monsters.Add(Monster(Point(1), Number(4), words.Length > 5 && words[5] != "immune" ? Number(5) : (float?)null, words.Last() == "immune"));
                    break;
                case "wall": Box(Point(1), Point(4)); break;
                // Only the stats are recalculated. Current health stays as it was, so raising max
                // health does not heal.
                case "level": survivor.level = Number(1); survivor.RecalculateStats(); break;
                case "items": survivor.bonusMaxHealth = Number(1); survivor.RecalculateStats(); break;
                case "hit": Hit(Number(1)); break;
                default: throw new ArgumentException($"no command '{words[0]}': aim, press, release, wait, monster, wall, level, items or hit");
            }
        }
        catch (ArgumentException e)
        {
            // Only ArgumentException is caught. Any other exception ends Run.
            output.WriteLine($"? {e.Message}");
        }
    }

    void Press(string slot, bool down)
    {
        var input = survivor.GetComponent<InputBankTest>();
        switch (slot)
        {
            // The button only stays held. GenericCharacterMain reads the buttons on each step and
            // executes the skills whose buttons are down.
            case "primary": input.skill1.down = down; break;
            case "secondary": input.skill2.down = down; break;
            case "utility": input.skill3.down = down; break;
            case "special": input.skill4.down = down; break;
            default: throw new ArgumentException($"no skill '{slot}': primary, secondary, utility or special");
        }
    }

    // Runs the game, keeping the aim on the aimed point, then prints the survivor and every monster.
    void Wait(float seconds)
    {
        var input = survivor.GetComponent<InputBankTest>();
        // The step count is round(seconds / fixedDeltaTime). With a 0.02 s step, "wait 1" runs 50
        // steps. A wait under half a step runs none, but still prints.
        for (int step = 0; step < Math.Round(seconds / Time.fixedDeltaTime); step++)
        {
            if (aimPoint.HasValue)
                input.aimDirection = (aimPoint.Value - input.aimOrigin).normalized;
            Engine.Step();
        }
        var skills = survivor.GetComponent<SkillLocator>().allSkills;
        // Invariant formatting prints a "." decimal point in every locale. The state is the type
        // name of the machine's current state, and is empty before the first step enters one.
        output.WriteLine(Describe("Pyke", survivor) + Invariant($", damage {survivor.damage:0.##}, attack speed {survivor.attackSpeed:0.##}, move speed {survivor.moveSpeed:0.##}, armor {survivor.armor:0.##}, ")
            + string.Join(", ", slots.Select((slot, i) => $"{slot} {skills[i].stock}")) + $", state {survivor.GetComponent<EntityStateMachine>().state?.GetType().Name}");
        for (int i = 0; i < monsters.Count; i++)
            output.WriteLine(Describe($"monster {i + 1}", monsters[i]));
    }

    /// <summary>
    /// ContentManager.buffDefs is indexed by buffIndex. This works because LoadContent sets each
    /// buff's index to its position in that array.
    /// </summary>
    static string Describe(string name, CharacterBody body) => Invariant($"{name} at {body.transform.position}, health {body.healthComponent.health:0.#}/{body.maxHealth:0.#}")
        + string.Concat(body.timedBuffs.Select(buff => Invariant($", {ContentManager.buffDefs[(int)buff.buffIndex].name} {buff.timer:0.0}s")));

    static CharacterBody Monster(Vector3 position, float maxHealth, float? health, bool immune)
    {
        var monster = new GameObject("Monster") { transform = { position = position } };
        // The health component is added before the body because CharacterBody.Awake writes the
        // health component's health.
        var healthComponent = monster.AddComponent<HealthComponent>();
        var body = monster.AddComponent<CharacterBody>();
        body.teamIndex = TeamIndex.Monster;
        body.baseMaxHealth = maxHealth;
        body.bodyFlags = immune ? CharacterBody.BodyFlags.ImmuneToExecutes : CharacterBody.BodyFlags.None;
        // At level 1 with no level growth, maxHealth comes out equal to the given maxHealth.
        body.RecalculateStats();
        // Health is set after the stats so that it overrides what Awake set before baseMaxHealth
        // was known.
        healthComponent.health = health ?? maxHealth;
        monster.AddComponent<CharacterMotor>();
        // The hurt box sits on the entityPrecise layer, 1 m up, the same as the survivor's.
        // Overlap attacks and this class's bullets both find it.
        var hurtBox = new GameObject("HurtBox") { layer = LayerIndex.entityPrecise.intVal, transform = { parent = monster.transform, localPosition = Vector3.up } };
        hurtBox.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        hurtBox.AddComponent<HurtBox>().healthComponent = healthComponent;
        return body;
    }

    /// <summary>
    /// Walls sit on the world layer. The CharacterMotor ground ray and the bullets in Hit both stop
    /// on it.
    /// </summary>
    static void Box(Vector3 center, Vector3 size)
        => new GameObject("Wall") { layer = LayerIndex.world.intVal, transform = { position = center } }.AddComponent<BoxCollider>().size = size;

    // The first living monster shoots at the survivor's core.
    void Hit(float damage)
    {
        // This picks the first monster, in the order added, that is still alive. With none alive,
        // the command prints "? no living monster to hit with".
        var monster = monsters.FirstOrDefault(body => body.healthComponent.alive) ?? throw new ArgumentException("no living monster to hit with");
        // The shot aims from the monster's core to the survivor's core. The mask includes world,
        // so a wall in between takes the shot and the survivor is not damaged.
        new BulletAttack
        {
            owner = monster.gameObject,
            weapon = monster.gameObject,
            origin = monster.corePosition,
            aimVector = survivor.corePosition - monster.corePosition,
            maxDistance = 1000,
            damage = damage,
            hitMask = LayerIndex.entityPrecise.mask | LayerIndex.world.mask
        }.Fire();
    }
}
