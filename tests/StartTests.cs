/*
 * Checks what a player sees from the start menu onward: hosting, the remembered name, a failed
 * join, a second joined client and name tags turning toward the local camera. Each test drives a
 * fresh Play through line commands, then reads scene objects, components and UI text.
 */
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void HostingSpawnsTheLocalPlayerWithItsNameAndHud()
    {
        var play = new Play().Hosted("Anna");

        Assert.Equal("Host Started", play.Text("statusText"));
        Assert.True(play.Host.GetComponent<NetworkIdentity>().isLocalPlayer);
        Assert.Equal("Anna", play.Host.GetComponentInChildren<TextMeshPro>().text);
        // A new host should show zero money, full health of 5 and full stamina of 50 on its own
        // HUD.
        Assert.Equal("VHS: 0", play.Text("moneyText"));
        Assert.Equal(5f, play.Find<Slider>("healthSlider").value);
        Assert.Equal(50f, play.Find<Slider>("staminaSlider").value);
    }

    [Fact]
    public void TheNameIsRememberedAndAnEmptyFieldKeepsIt()
    {
        // The quit command must stop the engine. The second Play reuses the first one's folder, so
        // it reads the stored name back into the field.
        var first = new Play().Hosted("Boris").Lines("quit");
        Assert.False(Engine.isRunning);

        var second = new Play(first.folder);
        Assert.Equal("Boris", second.Find<TMP_InputField>("nameInput").text);
        // The name field is emptied before hosting, and the player should still get the stored
        // name.
        second.Lines("type nameInput", "click Host");
        Assert.Equal("Boris", second.Host.GetComponent<PlayerNameDisplay>().playerName);
    }

    [Fact]
    public void JoiningWithNoHostFailsAndTheStatusHides()
    {
        var play = new Play().Lines("click Join");
        Assert.Equal("Connecting to Server...", play.Text("statusText"));

        // One more frame should turn the connection attempt into a refused error. About three
        // seconds later the status panel should hide.
        play.Lines("");
        Assert.StartsWith("Network Error: Refused", play.Text("statusText"));

        play.Lines("wait 3.1");
        Assert.False(Play.Field<GameObject>(play.Scene.menu, "connectionStatusPanel").activeSelf);
    }

    [Fact]
    public void AJoinedClientGetsAPlayerWithoutHud()
    {
        var play = new Play().Hosted("Anna").Lines("join", "Y", "type consoleInput players");

        Assert.Equal(2, play.Scene.networkManager.numPlayers);
        Assert.False(play.Joined.GetComponent<NetworkIdentity>().isLocalPlayer);
        Assert.EndsWith("Online players (2):\n- Anna\n- Player\n\n", play.Text("consoleOutput"));
        // The joined player is not local, so no money text is bound and its panel stays off.
        Assert.True(play.Joined.GetComponent<PlayerStats>().moneyText == null);
        Assert.False(play.Joined.GetComponent<LemPered>().panelToDisable.activeSelf);
    }

    [Fact]
    public void NameTagsFaceTheLocalCamera()
    {
        var play = new Play().Hosted().Lines("join", "Tab", "MouseX=90 MouseY=20");

        Transform camera = play.Host.GetComponentInChildren<Camera>().transform;
        Transform tag = play.Joined.GetComponentInChildren<TextMeshPro>().transform;
        // The tag should match the camera's forward direction. The yaw check confirms the camera
        // really turned, so the match isn't just both facing their defaults.
        Assert.True(Vector3.Distance(camera.forward, tag.forward) < 0.01f);
        Assert.True(camera.forward.x > 0.9f);
    }
}
