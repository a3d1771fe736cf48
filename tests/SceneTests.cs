/*
 * Plays whole features through the scene builders and the keys a player holds: driving, wheel
 * spin, AI path following, police lights, arrest and escape in escape mode, chase-mode hits, and
 * the garage's buy and select flow. Each test builds a fresh scene, plays it in steps of
 * Time.fixedDeltaTime and asserts on the components it reaches. The assembly attribute runs the
 * tests one at a time, so no two tests share Unity's static random seed or its object lookups at
 * once. RuleTests reuses the internal helpers.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test for each thing the game does, played through the scenes that the example builds and
/// the keys a player holds.
/// </summary>
public class SceneTests {
    /// <summary>Each test draws the same random numbers, whatever ran before it.</summary>
    public SceneTests() {
        UnityEngine.Random.seed = 0;
    }

    /// <summary>Plays frames with the keys held until done holds or the time is up.</summary>
    internal static bool DriveUntil(DriveScene scene, Func<bool> done, float seconds, params KeyCode[] keys) {
        // The loop checks done before each step, so a condition that already holds plays no
        // frames. Time is counted one fixed step per pass, so a done that drives frames itself can
        // play well past seconds: RamThief's callback plays 5 frames per check, so one pass plays
        // 6 frames but counts one.
        for (float t = 0f; t < seconds && !done(); t += Time.fixedDeltaTime) {
            scene.Drive(Time.fixedDeltaTime, keys);
        }
        // done is checked once more, so the caller learns whether the condition held or time ran
        // out.
        return done();
    }

    internal static bool Shown(UILabel label) {
        // Uses activeInHierarchy, so a label under an inactive parent counts as hidden.
        return label.gameObject.activeInHierarchy;
    }

    [Fact]
    public void Driving_WithTheKeys_AcceleratesCapsTurnsAndHandBrakes() {
        EscapeScene scene = new EscapeScene();
        Rigidbody body = scene.player.rigidbody;
        SteeringSimulation simulation = scene.player.GetComponent<SteeringSimulation>();

        scene.Drive(0.5f, KeyCode.W);
        Assert.True(scene.player.transform.position.z > 10f);
        // The speed sits at maxSpeed, or at most one frame's startAcceleration over it.
        Assert.InRange(body.velocity.magnitude, simulation.maxSpeed, simulation.maxSpeed + simulation.startAcceleration * Time.fixedDeltaTime);

        scene.Drive(0.3f, KeyCode.W, KeyCode.D);
        Assert.True(scene.player.transform.forward.x > 0.5f);
        // Velocity stays within 1 degree of the heading, so turning at speed does not slide the
        // car sideways.
        Assert.True(Vector3.Angle(body.velocity, scene.player.transform.forward) < 1f);

        scene.Drive(0.3f, KeyCode.Space, KeyCode.A);
        Vector3 braked = scene.player.transform.position;
        scene.Drive(0.5f, KeyCode.Space, KeyCode.A);
        // After 0.3 s on the hand brake, the car moves less than half a unit over the next 0.5 s,
        // and holding A meanwhile leaves forward.x above 0.5.
        Assert.True((scene.player.transform.position - braked).magnitude < 0.5f);
        Assert.True(body.velocity.magnitude < simulation.velocityThreshold);
        Assert.True(scene.player.transform.forward.x > 0.5f);

        scene.Drive(1f, KeyCode.S);
        Assert.InRange(body.velocity.magnitude, 4f, simulation.maxReverseSpeed + simulation.startAcceleration * Time.fixedDeltaTime);
        // A negative dot with forward means S has driven the car backwards, at a speed between 4
        // and maxReverseSpeed plus one frame's acceleration.
        Assert.True(Vector3.Dot(body.velocity, scene.player.transform.forward) < 0f);

        // Off the ground, away from where it started, the throttle does nothing.
        scene.player.transform.position += Vector3.up * 3f;
        scene.Drive(0.3f, KeyCode.W);
        // The velocity is still backwards after 0.3 s of W.
        Assert.True(Vector3.Dot(body.velocity, scene.player.transform.forward) < 0f);
    }

    [Fact]
    public void Wheels_SpinWithTheCar() {
        EscapeScene scene = new EscapeScene();
        TireRotateSimulation tires = scene.player.GetComponent<TireRotateSimulation>();

        scene.Drive(0.5f, KeyCode.W);

        Assert.True(Vector3.Angle(tires.tireFL.localRotation * Vector3.forward, Vector3.forward) > 1f);
        foreach (Transform tire in new[] { tires.tireFR, tires.tireRL, tires.tireRR }) {
            // All four tires share one rotation.
            Assert.Equal(tires.tireFL.localRotation * Vector3.forward, tire.localRotation * Vector3.forward);
        }
        TireRotateSimulation parked = scene.police[0].GetComponent<TireRotateSimulation>();
        // A car that has not moved keeps its tires unturned.
        Assert.Equal(Vector3.forward, parked.tireFL.localRotation * Vector3.forward);
    }

    [Fact]
    public void AICar_DrivesItsPathAndStopsAtTheEnd() {
        EscapeScene scene = new EscapeScene();
        SteeringNavAgent agent = scene.police[1].GetComponent<SteeringNavAgent>();
        Vector3 destination = new Vector3(200f, 0f, 90f);

        agent.SetDestination(destination);
        agent.StartFollowing();

        Assert.True(DriveUntil(scene, () => agent.state == SteeringState.Stopping, 10f));
        Assert.True(DriveUntil(scene, () => agent.state == SteeringState.Idle, 1f));
        Vector3 stopped = agent.transform.position;
        scene.Drive(2.5f);
        // It comes to rest within 30 units of (200, 0, 90), and over 2.5 s of idling it moves less
        // than half a unit.
        Assert.True((stopped - destination).magnitude < 30f);
        Assert.True((agent.transform.position - stopped).magnitude < 0.5f);
        // The path is kept after the agent goes idle.
        Assert.True(agent.HasPath());
    }

    [Fact]
    public void PoliceLights_BlinkInAlternatingPairsUntilTurnedOff() {
        EscapeScene scene = new EscapeScene();
        PoliceLights lights = scene.police[0].GetComponent<PoliceLights>();
        lights.TurnOn();
        bool[] firstSeen = new bool[2];

        for (int frame = 0; frame < 30; frame++) {
            scene.Drive(Time.fixedDeltaTime);
            // The first 15 frames are skipped before the pairing is checked.
            if (frame < 15) {
                continue;
            }
            Assert.Equal(lights.lights[0].activeSelf, lights.lights[2].activeSelf);
            Assert.Equal(lights.lights[1].activeSelf, lights.lights[3].activeSelf);
            Assert.NotEqual(lights.lights[0].activeSelf, lights.lights[1].activeSelf);
            Assert.NotEqual(lights.littleLights[0].activeSelf, lights.littleLights[1].activeSelf);
            // Both phases must show up within frames 15 to 29, so the pairs swap at least once in
            // those 15 frames.
            firstSeen[lights.lights[0].activeSelf ? 1 : 0] = true;
        }
        Assert.True(firstSeen[0] && firstSeen[1]);

        lights.TurnOff();
        scene.Drive(0.2f);
        // Within 0.2 s of TurnOff, every big and little light is off.
        Assert.True(lights.lights.Concat(lights.littleLights).All(l => !l.activeSelf));
    }

    [Fact]
    public void EscapeMode_PoliceArrestThePlayerWhoStopsNearThem() {
        EscapeScene scene = new EscapeScene();

        scene.Drive(1.2f, KeyCode.W);
        // Driving forward for 1.2 s and then braking for 1 s stops the player near the police, and
        // that starts both the pursuit and the arrest.
        scene.Drive(1f, KeyCode.Space);
        Assert.True(scene.police.All(p => p.IsPersecuiting()));
        Assert.Equal(PersuitState.Arresting, scene.team.state);

        Assert.True(DriveUntil(scene, () => Shown(scene.gui.lbArrested), 12f));
        Assert.False(scene.player.GetComponent<SteeringController>().enabled);
        // When arrested, the player loses control and its body turns kinematic.
        Assert.True(scene.player.rigidbody.isKinematic);
        Assert.True(scene.police.All(p => !p.IsPersecuiting()));
        Assert.False(Shown(scene.gui.lbEscaped));
    }

    [Fact]
    public void EscapeMode_PoliceLoseThePlayerWhoOutrunsThem() {
        EscapeScene scene = new EscapeScene();

        scene.Drive(4f, KeyCode.W);
        Assert.Equal(PersuitState.Escaping, scene.team.state);
        Assert.True(scene.police.All(p => p.GetComponent<AudioSource>().isPlaying));
        // Only the red channel of the state mark is compared.
        Assert.Equal(new Color(1f, 1f, 1f, 1f).r, scene.team.texturePoliceStateMark.color.r);

        Assert.True(DriveUntil(scene, () => Shown(scene.gui.lbEscaped), 35f, KeyCode.W));
        Assert.Equal(PersuitState.Normal, scene.team.state);
        // The first police car is back at exactly (10, 0, 60), not wherever the chase left it.
        Assert.Equal(new Vector3(10f, 0f, 60f), scene.police[0].transform.position);
        Assert.True(scene.police.All(p => !p.GetComponent<AudioSource>().isPlaying && !p.GetComponent<PoliceLights>().lights[0].activeSelf));
        Assert.True(scene.player.GetComponent<SteeringController>().enabled);
        Assert.False(Shown(scene.gui.lbArrested));
    }

    /// <summary>Rams the thief from where the player stands: steers at it until it is hit, then
    /// brakes behind it and lets it get away.</summary>
    internal static void RamThief(ChaseScene scene) {
        DriveUntil(scene, () => {
            Transform player = scene.player.transform;
            // A positive signed angle about up means the thief is to the right, so D is held; past
            // -4 degrees A is held, and within 4 degrees only W is held.
            float angle = CommonHelpers.SignedAngle(player.forward, scene.thief.transform.position - player.position, Vector3.up);
            scene.Drive(Time.fixedDeltaTime * 5, angle > 4f ? new[] { KeyCode.W, KeyCode.D } : angle < -4f ? new[] { KeyCode.W, KeyCode.A } : new[] { KeyCode.W });
            // Each check plays 5 frames, which is why DriveUntil's 20 s limit allows up to about
            // 120 s of play.
            return scene.thief.Impact();
        }, 20f);
        // The result of DriveUntil is ignored, so braking and coasting follow even if no hit
        // landed. Callers check the effects.
        scene.Drive(1f, KeyCode.Space);
        scene.Drive(1.5f);
    }

    [Fact]
    public void ChaseMode_FirstHitStartsTheFlightAndHitsEmptyTheBar() {
        ChaseScene scene = new ChaseScene();
        ThiefPersuitBehaviour flight = scene.thief.GetComponent<ThiefPersuitBehaviour>();
        ThiefBar bar = scene.thief.GetComponent<ThiefBar>();
        scene.Drive(1f);
        Assert.Equal(new Vector3(0f, 0f, 30f), scene.thief.transform.position);
        // After 1 s the thief is still at (0, 0, 30), with flight and the arrow both off, so it
        // waits for a hit.
        Assert.False(flight.enabled);
        Transform arrow = scene.thief.GetComponent<ThiefDirectionArrowBehaviour>().arrow;
        Assert.False(arrow.gameObject.activeSelf);

        RamThief(scene);
        Assert.True(flight.enabled);
        Assert.False(scene.manager.ads.counting);
        Assert.True(scene.policeStar.gameObject.activeSelf);
        Assert.True(scene.trackingPointMaster.gameObject.activeSelf);
        Assert.True(scene.thief.GetComponent<NavMeshAgent>().hasPath);
        Vector3 toThief = scene.thief.transform.position - scene.player.transform.position;
        Assert.True(arrow.gameObject.activeSelf);
        // The arrow lies within 1 degree of the flat direction from player to thief, with height
        // ignored.
        Assert.True(Vector3.Angle(arrow.forward, new Vector3(toThief.x, 0f, toThief.z)) < 1f);
        float afterFirstHit = bar.value;

        // One hit takes at least 1 off the bar without emptying it.
        Assert.InRange(afterFirstHit, 1f, bar.maxValue - 1f);
        // The loop stops early once the arrest label shows, so at most five more rams are played.
        for (int hit = 0; hit < 5 && !Shown(scene.gui.lbThiefArrested); hit++) {
            RamThief(scene);
        }
        Assert.True(Shown(scene.gui.lbThiefArrested));
        Assert.Equal(0f, bar.value);
        // The ad counter stops during the chase and runs again once the thief is arrested.
        Assert.True(scene.manager.ads.counting);
    }

    [Fact]
    public void ChaseMode_ThiefLeftBehindEscapesAndWaitsAgain() {
        ChaseScene scene = new ChaseScene();
        ThiefEscapingBehaviour escaping = scene.thief.GetComponent<ThiefEscapingBehaviour>();
        RamThief(scene);

        // The player stays put after the ram, and within 120 s the thief's escape check switches
        // itself off.
        Assert.True(DriveUntil(scene, () => !escaping.enabled, 120f));
        Assert.True(escaping.lbMessage.gameObject.activeSelf);
        Assert.False(scene.policeStar.gameObject.activeSelf);
        Assert.False(scene.trackingPointMaster.gameObject.activeSelf);
        Assert.False(scene.thief.GetComponent<ThiefDirectionArrowBehaviour>().arrow.gameObject.activeSelf);
        Assert.True(scene.manager.ads.counting);
        Assert.False(Shown(scene.gui.lbThiefArrested));

        RamThief(scene);
        Assert.True(escaping.enabled);
        // A new ram starts escaping again and hides the message.
        Assert.False(escaping.lbMessage.gameObject.activeSelf);
    }

    [Fact]
    public void Garage_BrowsesBuysKeepsAndReverts() {
        GarageScene scene = new GarageScene(Manager.GameMode.EscapeMode);
        scene.manager.billingManager.Credit(500m);
        scene.Command("open");
        scene.Command("next");
        // The escape garage walks common cars only, so Next goes to car 2.
        Assert.Equal(2, scene.manager.indexCurrentCar);
        Assert.True(scene.garage.btBuy.gameObject.activeSelf);
        Assert.Equal("500", scene.garage.lbPrice.text);
        scene.Command("next");
        Assert.False(scene.garage.btBuy.gameObject.activeSelf);
        scene.Command("prev");

        Assert.Null(scene.Command("buy"));
        Assert.Equal(0m, scene.manager.billingManager.GetCurrencyBalance());
        // Buying spends the full 500, and the credits label updates with it.
        Assert.Equal("0", scene.garage.lbCredits.text);
        Assert.True(scene.menu.currentCar.GetComponent<InfoCar>().isBought);
        scene.Command("next");
        scene.Command("prev");
        // Moving away and back keeps the car marked as bought.
        Assert.True(scene.menu.currentCar.GetComponent<InfoCar>().isBought);
        Assert.Null(scene.Command("select"));
        Assert.Equal(2, scene.manager.indexCurrentCar);
        Assert.Equal(2, scene.manager.indexCurrentCommonCar);

        scene.Command("open");
        scene.Command("next");
        Assert.Equal(4, scene.manager.indexCurrentCar);
        Assert.False(scene.garage.btBuy.gameObject.activeSelf);
        // Select returns nothing for the bought car 2 but returns a value for car 4.
        Assert.NotNull(scene.Command("select"));
        scene.Command("cancel");
        Assert.Equal(2, scene.manager.indexCurrentCar);
        Assert.False(scene.menu.currentCar.GetComponent<InfoCar>().police);
        // Only one InfoCar object exists after this browsing.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<InfoCar>());
    }
}
