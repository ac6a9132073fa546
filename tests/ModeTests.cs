/*
 * Covers the console-started Lem tag game, the Lem freeze skill, the stats board and
 * hide-and-seek. Roles are chosen at random, so tests call Random.InitState(1) right before the
 * starting command to make the host's role fixed. Saves go to play.folder, and a new Play on that
 * folder checks that stats saved at round end are loaded.
 */
using System.IO;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ModeTests
{
    // A Lem round of the given length; the seed fixes the random pick so that the host is the Lem.
    static Play LemRound(int seconds)
    {
        // Y outside the skin zone opens the console that takes the lem command.
        var play = new Play().Hosted().Lines("join", "Y");
        Random.InitState(1);
        return play.Lines($"type consoleInput lem {seconds}", "");
    }

    /// <summary>
    /// Each spawn point holds one marker; its prefab name shows whether that player counts as Lem.
    /// </summary>
    static string Marker(GameObject player) => Play.Field<Transform>(player.GetComponent<LemPered>(), "spawnPoint").GetChild(0).name;

    [Fact]
    public void LemCommandStartsARoundAndPrintsItsUsage()
    {
        // lem without seconds must print its usage and start nothing.
        var play = new Play().Hosted().Lines("join", "Y", "type consoleInput help", "type consoleInput lem");
        Assert.Contains("- lem [seconds] - начать игру в Лема", play.Text("consoleOutput"));
        Assert.EndsWith("> lem\nUsage: lem [seconds]\n", play.Text("consoleOutput"));
        Assert.False(play.Host.GetComponent<LemPered>().IsGouGame);

        // With seconds, every player enters the round, exactly one becomes Lem, and the first
        // player's game is active.
        play.Lines("type consoleInput lem 90");
        var lems = play.Scene.Players.Select(p => p.GetComponent<LemPered>()).ToList();
        Assert.All(lems, l => Assert.True(l.IsGouGame));
        Assert.Single(lems, l => l.Lem);
        Assert.True(lems[0].isGameActive);
    }

    [Fact]
    public void LemRoundShowsTimersPassesLemAndEnds()
    {
        var play = LemRound(62);
        var host = play.Host.GetComponent<LemPered>();
        var joined = play.Joined.GetComponent<LemPered>();
        Assert.True(host.Lem);
        // The host, as Lem, sees a white game timer reading 01:01, the Lem overlay and the Lem
        // marker.
        Assert.Equal("Game: 01:01", play.Text("gameTimer"));
        Assert.Equal("Lem True: 00:00", play.Text("lemTrueTimer"));
        Assert.Equal(Color.white, play.Find<TMP_Text>("gameTimer").color);
        Assert.True(play.Find<Image>("lemOverlay").gameObject.activeInHierarchy);
        Assert.Equal("LemMarker(Clone)", Marker(play.Host));
        Assert.Equal("NonLemMarker(Clone)", Marker(play.Joined));

        // With both players at (0, 1, 17), after 3 s the timer turns red and the chase prompt
        // shows.
        play.Lines("type consoleInput tp all 0 1 17", "wait 3");
        Assert.Equal(Color.red, play.Find<TMP_Text>("gameTimer").color);
        Assert.Equal("Догони его...", play.Text("nearbyPlayerText"));
        // E near the other player passes Lem: roles swap, and the host loses the overlay and gets
        // the non-Lem marker.
        play.Lines("E", "");
        Assert.True(joined.Lem);
        Assert.False(host.Lem);
        Assert.False(play.Host.GetComponentsInChildren<Image>(true).First(i => i.name == "lemOverlay").gameObject.activeSelf);
        Assert.Equal("NonLemMarker(Clone)", Marker(play.Host));

        // When the round ends the mode stops, the timer hides, the host has 50 VHS and is near (1,
        // 1, 1), and the joined player's stats are saved under its netId.
        play.Lines("wait 59");
        Assert.False(host.IsGouGame);
        Assert.False(Play.Field<TMP_Text>(host, "gameTimerText").gameObject.activeSelf);
        Assert.Equal("VHS: 50", play.Text("moneyText"));
        Assert.True(Vector3.Distance(new Vector3(1f, 1f, 1f), play.Host.transform.position) < 1.01f);
        Assert.True(File.Exists(Path.Combine(play.folder, $"playerStats_{joined.netId}.dat")));
        Assert.InRange(joined.lemTrueTime, 58f, 59f);

        // A fresh game on the same folder loads the host's times: about 3 s as Lem and 58 to 59 s
        // not.
        var next = new Play(play.folder).Hosted();
        var loaded = next.Host.GetComponent<LemPered>();
        Assert.InRange(loaded.lemTrueTime, 3f, 3.2f);
        Assert.InRange(loaded.lemFalseTime, 58f, 59f);
    }

    [Fact]
    public void LemAbilityFreezesAPlayerInViewAfterItsCooldown()
    {
        var play = new Play().Hosted().Lines("join", "Y");
        // The skill icon appears only once the host becomes Lem.
        GameObject icon = play.Host.GetComponent<DisableRigidbodyAbility>().SkilIcon;
        Assert.False(icon.activeSelf);

        Random.InitState(1);
        // X right after the round starts must not freeze the joined player; after 10 s it must
        // freeze it without gravity, start a 15 s cooldown and release it about 5 s later.
        play.Lines("type consoleInput lem 120", "type consoleInput tp all 0 1 17", "X");
        var body = play.Joined.GetComponent<Rigidbody>();
        Assert.True(icon.activeSelf);
        Assert.False(body.isKinematic);

        play.Lines("wait 10", "X");
        Assert.True(body.isKinematic);
        Assert.False(body.useGravity);
        Assert.Equal("15", play.Text("lemSkillCooldown"));
        play.Lines("wait 5.1");
        Assert.False(body.isKinematic);
        Assert.True(body.useGravity);
    }

    [Fact]
    public void StatsBoardListsPlayersRichestFirst()
    {
        // The host, named Anna, collects 10 VHS; the joined player, named Player, is set to 20.
        var play = new Play().Hosted("Anna").Lines("join", "wait 0.2 W", "E");
        play.Joined.GetComponent<PlayerStats>().money = 20f;
        play.Lines("P", "");
        var ui = play.Host.GetComponent<PlayerStatsUI>();
        Assert.True(ui.statsPanel.activeSelf);
        // Each row joins its texts with " | ", and rows must be sorted by money, highest first.
        string[] rows = ui.statsContainer.Cast<Transform>()
            .Select(row => string.Join(" | ", row.GetComponentsInChildren<TMP_Text>().Select(t => t.text))).ToArray();
        Assert.Equal(new[]
        {
            "Player | Money: 20 | Lem time: 00:00 | Non-lem time: 00:00",
            "Anna | Money: 10 | Lem time: 00:00 | Non-lem time: 00:00"
        }, rows);

        // P toggles the board off again.
        play.Lines("P");
        Assert.False(ui.statsPanel.activeSelf);
    }

    [Fact]
    public void HideAndSeekStartsWhenEveryoneIsInTheZone()
    {
        var play = new Play().Hosted();
        // Ten barrels and crates must be spawned within z 30..40.
        var props = Object.FindObjectsOfType<NetworkIdentity>().Where(i => i.name == "Barrel(Clone)" || i.name == "Crate(Clone)").ToList();
        Assert.Equal(10, props.Count);
        Assert.All(props, p => Assert.InRange(p.transform.position.z, 30f, 40f));

        // Two players join, then one is removed from the server's connections and destroyed,
        // leaving two players.
        play.Lines("join", "join", "Y");
        GameObject leaving = play.Scene.Players.Last();
        NetworkServer.connections.Remove(leaving.GetComponent<NetworkIdentity>().connectionToClient.connectionId);
        NetworkServer.Destroy(leaving);
        Random.InitState(1);
        // Teleporting everyone to (-1, 1, 19) puts all in the zone; with seed 1 the host hides and
        // the joined player seeks, each placed within 3 of its side's point.
        play.Lines("type consoleInput tp all -1 1 19", "Y", "");
        var hider = play.Host.GetComponent<HideSikeManager>();
        var seeker = play.Joined.GetComponent<HideSikeManager>();
        Assert.True(hider.GameStart && !hider.seek);
        Assert.True(seeker.GameStart && seeker.seek);
        Assert.True(Vector3.Distance(play.Host.transform.position, new Vector3(-12f, 1f, 20f)) <= 3.01f);
        Assert.True(Vector3.Distance(play.Joined.transform.position, new Vector3(12f, 1f, 20f)) <= 3.01f);

        // The hider shows its disguise and hides its first normal object, and the seeker does the
        // reverse.
        GameObject hideObject = Play.Field<GameObject>(hider, "hideobject");
        Assert.True(hideObject.activeSelf);
        Assert.False(Play.Field<GameObject[]>(hider, "objectsToHide")[0].activeSelf);
        Assert.False(Play.Field<GameObject>(seeker, "hideobject").activeSelf);
        Assert.True(Play.Field<GameObject[]>(seeker, "objectsToHide")[0].activeSelf);

        // Alpha1 cycles the disguise; after these keys only the second child is shown.
        play.Lines("Alpha1", "", "Alpha1");
        Assert.Equal(new[] { false, true, false }, hideObject.transform.Cast<Transform>().Select(t => t.gameObject.activeSelf));

        // Tab frees the camera: forward.x of 0.5 equals sin 30°, a 30° turn, while the body still
        // faces world forward.
        play.Lines("Tab", "MouseX=30");
        Assert.InRange(play.Host.GetComponentInChildren<Camera>().transform.forward.x, 0.49f, 0.51f);
        Assert.Equal(Vector3.forward, play.Host.transform.forward);
    }
}
