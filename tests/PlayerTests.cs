/*
 * Drives a hosted player through walking, running, stamina, jumping, looking, damage, saving,
 * animation, the host console and scene parenting with scripted input lines. After each step the
 * tests check positions, component fields and UI text. Each test builds its own Play, so every
 * case starts from a fresh scene and a temporary save folder. The last test instead launches the
 * built example as a separate process and reads the scripts it writes.
 */
using System.Diagnostics;
using System.IO;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests
{
    static Vector3 HostAt(Play play) => play.Host.transform.position;

    [Fact]
    public void WalkRunJumpAndLook()
    {
        // Walking backward with S for one second should end near z = -4.9. The next step compares
        // its run against this distance.
        var play = new Play().Hosted().Lines("wait 1 S");
        Assert.InRange(HostAt(play).z, -5.1f, -4.7f);

        var stats = play.Host.GetComponent<PlayerStats>();
        // Holding LeftShift for another second should move about 10 more units, from about -4.9 to
        // about -14.8. That is about twice the walking distance, and it should drain stamina from
        // its full 50 to about 45.
        play.Lines("wait 1 S LeftShift");
        Assert.InRange(HostAt(play).z, -15.1f, -14.5f);
        Assert.InRange(stats.stamina, 44.9f, 45.2f);
        // Stamina should stay near 45 for 0.9 s after running stops, so regeneration waits first.
        // By 1.5 s it should have started, and one more second should restore the full 50 on the
        // slider.
        play.Lines("wait 0.9");
        Assert.InRange(stats.stamina, 44.9f, 45.2f);
        play.Lines("wait 0.6");
        Assert.InRange(stats.stamina, 47f, 48.5f);
        play.Lines("wait 1");
        Assert.Equal(50f, play.Find<Slider>("staminaSlider").value);

        // The rest height is y = 1, as checked after landing, so y above 2 after 0.3 s means the
        // jump has left the ground.
        play.Lines("Space", "wait 0.3");
        float height = HostAt(play).y;
        Assert.True(height > 2f);
        // A second Space while in the air must not raise the vertical speed to 6 or more.
        play.Lines("Space", "");
        Assert.True(play.Host.GetComponent<Rigidbody>().velocity.y < 6f);
        play.Lines("wait 2");
        Assert.InRange(HostAt(play).y, 0.99f, 1.01f);

        // Tab should lock the cursor. The final checks need the body to face almost exactly +x,
        // with the upward look applied to the head rather than tilting the body.
        play.Lines("MouseX=90", "Tab", "MouseX=90 MouseY=30");
        Assert.True(play.Host.transform.forward.x > 0.99f);
        Assert.True(play.Host.GetComponent<PlayerController>().head.forward.y > 0.4f);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void NoRunningWithoutStamina()
    {
        var play = new Play().Hosted();
        // Stamina is set to zero directly, so the one-second Shift run should cover only the
        // walking distance from the first test.
        play.Host.GetComponent<PlayerStats>().stamina = 0f;
        play.Lines("wait 1 S LeftShift");
        Assert.InRange(HostAt(play).z, -5.1f, -4.7f);
    }

    [Fact]
    public void DamageShowsTheOverlayAndDeathRespawns()
    {
        var play = new Play().Hosted().Lines("wait 0.5 D");
        var stats = play.Host.GetComponent<PlayerStats>();
        // Health starts at 5, so 2 damage should leave 3. The empty line lets a frame run before
        // the slider and overlay are read.
        stats.TakeDamage(2f);
        play.Lines("");
        Assert.Equal(3f, play.Find<Slider>("healthSlider").value);
        Assert.True(stats.redScreenOverlay.color.a > 0.4f);
        // Within one second the red overlay should fade fully to clear.
        play.Lines("wait 1");
        Assert.Equal(Color.clear, stats.redScreenOverlay.color);

        // The remaining 3 damage brings health to 0. The player should then respawn at (1, 1, 1),
        // with health and the slider back at 5.
        stats.TakeDamage(3f);
        play.Lines("wait 0.5");
        Assert.Equal(new Vector3(1f, 1f, 1f), HostAt(play));
        Assert.Equal(5f, stats.health);
        Assert.Equal(5f, play.Find<Slider>("healthSlider").value);
    }

    [Fact]
    public void MoneyIsKeptBetweenStarts()
    {
        // Both runs use the nested save path, so the second start can only show 10 if the first
        // run stored it there.
        string folder = Path.Combine(Directory.CreateTempSubdirectory("goida").FullName, "save");
        // A short walk forward and then E should pick up something worth 10. The quit command ends
        // the first run before the second one starts.
        var first = new Play(folder).Hosted("").Lines("wait 0.2 W", "E");
        Assert.Equal("VHS: 10", first.Text("moneyText"));
        first.Lines("quit");

        var second = new Play(folder).Hosted("");
        Assert.Equal("VHS: 10", second.Text("moneyText"));
    }

    [Fact]
    public void AnimatorFollowsIdleWalkRiderAndPickUp()
    {
        var play = new Play().Hosted().Lines("");
        Animator animator = play.Host.GetComponentInChildren<Animator>();
        Assert.True(animator.GetBool("idle"));
        play.Lines("wait 0.5 A");
        Assert.False(animator.GetBool("idle"));

        // After a short walk forward, E should start a pick-up that sets isPickUp. Pressing C half
        // a second later should clear it.
        play.Lines("wait 0.1 A", "wait 0.2 W", "E", "");
        Assert.True(animator.GetBool("isPickUp"));
        play.Lines("wait 0.5", "C");
        Assert.False(animator.GetBool("isPickUp"));

        // Turning off movement from code should switch the animator to Rider and leave idle off.
        play.Host.GetComponent<PlayerController>().SetMovement(false);
        play.Lines("");
        Assert.True(animator.GetBool("Rider"));
        Assert.False(animator.GetBool("idle"));
    }

    [Fact]
    public void HostConsoleCommands()
    {
        // The join command adds a second client, so the console's player list should count two,
        // with the host first.
        var play = new Play().Hosted("Anna").Lines("join", "Y");
        Assert.Contains("Online players (2):\n- Anna\n- Player", play.Text("consoleOutput"));
        GameObject panel = play.Host.GetComponent<HostConsole>().consolePanel;
        // The panel should still be open after another Y here. Only when the input field is
        // emptied should Y close it at the end.
        play.Lines("", "Y");
        Assert.True(panel.activeSelf);

        play.Lines("type consoleInput help", "type consoleInput tp", "type consoleInput dance");
        string output = play.Text("consoleOutput");
        Assert.Contains("- players - показать список игроков онлайн", output);
        Assert.Contains("> tp\nUsage: tp [all|nickname] [x y z]", output);
        Assert.Contains("> dance\nUnknown command. Type 'help' for commands list", output);

        // The tp command takes a target and then three coordinates. With the target all, the host
        // should land exactly on the given point.
        play.Lines("type consoleInput tp all 5 1 5");
        Assert.Equal(new Vector3(5f, 1f, 5f), HostAt(play));
        // ANN is an upper-case prefix of the host's name, and it should still find that player.
        play.Lines("type consoleInput tp ANN -5 1 5");
        Assert.Equal(new Vector3(-5f, 1f, 5f), HostAt(play));
        Assert.Contains("Teleported player: Anna", play.Text("consoleOutput"));
        play.Lines("type consoleInput tp nobody 1 1 1");
        Assert.Contains("Player 'nobody' not found", play.Text("consoleOutput"));
        play.Lines("type consoleInput", "Y");
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void ParentAssignerTakesItsChildWhenSpawned()
    {
        var play = new Play();
        // Before hosting, the assigned child has no parent. Spawning should move it under the
        // assigner with a zero local offset.
        Assert.Null(play.Scene.assignedChild.transform.parent);
        play.Hosted();
        Assert.Equal(play.Scene.parentAssigner.transform, play.Scene.assignedChild.transform.parent);
        Assert.Equal(Vector3.zero, play.Scene.assignedChild.transform.localPosition);
    }

    [Fact]
    public void UpdateAndRestartWriteTheirScripts()
    {
        string dir = System.AppContext.BaseDirectory;
        // Runs the built example as its own process, with HOME set to an empty temporary folder,
        // and sends it line commands through standard input.
        var start = new ProcessStartInfo(Path.Combine(dir, "GoidaGameExample"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        start.Environment["HOME"] = Directory.CreateTempSubdirectory("goida").FullName;
        using (Process example = Process.Start(start))
        {
            example.StandardInput.WriteLine("click Update");
            example.StandardInput.WriteLine("click Restart");
            // Closing standard input ends the command stream. All output is read before
            // WaitForExit, so a full output pipe cannot stall the child process.
            example.StandardInput.Close();
            string printed = example.StandardOutput.ReadToEnd();
            example.WaitForExit();
            Assert.Contains("updateStatus: Начинаем обновление...", printed);
            // The run must print an error of type Win32Exception as well as the update status.
            Assert.Contains("Error: Win32Exception", printed);
        }
        string update = File.ReadAllText(Path.Combine(dir, "update.bat"));
        string restart = File.ReadAllText(Path.Combine(dir, "restart.bat"));
        // The scripts are deleted before the assertions, so a failing check does not leave them
        // next to the test binaries.
        File.Delete(Path.Combine(dir, "update.bat"));
        File.Delete(Path.Combine(dir, "restart.bat"));
        Assert.Contains($"-Uri 'https://github.com/Dorvino/GoidaGame/archive/refs/heads/main.zip' -OutFile '{Path.Combine(dir, "update_temp.zip")}'", update);
        // BaseDirectory ends with a separator, which the expected extraction path leaves off.
        Assert.Contains($"-DestinationPath '{dir.TrimEnd('/')}' -Force", update);
        Assert.Contains("start \"\" \"GoidaGeme.exe\"", update);
        Assert.Contains("start \"\" \"GoidaGeme.exe\"", restart);
    }
}
