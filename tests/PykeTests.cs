/*
 * Plays the plugin through the test host's Game. Each test makes a game, feeds it command lines
 * (monster, wall, aim, press, release, hit, wait, level, items) and then checks the health,
 * positions, buffs, skill stock and state of the survivor and monsters. The static constructor
 * calls Game.Load once for the whole class with the test output folder. The assembly attribute
 * runs the tests one at a time, because the engine's object list and Time.fixedTime are static and
 * shared by every game.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Pyke;
using Pyke.States;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The plugin played through the start's host code, with the commands a player would type.
public class PykeTests
{
    static PykeTests() => Game.Load(AppContext.BaseDirectory, TextWriter.Null);

    /// <summary>
    /// Makes a fresh Game with its output discarded and runs the lines in order. The overload below
    /// continues an existing game, so a test can change stats between batches of commands.
    /// </summary>
    static Game Play(params string[] lines) => Play(new Game(TextWriter.Null), lines);

    static Game Play(Game game, params string[] lines)
    {
        foreach (var line in lines)
            game.Execute(line);
        return game;
    }

    /// <summary>
    /// Rounds to one decimal so float drift over fixed steps can't break exact comparisons with
    /// values such as 64f. The results come in the order of game.monsters.
    /// </summary>
    static float[] Health(Game game) => game.monsters.Select(monster => (float)Math.Round(monster.healthComponent.health, 1)).ToArray();
    /// <summary>
    /// Finds a buff by name through its index into ContentManager.buffDefs, so only buffs
    /// registered there can match.
    /// </summary>
    static bool Has(CharacterBody body, string buff) => body.timedBuffs.Any(timedBuff => ContentManager.buffDefs[(int)timedBuff.buffIndex].name == buff);
    /// <summary>
    /// Gives null when no live, active object has that name, and throws if there is more than one.
    /// </summary>
    static Transform Indicator() => Engine.All<Transform>().SingleOrDefault(transform => transform.gameObject.name == "PykeAreaIndicator");

    [Fact]
    public void PluginRegistersTheBundlesContent()
    {
        var pack = ContentManager.allLoadedContentPacks.Single(loaded => loaded.identifier == "Pyke");
        // The network prefabs must be the body prefabs followed by the projectile prefabs, in
        // exactly that order.
        Assert.Equal(pack.bodyPrefabs.Concat(pack.projectilePrefabs), PrefabAPI.networkPrefabs);
        Assert.Equal(new[] { "Slow60", "Cloak", "PykeDamage", "PykeInvisibility" }, ContentManager.buffDefs.Select(buff => buff.name));
        Assert.Same(pack.bodyPrefabs[0], Game.survivorDef.bodyPrefab);
    }

    [Fact]
    public void WithoutTheBundleThePluginStopsAndNoSurvivorLoads()
    {
        // Copies every output file except pykeassetbundle into a temporary folder and runs
        // example.dll there, so the plugin starts without its bundle. Closing standard input gives
        // the host no commands, and the printed lines are then compared in order.
        var folder = Directory.CreateTempSubdirectory().FullName;
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory).Where(file => Path.GetFileName(file) != "pykeassetbundle"))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        var start = Process.Start(new ProcessStartInfo("dotnet", "example.dll") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true });
        start.StandardInput.Close();
        var lines = start.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        Directory.Delete(folder, true);
        Assert.Equal(new[] { "Loading [Pyke 0.1.1]", "Pyke: AssetBundle not found", "Pyke: SoundBank name not provided; skipping",
            "Pyke: AssetBundle not found. Unable to populate", "No loaded content pack holds a survivor (is pykeassetbundle beside Pyke.dll?)" }, lines);
    }

    [Fact]
    public void SurvivorSpawnsRunningPykeMain()
    {
        // 0.1 s is about six fixed steps of 1/60 s, enough for the state machine to have entered
        // its main state.
        var game = Play("wait 0.1");
        Assert.IsType<PykeMain>(game.survivor.GetComponent<EntityStateMachine>().state);
    }

    [Fact]
    public void DisplayStringsCarryTheProjectilesCoefficients()
    {
        var skills = Play().survivor.GetComponent<SkillLocator>();
        Assert.Equal(new[] { "Slash", "Bone Skewer", "Ghostwater Undertow", "Death from Below" }, skills.allSkills.Select(skill => Language.GetString(skill.skillNameToken)));
        Assert.Equal("Gift of the Drowned Ones", Language.GetString(skills.passiveNameToken));
        Assert.Equal("The Assassin", Language.GetString("BLAZER_PYKE_BODY_SUBTITLE"));
        Assert.Contains("dealing <style=cIsDamage>200% damage</style>", Language.GetString(skills.secondary.skillDescriptionToken));
        Assert.Contains("deals <style=cIsDamage>300%</style> damage", Language.GetString(skills.secondary.skillDescriptionToken));
        Assert.Contains("dealing <style=cIsDamage>150%</style> damage", Language.GetString(skills.utility.skillDescriptionToken));
        Assert.StartsWith("...and so he vanished", Language.GetString(Game.survivorDef.mainEndingEscapeFailureFlavorToken));
    }

    [Fact]
    public void BonusMaxHealthTurnsIntoDamageAndHealthIsClamped()
    {
        // The expected damage is base 12, plus 2.4 for each of the two levels above 1, plus 34
        // from the items bonus. Max health stays 176.
        var game = Play("monster 0 0 10 100", "level 3", "items 100");
        Assert.Equal(176, game.survivor.maxHealth);
        Assert.Equal(12 + 2 * 2.4f + 34, game.survivor.damage, 3);
        // Health set to 200 is above the maximum. Dropping to level 1 then clamps it to the new
        // maximum of 110.
        game.survivor.healthComponent.health = 200;
        game.Execute("level 1");
        Assert.Equal(110, game.survivor.healthComponent.health);
        // A monster given 50 bonus max health keeps it all as health (100 + 50 = 150) and gains no
        // damage.
        game.monsters[0].bonusMaxHealth = 50;
        game.monsters[0].RecalculateStats();
        Assert.Equal((150f, 0f), (game.monsters[0].maxHealth, game.monsters[0].damage));
    }

    [Fact]
    public void HitsAreHealedBackAfterSevenSecondsOutOfCombat()
    {
        // The 30-point hit leaves 80 at 6.5 s. After 3 s more, 9.5 s have passed since the hit and
        // health is back to 110.
        var game = Play("monster 0 0 10 100", "hit 30", "wait 6.5");
        Assert.Equal(80, game.survivor.healthComponent.health);
        game.Execute("wait 3");
        Assert.Equal(110, game.survivor.healthComponent.health, 0);
    }

    [Fact]
    public void OnlyTheLastTwelveSecondsOfHitsAreHealed()
    {
        // The hits land at 9.5 s and 15.5 s, and the heal comes 7 s after the last one, at 22.5 s.
        // Only the 20-point hit falls within the 12 s before then, so 110 − 30 − 20 + 20 = 80.
        var game = Play("monster 0 0 10 100", "wait 9.5", "hit 30", "wait 6", "hit 20", "wait 10");
        Assert.Equal(80, game.survivor.healthComponent.health, 0);
    }

    [Fact]
    public void CloakHealsAtOnceAndRejectedHitsAreNotRemembered()
    {
        // The cloak gives back the 30 at once, well before seven seconds. A hit rejected by god
        // mode then adds nothing, so the remembered total stays 0.
        var game = Play("monster 0 0 10 100", "hit 30", "press utility", "wait 2.5");
        Assert.Equal(110, game.survivor.healthComponent.health, 0);
        game.survivor.healthComponent.godMode = true;
        game.Execute("hit 30");
        Assert.Equal(0, game.survivor.GetComponent<PykeComponent>().total);
    }

    [Fact]
    public void SlashHitsInFrontAndChainsWhileHeld()
    {
        // The monster at +2 loses 36 to the first swing (64), and holding the button adds a second
        // 36 by 1.2 s (28). The one at −2 is never hit, and a grounded slash leaves y at 0.
        var game = Play("monster 0 0 2 100", "monster 0 0 -2 100", "press primary", "wait 0.5");
        Assert.Equal(new[] { 64f, 100f }, Health(game));
        game.Execute("wait 0.7");
        Assert.Equal(new[] { 28f, 100f }, Health(game));
        Assert.Equal(0, game.survivor.transform.position.y, 3);
    }

    [Fact]
    public void AnAirborneSlashHitHops()
    {
        // Raised to y 5 beside the monster, the survivor ends more than half a unit above it after
        // the hit.
        var game = Play("monster 0 5 2 100");
        game.survivor.transform.position = new Vector3(0, 5, 0);
        game.Execute("press primary");
        game.Execute("wait 0.4");
        Assert.Equal(new[] { 64f }, Health(game));
        Assert.True(game.survivor.transform.position.y > game.monsters[0].transform.position.y + 0.5f);
    }

    [Fact]
    public void TappedSkewerDamagesAndSlowsWhatItPassesWithinRangeAndIsCaught()
    {
        // A tap deals 24 to the monster at 5 and nothing to the one at 20. The slow has 1.5 to 2 s
        // left, and by 1.5 s later no skewer remains.
        var game = Play("monster 0 0 5 100", "monster 0 0 20 100", "aim 0 1 10", "press secondary", "wait 0.05", "release secondary", "wait 0.5");
        Assert.Equal(new[] { 76f, 100f }, Health(game));
        Assert.InRange(game.monsters[0].timedBuffs.Single(buff => buff.buffIndex == RoR2Content.Buffs.Slow60.buffIndex).timer, 1.5f, 2);
        game.Execute("wait 1.5");
        Assert.Empty(Engine.All<SkewerComponent>());
        // At double attack speed the return covers more than the catch radius in a step.
        game = Play("aim 0 1 10");
        game.survivor.baseAttackSpeed = 2;
        game.survivor.RecalculateStats();
        Play(game, "press secondary", "wait 0.05", "release secondary", "wait 1.5");
        Assert.Empty(Engine.All<SkewerComponent>());
    }

    [Fact]
    public void SkewerSlowKeepsOneStackAndTheSkewerTurnsBackBeforeAWall()
    {
        // The wall at 8 stands between the two monsters. Two throws 4.5 s apart take 24 twice from
        // the nearer one (100 → 52), yet it carries a single timed buff.
        var game = Play("wall 0 1 8 4 4 0.5", "monster 0 0 5 100", "monster 0 0 10 100", "aim 0 1 10",
            "press secondary", "wait 0.05", "release secondary", "wait 4.5", "press secondary", "wait 0.05", "release secondary", "wait 1");
        Assert.Equal(new[] { 52f, 100f }, Health(game));
        Assert.Single(game.monsters[0].timedBuffs);
    }

    [Fact]
    public void HeldHarpoonHitsTheFirstTargetPullsItAndReturns()
    {
        // The harpoon takes 36 from the monster at 10 and stops there, so the one at 14 stays at
        // 100. The hit monster is pulled to between 1 and 4.
        var game = Play("monster 0 0 10 100", "monster 0 0 14 100", "aim 0 1 10", "press secondary", "wait 0.4", "release secondary", "wait 1.5");
        Assert.Equal(new[] { 64f, 100f }, Health(game));
        Assert.InRange(game.monsters[0].transform.position.z, 1, 4);
        Assert.Empty(Engine.All<HarpoonComponent>());
    }

    [Fact]
    public void HarpoonTurnsBackAtAWall()
    {
        // The wall at 6 lies before the monster at 10, so the monster is never reached.
        var game = Play("wall 0 1 6 4 4 0.5", "monster 0 0 10 100", "aim 0 1 10", "press secondary", "wait 0.4", "release secondary", "wait 1.5");
        Assert.Equal(new[] { 100f }, Health(game));
        Assert.Empty(Engine.All<HarpoonComponent>());
    }

    [Fact]
    public void GhostwaterDashesUnhurtCloakedAndItsPhantomReturnsThroughTargets()
    {
        // A 10-point hit during the dash is ignored, and by 0.5 s the survivor is at z ≈ 12.6 with
        // move speed 8.75 and armor 30.
        var game = Play("monster 0 0 6 100", "monster 0 0 30 100", "aim 0 1 20", "press utility", "wait 0.1", "release utility", "hit 10");
        var body = game.survivor;
        Assert.Equal(110, body.healthComponent.health);
        game.Execute("wait 0.5");
        Assert.Equal(12.6f, body.transform.position.z, 1);
        Assert.True(Has(body, "PykeInvisibility") && body.hasCloakBuff);
        Assert.Equal((8.75f, 30f), (body.moveSpeed, body.armor));
        game.Execute("hit 10");
        // 10 / 1.3 is the 10-point hit scaled by 100 / (100 + 30) for 30 armor.
        Assert.Equal(110 - 10 / 1.3f, body.healthComponent.health, 3);
        // Returning, the phantom takes 18 from the monster at 6, which it passed; the one at 30 is
        // untouched.
        game.Execute("wait 2");
        Assert.Equal(new[] { 82f, 100f }, Health(game));
        Assert.Empty(Engine.All<PhantomController>());
    }

    [Fact]
    public void ASkillUsedWhileInvisibleTurnsTheRestIntoTheDamageBuff()
    {
        // Using a skill while invisible removes both invisibility and cloak and leaves a single
        // damage buff with 4.5 to 5 s left. Damage becomes 12 × 1.3 = 15.6 and attack speed 1.3.
        var body = Play("aim 0 1 20", "press utility", "wait 0.1", "release utility", "wait 1", "press primary", "wait 0.1").survivor;
        Assert.False(Has(body, "PykeInvisibility") || body.hasCloakBuff);
        Assert.True(Has(body, "PykeDamage"));
        Assert.InRange(body.timedBuffs.Single().timer, 4.5f, 5);
        Assert.Equal((15.6f, 1.3f), ((float)Math.Round(body.damage, 3), (float)Math.Round(body.attackSpeed, 3)));
    }

    [Fact]
    public void DeathFromBelowTeleportsToTheIndicatorAndStrikesTheX()
    {
        // Aimed at 8, the indicator sits at 7.5. After the strike, the monsters at (0, 8) and (3,
        // 11) lose 120 each, while the one at (3, 8), off the X, keeps 200, and the charge is
        // spent.
        var game = Play("monster 0 0 8 200", "monster 3 0 11 200", "monster 3 0 8 200", "aim 0 1 8", "press special", "wait 0.2");
        Assert.Equal(7.5f, Indicator().position.z, 3);
        game.Execute("release special");
        game.Execute("wait 1.2");
        Assert.Equal(7.5f, game.survivor.transform.position.z, 1);
        Assert.Equal(new[] { 80f, 80f, 200f }, Health(game));
        Assert.Equal(0, game.survivor.GetComponent<SkillLocator>().special.stock);
    }

    [Fact]
    public void DeathFromBelowExecutesUnlessImmuneAndAKillGivesTheChargeBack()
    {
        // Both monsters are at 150 of 2000, as the immune one's 150 − 120 = 30 shows. Through 50
        // armor the 120 would be only 80, so the other one's 0 comes from the execute, and that
        // kill restores the charge.
        var game = Play("monster 0 0 8 2000 150", "monster 0 0 8.5 2000 150 immune", "aim 0 1 8");
        game.monsters[0].baseArmor = 50;
        game.monsters[0].RecalculateStats();
        Play(game, "press special", "wait 0.2", "release special", "wait 1.2");
        Assert.Equal(new[] { 0f, 30f }, Health(game));
        Assert.Equal(1, game.survivor.GetComponent<SkillLocator>().special.stock);
    }

    [Fact]
    public void DeathFromBelowReleasedOnAWallGivesTheChargeBackAndEnds()
    {
        // A wall at the aimed point shows no indicator. Releasing then refunds the charge and
        // returns to PykeMain without moving the survivor.
        var game = Play("wall 0 1 5 4 4 1", "aim 0 1 5", "press special", "wait 0.2");
        Assert.Null(Indicator());
        game.Execute("release special");
        game.Execute("wait 0.1");
        Assert.Equal(1, game.survivor.GetComponent<SkillLocator>().special.stock);
        Assert.IsType<PykeMain>(game.survivor.GetComponent<EntityStateMachine>().state);
        Assert.Equal(0, game.survivor.transform.position.z);
    }
}
