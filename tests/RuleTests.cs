/*
 * Checks the game's rules class by class through the GarageScene, ChaseScene and EscapeScene
 * builders, and each test builds its own fresh scene. The garage tests call GarageManager and
 * Manager directly or send garage commands. The AI tests place bodies by hand and switch off parts
 * that would interfere. They then play set stretches of simulated time with Drive and assert on
 * the resulting state. SceneTests supplies the shared helpers Shown, DriveUntil and RamThief.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the game rests on, each group through the class that holds it.
/// </summary>
public class RuleTests {
    /// <summary>
    /// xUnit makes a new instance for every test, so this reseed runs before each one and keeps the
    /// random draws the same whatever ran earlier.
    /// </summary>
    public RuleTests() {
        UnityEngine.Random.seed = 0;
    }

    /// <summary>
    /// Reads activeSelf, the button's own flag, so a button under an inactive parent still counts
    /// as shown; SceneTests.Shown uses activeInHierarchy instead.
    /// </summary>
    private static bool Shows(UIButton button) {
        return button.gameObject.activeSelf;
    }

    [Fact]
    public void Garage_WalksTheCarsOfItsSideAndHidesNextAndPrevAtTheEnds() {
        // Cars 1, 3 and 5 are police cars; 0, 2 and 4 common ones.
        GarageScene scene = new GarageScene(Manager.GameMode.ChaseMode);
        GarageManager garage = scene.garage;
        scene.Command("open");
        // The second argument skips that many further cars of the side: from 1 the next police car
        // is 3, and skipping one more gives 5. The same call also updates the Next and Prev
        // buttons.
        Assert.Equal(3, garage.GetNextCarIx(1, 0));
        Assert.True(Shows(garage.btNextCar) && Shows(garage.btPrevCar));
        Assert.Equal(5, garage.GetNextCarIx(1, 1));
        Assert.False(Shows(garage.btNextCar));
        // -1 means there is no car past the end in that direction.
        Assert.Equal(-1, garage.GetNextCarIx(5, 0));
        Assert.Equal(1, garage.GetPreviousCarIx(5, 1));
        Assert.False(Shows(garage.btPrevCar));
        Assert.True(Shows(garage.btNextCar));

        // Changing gameMode on the shared manager changes which side the same open garage walks,
        // with no reopen.
        scene.manager.gameMode = Manager.GameMode.EscapeMode;
        Assert.Equal(2, garage.GetNextCarIx(0, 0));
        Assert.Equal(-1, garage.GetNextCarIx(4, 0));
        Assert.False(Shows(garage.btNextCar));
        Assert.Equal(2, garage.GetPreviousCarIx(4, 0));
        Assert.Equal(-1, garage.GetPreviousCarIx(0, 0));
        Assert.False(Shows(garage.btPrevCar));

        // Free mode walks every index, so from 2 the next is 3, and skipping two more gives 5.
        // From 3, the previous car skipping one is 1, and from 1 there is nothing, so the result
        // is -1.
        scene.manager.gameMode = Manager.GameMode.FreeMode;
        Assert.Equal(3, garage.GetNextCarIx(2, 0));
        Assert.Equal(5, garage.GetNextCarIx(2, 2));
        Assert.False(Shows(garage.btNextCar));
        Assert.Equal(-1, garage.GetNextCarIx(5, 0));
        Assert.Equal(1, garage.GetPreviousCarIx(3, 1));
        Assert.Equal(-1, garage.GetPreviousCarIx(1, 1));
        Assert.False(Shows(garage.btPrevCar));
    }

    [Fact]
    public void Garage_LeavingRevertsOnCancelOrAnUnboughtCarAndKeepsABoughtOne() {
        GarageScene scene = new GarageScene(Manager.GameMode.ChaseMode);
        Manager manager = scene.manager;
        // Car 5 is the last police car, so opening on it must hide Next.
        manager.indexCurrentPoliceCar = 5;
        scene.Command("open");
        Assert.Equal(5, manager.indexCurrentCar);
        Assert.False(Shows(scene.garage.btNextCar));
        scene.Command("prev");
        // Cancel puts the car that was current at open back, so browsing to 3 leaves no trace.
        scene.Command("cancel");
        Assert.Equal(new[] { 5, 5, 0 }, new[] { manager.indexCurrentCar, manager.indexCurrentPoliceCar, manager.indexCurrentCommonCar });

        // Closed on an unbought car without cancel: the police slot falls back to 1, the common one to 0.
        scene.Command("open");
        scene.Command("prev");
        scene.garage.gameObject.SetActive(false);
        // indexCurrentCar keeps 5 while the police slot drops to 1, so after such a close the two
        // values disagree.
        Assert.Equal(new[] { 5, 1, 0 }, new[] { manager.indexCurrentCar, manager.indexCurrentPoliceCar, manager.indexCurrentCommonCar });

        manager.gameMode = Manager.GameMode.EscapeMode;
        manager.indexCurrentCommonCar = 4;
        scene.Command("open");
        Assert.Equal(4, manager.indexCurrentCar);
        scene.Command("prev");
        scene.Command("cancel");
        // The police slot keeps the 1 set by the earlier close, because leaving in escape mode
        // touches only the common slot.
        Assert.Equal(new[] { 4, 1, 4 }, new[] { manager.indexCurrentCar, manager.indexCurrentPoliceCar, manager.indexCurrentCommonCar });

        manager.gameMode = Manager.GameMode.FreeMode;
        scene.Command("open");
        scene.Command("next");
        scene.Command("select");
        // Opened on 4 in free mode, Next gives 5, and select stores it in the police slot because
        // car 5 is a police car. The common slot keeps 4.
        Assert.Equal(new[] { 5, 5, 4 }, new[] { manager.indexCurrentCar, manager.indexCurrentPoliceCar, manager.indexCurrentCommonCar });
        Assert.True(scene.menu.currentCar.GetComponent<InfoCar>().police);
    }

    [Fact]
    public void TrackingPointMaster_PicksByAngleFromTheTarget() {
        // Eight points on a circle of radius 150 round (0, 0, 230), point 2 at (150, 0, 230).
        ChaseScene scene = new ChaseScene();
        TrackingPointMaster master = scene.trackingPointMaster;
        master.gameObject.SetActive(true);
        TrackingPoint[] points = master.GetComponentsInChildren<TrackingPoint>();
        Transform thief = scene.thief.transform;

        // From 10 short of point 2 this direction is 28 degrees off point 2 and 80 off point 1.
        thief.position = new Vector3(140f, 0f, 230f);
        for (int i = 0; i < 8; i++) {
            master.gameObject.SetActive(false);
            master.gameObject.SetActive(true);
            // Turning the master off and on before each pick gives eight picks, each from a fresh
            // activation, and every one must land on point 2.
            master.SetBestAngleTrakingPoint(new Vector3(0.883f, 0f, -0.469f));
            Assert.Same(points[2], master.current);
        }

        master.SetBestAngleTrakingPoint(-Vector3.right);
        // From x = 140 the -X direction points back across the circle, and the test accepts any of
        // five points rather than one.
        Assert.Contains(master.current, new[] { points[0], points[4], points[5], points[6], points[7] });

        thief.position = new Vector3(200f, 0f, 240f);
        master.SetBestAngleTrakingPoint(Vector3.right);
        Assert.Same(points[1], master.current);
    }

    [Fact]
    public void PoliceTeam_EscapeAndArrestTimersRunOnlyWhileTheirConditionsHold() {
        EscapeScene scene = new EscapeScene();
        PoliceTeamAI team = scene.team;
        // One-second limits let the 0.6 s drives below fall on either side of each limit.
        team.escapingTime = 1f;
        team.catchingTime = 1f;
        foreach (PoliceAI police in scene.police) {
            police.GetComponent<SteeringNavAgent>().enabled = false;
            // With navigation off and kinematic bodies, the police stay where they are, so only
            // the player's placement and velocity change the team's state.
            police.rigidbody.isKinematic = true;
        }
        Rigidbody player = scene.player.rigidbody;
        player.isKinematic = true;
        team.BeginTeamPersuit(scene.player);

        scene.Drive(0.6f);
        Assert.Equal(PersuitState.Escaping, team.state);
        player.transform.position = new Vector3(10f, 0f, 40f);
        scene.Drive(0.2f);
        Assert.Equal(PersuitState.Persuiting, team.state);
        player.transform.position = Vector3.zero;
        scene.Drive(0.6f);
        // The 0.6 s from the first escape is not kept. Otherwise 0.6 + 0.6 would pass the 1 s
        // escapingTime before this check, and the state would already have left Escaping.
        Assert.Equal(PersuitState.Escaping, team.state);
        scene.Drive(0.6f);
        Assert.True(SceneTests.Shown(scene.gui.lbEscaped));
        Assert.Equal(PersuitState.Normal, team.state);

        player.transform.position = new Vector3(10f, 0f, 50f);
        team.BeginTeamPersuit(scene.player);
        // Starting a new pursuit hides the escaped label left over from the last one.
        Assert.False(SceneTests.Shown(scene.gui.lbEscaped));
        scene.Drive(0.6f);
        Assert.Equal(PersuitState.Arresting, team.state);
        player.velocity = Vector3.forward * 10f;
        // A speed of 10 along +Z breaks the arrest condition even though the kinematic body does
        // not move.
        scene.Drive(0.2f);
        Assert.Equal(PersuitState.Persuiting, team.state);
        player.velocity = Vector3.zero;
        scene.Drive(0.6f);
        Assert.Equal(PersuitState.Arresting, team.state);
        // The first 0.6 s of the renewed arrest stays under catchingTime, so the player can still
        // drive; after the next 0.6 s, control is taken away.
        Assert.True(scene.player.GetComponent<SteeringController>().enabled);
        scene.Drive(0.6f);
        Assert.True(SceneTests.Shown(scene.gui.lbArrested));
        Assert.False(scene.player.GetComponent<SteeringController>().enabled);
    }

    [Fact]
    public void SteeringNavAgent_StopsRepathsOrDrivesOnAtTheEndOfItsPath() {
        EscapeScene scene = new EscapeScene();
        SteeringNavAgent[] agents = scene.police.Select(p => p.GetComponent<SteeringNavAgent>()).ToArray();
        // Each agent takes one end action by its index: the first stops, the second drives forward
        // and the third repaths.
        SteeringActionAtEnd[] actions = { SteeringActionAtEnd.Stop, SteeringActionAtEnd.Forward, SteeringActionAtEnd.Repath };
        for (int i = 0; i < agents.Length; i++) {
            agents[i].steeringActionAtEnd = actions[i];
            agents[i].SetDestination(agents[i].transform.position + agents[i].transform.forward * 60f);
            agents[i].StartFollowing();
        }

        scene.Drive(2.5f);
        Assert.Equal(SteeringState.Idle, agents[0].state);
        Assert.True(agents[2].HasPath());
        Assert.NotEqual(SteeringState.Stopping, agents[2].state);
        // Police1 starts at (-12, 0, 90) facing +X and drives on straight, not toward the origin.
        Assert.False(agents[1].HasPath());
        Assert.Equal(SteeringState.Forwarding, agents[1].state);
        // Police1 starts at x = -12 with its destination at x = 48, so x above 78 means it drove
        // at least 30 units past the end of its path.
        Assert.True(agents[1].transform.position.x > -12f + 60f + 30f);
        Assert.True(Vector3.Angle(agents[1].transform.forward, Vector3.right) < 1f);
    }

    [Fact]
    public void SteeringNavAgent_BrakesForItsHeadingOnlyPastTheAlignedAngleAndTurnsSharpCornersGoingForward() {
        EscapeScene scene = new EscapeScene();
        SteeringNavAgent agent = scene.police[1].GetComponent<SteeringNavAgent>();
        foreach (float turn in new[] { 15f, 100f }) {
            agent.transform.position = new Vector3(-12f, 0f, 90f);
            agent.transform.forward = Vector3.right;
            agent.rigidbody.velocity = Vector3.right * 25f;
            // A positive yaw turns +X toward -Z, so 15 degrees gives a heading of about (0.966, 0,
            // -0.259).
            Vector3 heading = Quaternion.Euler(0f, turn, 0f) * Vector3.right;
            agent.SetDestination(agent.transform.position + heading * 150f);
            agent.StartFollowing();
            for (int frame = 0; frame < 50; frame++) {
                scene.Drive(Time.fixedDeltaTime);
                // Braking is allowed only when the corner is wider than alignedAngleThreshold, so
                // the 15 degree turn must never brake.
                Assert.True(turn > agent.alignedAngleThreshold || agent.state != SteeringState.Braking);
                // At every frame, even through the 100 degree turn, the forward speed stays above
                // minAcuteAngleTurnSpeed, so the car turns while moving forward instead of
                // stopping or reversing.
                Assert.True(Vector3.Dot(agent.rigidbody.velocity, agent.transform.forward) > agent.minAcuteAngleTurnSpeed);
            }
            Assert.True(Vector3.Angle(agent.transform.forward, heading) < 15f);
        }
    }

    [Fact]
    public void ThiefPersuit_BacksAwayFromAWallAheadThenDrivesOn() {
        // The wall stands from z = 220 to 240 across x = -10 to 10.
        ChaseScene scene = new ChaseScene();
        SceneTests.RamThief(scene);
        NavMeshAgent agent = scene.thief.GetComponent<NavMeshAgent>();
        Transform thief = scene.thief.transform;
        // The thief starts 4 units short of the wall's near face at z = 220, pointing straight at
        // it.
        thief.position = new Vector3(0f, 0f, 216f);
        thief.forward = Vector3.forward;

        scene.Drive(0.3f);
        Assert.False(agent.updatePosition);
        // It moves back between 0.5 and 2 units in 0.3 s while the manoeuvre, not the agent, moves
        // it, and its forward.x becomes nonzero, so it turns while reversing.
        Assert.InRange(thief.position.z, 214f, 215.5f);
        Assert.True(thief.forward.x != 0f);

        scene.Drive(1.5f);
        Assert.True(agent.updatePosition);
        // Once the manoeuvre ends, the agent moves the transform again and has a path to follow.
        Assert.True(agent.hasPath);

        // Rammed from the side while it backs away: once the impact ends the agent drives it on.
        thief.position = new Vector3(0f, 0f, 216f);
        thief.forward = Vector3.forward;
        scene.Drive(0.2f);
        Assert.False(agent.updatePosition);
        scene.player.transform.position = new Vector3(-5f, 0f, 215f);
        scene.player.transform.forward = Vector3.right;
        // The player is placed 5 units to the thief's left, facing +X at 20, so it hits the
        // thief's side.
        scene.player.rigidbody.velocity = Vector3.right * 20f;
        scene.Drive(0.1f);
        Assert.True(scene.thief.Impact());
        scene.Drive(1.5f);
        Vector3 afterImpact = thief.position;
        scene.Drive(1f);
        // More than 1 unit covered in the second after the impact shows that the thief drives on
        // instead of staying stuck in the backing manoeuvre.
        Assert.True((thief.position - afterImpact).magnitude > 1f);
    }

    [Fact]
    public void ThiefPersuit_ARamDuringATurnAroundGivesTheAgentBackItsOwnAcceleration() {
        ChaseScene scene = new ChaseScene();
        SceneTests.RamThief(scene);
        NavMeshAgent agent = scene.thief.GetComponent<NavMeshAgent>();
        // The agent's own acceleration is read after RamThief, which the later comparison relies
        // on.
        float acceleration = agent.acceleration;
        Transform thief = scene.thief.transform;
        // Slow and facing away from its target, the thief turns around with the turn-around
        // acceleration until a ram ends the manoeuvre.
        scene.player.transform.position = new Vector3(-100f, 0f, 0f);
        // The thief is turned 150 degrees away from its next steering point, which sets off the
        // turn-around.
        thief.forward = Quaternion.Euler(0f, 150f, 0f) * (agent.steeringTarget - thief.position).normalized;
        scene.Drive(0.1f);
        Assert.NotEqual(acceleration, agent.acceleration);

        // Placed 3.5 units to the thief's left and moving toward its right at 20, the player rams
        // its side.
        scene.player.transform.position = thief.position - thief.right * 3.5f;
        scene.player.rigidbody.velocity = thief.right * 20f;
        scene.Drive(0.1f);
        Assert.True(scene.thief.Impact());
        scene.player.rigidbody.velocity = Vector3.zero;
        scene.player.transform.position = new Vector3(-100f, 0f, 0f);
        Assert.True(SceneTests.DriveUntil(scene, () => !scene.thief.Impact(), 2f));
        scene.Drive(0.2f);
        // Within 0.2 s after the impact clears, the agent's acceleration is back to its own value.
        Assert.Equal(acceleration, agent.acceleration);
    }

    [Fact]
    public void ThiefEscaping_CountsDownWhenFarOrFarInViewAndStopsWhenNear() {
        // The player's car stands at the origin facing +Z; the thief faces away from it.
        ChaseScene scene = new ChaseScene();
        ThiefEscapingBehaviour escaping = scene.thief.GetComponent<ThiefEscapingBehaviour>();
        // The escape check is switched on directly, without a ram first.
        escaping.enabled = true;
        Transform thief = scene.thief.transform;

        thief.position = new Vector3(0f, 0f, 40f);
        scene.Drive(0.2f);
        Assert.Equal(0f, escaping.GetTimeToEscaping());

        thief.position = new Vector3(0f, 0f, -60f);
        thief.forward = -Vector3.forward;
        scene.Drive(0.2f);
        // Behind the player at 60 and facing away, the countdown starts at escapingTime and has
        // dropped by at most 0.3 s after 0.2 s.
        Assert.InRange(escaping.GetTimeToEscaping(), escaping.escapingTime - 0.3f, escaping.escapingTime);

        thief.position = new Vector3(0f, 0f, 80f);
        thief.forward = Vector3.forward;
        scene.Drive(0.2f);
        // Moving back to 80 in front gives 0 again, so the countdown is dropped rather than
        // paused. At 80 ahead the thief counts as near, yet at 60 behind it counts as far.
        Assert.Equal(0f, escaping.GetTimeToEscaping());

        thief.position = new Vector3(0f, 0f, 150f);
        scene.Drive(0.2f);
        Assert.True(escaping.GetTimeToEscaping() > 0f);
        // The escape message stays hidden while the countdown is still running.
        Assert.False(escaping.lbMessage.gameObject.activeSelf);
    }
}
