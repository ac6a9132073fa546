/*
 * Drives a hosted game through scripted input lines and checks each ability and the bike by the
 * scene state they leave behind: parenting, rigidbody flags, animator bools, cooldown texts and
 * spawned objects. Each test builds its own Play. The helpers take a Play and return it, so a test
 * can pick a skin, teleport and keep feeding lines. The assertions below link each skin number,
 * the Alpha key pressed in the zone, to one ability: 1 grappling hook, 2 invisibility push, 3
 * steal, 4 anchor, 5 jump pad. Positions are compared within small tolerances rather than exactly.
 */
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using Xunit;

public class AbilityTests
{
    // Walks into the skin story zone and chooses skin n there, then leaves view mode.
    static Play WithSkin(int n, Play play = null) =>
        (play ?? new Play().Hosted()).Lines("wait 1.2 A", "Y", $"Alpha{n}", "", "Y", "wait 0.5 S");

    // Opens the host's console (outside the skin zone, where Y also means view mode), teleports, closes it.
    static Play Teleport(Play play, float x, float z) => play.Lines("Y", $"type consoleInput tp all {x} 1 {z}", "type consoleInput", "Y");

    /// <summary>
    /// Compares at height 1, the height the Teleport helper always uses, so callers pass only x and
    /// z.
    /// </summary>
    static bool At(Play play, float x, float z) => Vector3.Distance(new Vector3(x, 1f, z), play.Host.transform.position) < 0.01f;

    /// <summary>
    /// Single() throws if the host holds none or more than one such component, so a missing or
    /// duplicated ability fails the test; passing true also searches inactive skin models.
    /// </summary>
    static T Skin<T>(Play play) where T : Component => play.Host.GetComponentsInChildren<T>(true).Single();

    [Fact]
    public void BikeIsMountedDrivenAndLeft()
    {
        // After the approach to the bike and F, the host must sit on the seat, be unable to move
        // and play the Rider animation.
        var play = new Play().Hosted().Lines("wait 1.2 D", "F", "");
        BikeController bike = play.Scene.bike;
        Animator playerAnimator = play.Host.GetComponentInChildren<Animator>();
        // Mounting reparents the host under the seat, so the host's transform follows the bike.
        Assert.Equal(bike.playerSeat, play.Host.transform.parent);
        Assert.False(play.Host.GetComponent<PlayerController>().canMove);
        Assert.True(playerAnimator.GetBool("Rider"));

        // Holding W for a second must carry the bike past x = -5 with isMoving set, and the host
        // must stay within 0.01 of the seat.
        play.Lines("wait 1 W");
        Assert.True(bike.transform.position.x < -5f);
        Assert.True(bike.animator.GetBool("isMoving"));
        Assert.True(Vector3.Distance(bike.playerSeat.position, play.Host.transform.position) < 0.01f);
        // Half a second of D must swing the bike's right axis mostly onto negative z.
        play.Lines("wait 0.5 D");
        Assert.True(bike.transform.right.z < -0.5f);
        // With no keys held the bike must fall back to idle.
        play.Lines("", "");
        Assert.True(bike.animator.GetBool("isIdle"));

        // A second F dismounts: no parent, host within 0.1 of the exit point, movement and the
        // Rider flag restored.
        play.Lines("F", "");
        Assert.Null(play.Host.transform.parent);
        Assert.True(Vector3.Distance(bike.bikeExitPoint.position, play.Host.transform.position) < 0.1f);
        Assert.True(play.Host.GetComponent<PlayerController>().canMove);
        Assert.False(playerAnimator.GetBool("Rider"));
    }

    [Fact]
    public void RidingStopsHookStealAndAnchor()
    {
        // Each ability is tried while mounted at (5.5, 0). A hook fired from the seat must not
        // latch; isHooked is read through Play.Field by its field name.
        var hook = Teleport(WithSkin(1), 5.5f, 0f).Lines("F", "", "MouseY=-10", "Q");
        Assert.False(Play.Field<bool>(Skin<GrapplingHook>(hook), "isHooked"));

        // A steal from the seat must leave the host on the seat and start no cooldown, so the
        // cooldown text stays empty.
        var steal = Teleport(WithSkin(3), 5.5f, 0f).Lines("F", "", "Q", "");
        Assert.Equal(steal.Scene.bike.playerSeat, steal.Host.transform.parent);
        Assert.Equal("", steal.Text("stealCooldown"));

        // Z from the seat must place no Anchor anywhere in the scene.
        Teleport(WithSkin(4), 5.5f, 0f).Lines("F", "", "Z", "");
        Assert.Empty(Object.FindObjectsOfType<Anchor>());
    }

