/*
 * Checks money pickups, the money spawner, carrying and dropping items, buying, the gun and the
 * casino, all through HUD texts and scene objects after scripted input. One pickup gives 10 VHS,
 * and WithGun spends all of it, so the gun costs exactly 10. Russian texts are matched verbatim,
 * so they must stay as the game prints them.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

public class ItemTests
{
    /// <summary>
    /// join adds a second player to shoot at; the host then collects the money near the start.
    /// </summary>
    static Play WithMoney() => new Play().Hosted().Lines("join", "wait 0.2 W", "E");

    /// <summary>
    /// From the money spot the host reaches the gun, buys it with E and moves on.
    /// </summary>
    static Play WithGun() => WithMoney().Lines("wait 0.6 D", "wait 0.2 W", "E", "wait 0.6 A");

    /// <summary>
    /// The placed note is named "Money" and spawned copies "Money(Clone)", so only spawned notes
    /// are counted.
    /// </summary>
    static GameObject[] SpawnedMoney() => GameObject.FindGameObjectsWithTag("PickUp").Where(g => g.name == "Money(Clone)").ToArray();

    [Fact]
    public void MoneyIsCollectedOnlyWithinReach()
    {
        // E at the start is out of reach and the balance stays 0; a short walk forward brings the
        // note in range, and E collects and destroys it.
        var play = new Play().Hosted().Lines("E");
        Assert.Equal("VHS: 0", play.Text("moneyText"));

        GameObject money = GameObject.FindGameObjectsWithTag("PickUp").First(g => g.name == "Money");
        play.Lines("wait 0.2 W", "E");
        Assert.Equal("VHS: 10", play.Text("moneyText"));
        Assert.True(money == null);
    }

    [Fact]
    public void MoneySpawnsAndTheOldestGoes()
    {
        var play = new Play();
        // Set before Hosted(): one spawn per second, at most two notes.
        play.Scene.moneySpawner.spawnInterval = 1f;
        play.Scene.moneySpawner.maxObjects = 2;
        play.Hosted().Lines("wait 1");
        GameObject first = SpawnedMoney().Single();
        // A spawned note must land within x -3..3 and z 7..13.
        Assert.InRange(first.transform.position.x, -3f, 3f);
        Assert.InRange(first.transform.position.z, 7f, 13f);

        // About two more spawns run past the cap of two, and the oldest note must be removed.
        play.Lines("wait 2.1");
        Assert.Equal(2, SpawnedMoney().Length);
        Assert.True(first == null);
    }

    [Fact]
    public void ItemIsPickedUpAndDropped()
    {
        // Picking up the box parents it to the slot, turned so its forward points along the slot's
        // right, kinematic and without a collider.
        var play = new Play().Hosted().Lines("wait 0.6 A", "wait 0.2 W", "E", "");
        GameObject box = play.Scene.Players.First().GetComponent<PickUpSystem>().slotTransform.GetChild(0).gameObject;
        Assert.Equal("Box", box.name);
        Assert.True(box.transform.localRotation * Vector3.forward == Vector3.right);
        Assert.True(box.GetComponent<Rigidbody>().isKinematic);
        Assert.False(box.GetComponent<Collider>().enabled);
        // A later join must leave the box held in the slot and still kinematic.
        play.Lines("join", "");
        Assert.Equal("Slot", box.transform.parent.name);
        Assert.True(box.GetComponent<Rigidbody>().isKinematic);

        // C drops the box one unit in front of the camera with physics and collision back on.
        play.Lines("wait 0.5", "C");
        Transform camera = play.Host.GetComponent<PickUpSystem>().playerCamera.transform;
        Assert.Null(box.transform.parent);
        Assert.True(Vector3.Distance(camera.position + camera.forward, box.transform.position) < 0.1f);
        Assert.False(box.GetComponent<Rigidbody>().isKinematic);
        Assert.True(box.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void BuyingTakesThePriceOnceAndOnlyWithEnoughMoney()
    {
        // With 0 VHS, E at the gun must print the not-enough-money message and leave the gun
        // unparented with its price still active.
        var poor = new Play().Hosted().Lines("wait 0.6 D", "wait 0.2 W", "E", "");
        GameObject gun = Object.FindObjectsOfType<RayShooter>().Single().gameObject;
        Assert.True(poor.Printed("Недостаточно денег"));
        Assert.Null(gun.transform.parent);
        Assert.True(gun.GetComponent<Price>().IsActive());

        // With 10 VHS the purchase takes all of it, moves the gun to the slot and hides its price
        // text.
        var play = WithGun();
        gun = Object.FindObjectsOfType<RayShooter>().Single().gameObject;
        Assert.Equal("VHS: 0", play.Text("moneyText"));
        Assert.Equal("Slot", gun.transform.parent.name);
        Assert.False(gun.GetComponent<Price>().priceText.gameObject.activeSelf);
    }

    [Fact]
    public void GunShootsReloadsAndClearsItsIcons()
    {
        // The first shot must take the joined player to 4 health and leave five icons on the
        // bullet panel.
        var play = WithGun().Lines("Mouse0");
        Transform panel = GameObject.FindWithTag("BulletPanel").transform;
        Assert.Equal(4f, play.Joined.GetComponent<PlayerStats>().health);
        Assert.Equal(5, panel.childCount);

        // Holding fire for 2.8 s must bring the joined player back at (1, 1, 1) with 5 health and
        // put a reload icon first on the panel.
        play.Lines("wait 2.8 Mouse0");
        Assert.Equal(new Vector3(1f, 1f, 1f), play.Joined.transform.position);
        Assert.Equal(5f, play.Joined.GetComponent<PlayerStats>().health);
        Assert.Equal("ReloadIcon(Clone)", panel.GetChild(0).name);

        // After the reload the panel holds six icons, and one more shot removes one.
        play.Lines("wait 3");
        Assert.Equal(6, panel.childCount);
        play.Lines("Mouse0", "wait 0.4");
        Assert.Equal(5, panel.childCount);
        // Dropping the gun with C mid-fire must clear every icon without throwing.
        play.Lines("Mouse0", "Mouse0 C", "wait 0.6 Mouse0");
        Assert.Equal(0, panel.childCount);
        Assert.False(play.Printed("NullReferenceException"));
    }

    [Fact]
    public void CasinoTakesTheBetAndPaysAWin()
    {
        // From the money spot the host walks to the casino, whose prompt asks for 10 VHS.
        var play = WithMoney().Lines("wait 1.2 S");
        var casino = play.Host.GetComponent<CasinoGame>();
        Assert.Equal("Чтобы сыграть, нужно 10 VHS. Нажмите E.", play.Text("casinoMessage"));

        // winChance 1 forces a win: the 10 VHS bet is taken at once, the reel animation starts,
        // and after 1.6 s the 30 VHS prize is paid; the prompt returns about 3 s later.
        casino.winChance = 1f;
        play.Lines("E");
        Assert.Equal("VHS: 0", play.Text("moneyText"));
        Assert.True(play.Scene.casinoAnimator.GetBool("baraban"));
        play.Lines("wait 1.6");
        Assert.Equal("Выигрыш! +30 VHS!", play.Text("casinoMessage"));
        Assert.Equal("VHS: 30", play.Text("moneyText"));
        play.Lines("wait 3.1");
        Assert.Equal("Чтобы сыграть, нужно 10 VHS. Нажмите E.", play.Text("casinoMessage"));

        // winChance 0 forces a loss, leaving 20 of the 30.
        casino.winChance = 0f;
        play.Lines("E", "wait 1.6");
        Assert.Equal("Неудача... Попробуйте ещё раз!", play.Text("casinoMessage"));
        Assert.Equal("VHS: 20", play.Text("moneyText"));
    }

    [Fact]
    public void CasinoRefusesWithoutMoneyAndHidesOutside()
    {
        // With 0 VHS, E must refuse and take nothing.
        var play = new Play().Hosted().Lines("wait 1 S", "E");
        Assert.Equal("Недостаточно VHS! Нужно 10.", play.Text("casinoMessage"));
        Assert.Equal("VHS: 0", play.Text("moneyText"));

        // Walking out of the casino must hide its UI.
        play.Lines("wait 1 W");
        Assert.False(play.Host.GetComponent<CasinoGame>().casinoUI.activeSelf);
    }
}