    [Fact]
    public void SkinsAreChosenInViewModeInsideTheZoneOnly()
    {
        // Outside the zone Y opens the console, so Alpha2 must change nothing: view mode stays off
        // and model 0 stays on.
        var play = new Play().Hosted().Lines("Y", "Alpha2", "");
        var switcher = Skin<PlayerModelSwitcher>(play);
        Assert.False(Play.Field<bool>(switcher, "isInViewMode"));
        Assert.True(switcher.playerModels[0].activeSelf);

        // The first Y closes that console; only inside the zone does Y enter view mode.
        play.Lines("Y", "wait 1.2 A", "Y");
        Transform camera = switcher.playerCamera;
        Assert.True(Play.Field<bool>(switcher, "isInViewMode"));
        // View mode puts the camera more than 4 units behind the host on z, makes the body
        // kinematic and shows the cursor.
        Assert.True(camera.position.z < play.Host.transform.position.z - 4f);
        Assert.True(play.Host.GetComponent<Rigidbody>().isKinematic);
        Assert.True(Cursor.visible);

        // Each skin toggles its own ability UI: choosing 2 shows the invisibility cooldown, and
        // choosing 5 hides it again and shows the jump pad charges.
        play.Lines("Alpha2", "");
        Assert.True(switcher.playerModels[2].activeSelf);
        Assert.False(switcher.playerModels[0].activeSelf);
        Assert.True(Skin<InvisibilityPush>(play).invisibilityCooldownText.gameObject.activeSelf);
        play.Lines("Alpha5", "");
        Assert.False(switcher.playerModels[2].activeSelf);
        Assert.False(Skin<InvisibilityPush>(play).invisibilityCooldownText.gameObject.activeSelf);
        Assert.True(Skin<PlayerJumpPad>(play).chargesText.gameObject.activeSelf);
        // Alpha0 restores the default model and Y leaves view mode, which must put the camera back
        // at 0.6 above the host and make the body dynamic again.
        play.Lines("Alpha0", "", "Y");
        Assert.True(switcher.playerModels[0].activeSelf);
        Assert.False(Skin<PlayerJumpPad>(play).chargesText.gameObject.activeSelf);
        Assert.True(Vector3.Distance(camera.position, play.Host.transform.position + new Vector3(0f, 0.6f, 0f)) < 0.01f);
        Assert.False(play.Host.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void GrapplingHookPullsAndLetsGo()
    {
        var play = WithSkin(1);
        float start = play.Host.transform.position.z;
        // While the hook is attached the line is drawn and gravity is off.
        play.Lines("MouseY=-10", "Q");
        var hook = Skin<GrapplingHook>(play);
        var body = play.Host.GetComponent<Rigidbody>();
        Assert.True(hook.lineRenderer.enabled);
        Assert.False(body.useGravity);
        play.Lines("wait 0.5");
        // Half a second of pull must move the host 4 to 6 units along z.
        Assert.InRange(play.Host.transform.position.z - start, 4f, 6f);
        play.Lines("wait 0.5");
        // By one second the hook has let go and the cooldown reads 5.
        Assert.False(hook.lineRenderer.enabled);
        Assert.Equal("5", play.Text("hookCooldown"));
        play.Lines("wait 5");
        Assert.True(body.useGravity);

        // After Q then K the line must be off, gravity on and the cooldown back at 5, so K ends
        // the hook.
        play.Lines("Q", "K", "");
        Assert.False(hook.lineRenderer.enabled);
        Assert.True(body.useGravity);
        Assert.Equal("5", play.Text("hookCooldown"));

        // With hookSpeed at 0.5 the line must still be drawn 4.9 s after Q and gone 0.2 s later,
        // so the hook ends between those times however slow it is.
        hook.hookSpeed = 0.5f;
        play.Lines("wait 5", "Q", "wait 4.9");
        Assert.True(hook.lineRenderer.enabled);
        play.Lines("wait 0.2");
        Assert.False(hook.lineRenderer.enabled);
    }

    [Fact]
    public void InvisibilityHidesTheBodyAndPushesOthers()
    {
        // join adds a second player. From (3, 20), Q must hide the host's body and nickname, throw
        // the joined player up at over 100 and toward negative x, and start a 15 s cooldown.
        var play = WithSkin(2).Lines("join");
        Teleport(play, 3f, 20f).Lines("Q", "");
        var push = Skin<InvisibilityPush>(play);
        Assert.False(push.playerBody.activeSelf);
        Assert.False(push.nicknameText.gameObject.activeSelf);
        Assert.True(play.Joined.GetComponent<Rigidbody>().velocity.y > 100f);
        Assert.True(play.Joined.GetComponent<Rigidbody>().velocity.x < 0f);
        Assert.Equal("15", play.Text("invisibilityCooldown"));

        // The body and nickname return after 5 s, well before the cooldown ends.
        play.Lines("wait 5");
        Assert.True(push.playerBody.activeSelf);
        Assert.True(push.nicknameText.gameObject.activeSelf);
    }

    [Fact]
    public void StealAndTeleportTakesMoneyAndForcedTeleportsCost()
    {
        var play = WithSkin(3).Lines("join");
        // With 20 on the victim, Q must take all of it, move the host to (3, 25) and start a 5 s
        // cooldown.
        play.Joined.GetComponent<PlayerStats>().money = 20f;
        Teleport(play, 3f, 20f).Lines("Q");
        Assert.True(At(play, 3f, 25f));
        Assert.Equal(0f, play.Joined.GetComponent<PlayerStats>().money);
        Assert.Equal("VHS: 20", play.Text("moneyText"));
        Assert.Equal("5", play.Text("stealCooldown"));

        // Q during the cooldown is a paid forced teleport: with 20 it moves 5 further on z and
        // leaves 0; with 0 it prints a refusal and the host stays at z = 30.
        play.Lines("", "Q");
        Assert.True(At(play, 3f, 30f));
        Assert.Equal("VHS: 0", play.Text("moneyText"));
        play.Lines("", "Q");
        Assert.True(At(play, 3f, 30f));
        Assert.True(play.Printed("Not enough money for forced teleport!"));

        // After the cooldown a free steal moves the host on to z = 35 and the cooldown text reads
        // 10.
        play.Lines("wait 5", "Q", "");
        Assert.True(At(play, 3f, 35f));
        Assert.Equal("10", play.Text("stealCooldown"));
    }

    [Fact]
    public void AnchorIsPlacedTeleportedToReplacedAndRemoved()
    {
        var play = WithSkin(4);
        var anchor = Skin<AnchorTeleport>(play);
        // A 2 s placement cooldown and 3 s lifetime let the test see replacement and expiry within
        // a few seconds.
        anchor.placementCooldown = 2f;
        anchor.anchorDuration = 3f;
        play.Lines("Z", "");
        Anchor first = Object.FindObjectsOfType<Anchor>().Single();
        Assert.Equal("2", play.Text("anchorCooldown"));
        Vector3 placed = first.transform.position;

        // After walking away, Q must put the host at the anchor's x and z at height 1 and start a
        // 10 s teleport cooldown.
        play.Lines("wait 1 W", "Q", "wait 0.5");
        Assert.True(Vector3.Distance(new Vector3(placed.x, 1f, placed.z), play.Host.transform.position) < 0.01f);
        Assert.Equal("10", play.Text("teleportCooldown"));

        // A new anchor must destroy the old one, and the new one expires after anchorDuration;
        // Unity's == makes a destroyed object equal null.
        play.Lines("wait 1", "Z", "");
        Anchor second = Object.FindObjectsOfType<Anchor>().Single();
        Assert.True(first == null);
        play.Lines("wait 3");
        Assert.True(second == null);
    }

    [Fact]
    public void JumpPadIsThrownThrowsPlayersAndChargesReturn()
    {
        // The first throw uses one of three charges; the text reads 2/3 and then 15.
        var play = WithSkin(5).Lines("MouseY=-30", "Q", "");
        Assert.Equal("2/3 15", play.Text("jumpPadCharges"));
        // Half a second later the pad must be active and 2.5 to 3.2 units from the host.
        play.Lines("wait 0.5");
        JumpPad pad = Object.FindObjectsOfType<JumpPad>().Single();
        Assert.True(Play.Field<bool>(pad, "isActive"));
        Assert.InRange(Vector3.Distance(play.Host.transform.position, pad.transform.position), 2.5f, 3.2f);

        // Walking onto the pad must lift the host above 1.5, and a used pad is gone a second
        // later.
        play.Lines("wait 0.5 W");
        Assert.True(play.Host.transform.position.y > 1.5f);
        play.Lines("wait 1");
        Assert.True(pad == null);

        // A second throw drops to 1/3; charges come back one at a time across the 14 s and 15 s
        // waits, and an untouched pad is gone by the 32 s wait.
        play.Lines("Q", "wait 0.5");
        JumpPad unused = Object.FindObjectsOfType<JumpPad>().Single();
        Assert.StartsWith("1/3", play.Text("jumpPadCharges"));
        play.Lines("wait 14");
        Assert.StartsWith("2/3", play.Text("jumpPadCharges"));
        play.Lines("wait 15");
        Assert.Equal("3/3", play.Text("jumpPadCharges"));
        play.Lines("wait 32");
        Assert.True(unused == null);
    }

    [Fact]
    public void ThrowUpThenForward()
    {
        // With no skin, R throws the host upward at about 9 to 10 and starts a 10 s cooldown.
        var play = new Play().Hosted().Lines("R");
        var body = play.Host.GetComponent<Rigidbody>();
        Assert.InRange(body.velocity.y, 9f, 10.1f);
        Assert.Equal("10", play.Text("throwCooldown"));

        // Mouse1 then Mouse0 before R must give no forward speed, while Mouse1 alone before R must
        // give about 50 along z.
        play.Lines("wait 10", "Mouse1", "Mouse0", "R");
        Assert.Equal(0f, body.velocity.z);
        play.Lines("wait 10", "Mouse1", "R");
        Assert.InRange(body.velocity.z, 49f, 51f);
    }
}
