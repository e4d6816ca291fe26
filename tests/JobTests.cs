/*
 * Plays the game through a Host that keeps its prefs in a temporary file. Each test sends text
 * commands (scene clicks, key holds and presses, waits, mouse moves, typing) and then checks the
 * status string the host returns, or positions and components found in the engine's object list. A
 * second Host made on the same prefs file checks what a new start sees, such as saved high scores
 * or a stale panel. Some tests set fields on the game's components directly, to fix a limit before
 * checking it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its world in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test boots the host's scenes and drives them with the host's own commands.</summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty prefs file.
    /// Dispose deletes it afterwards.
    /// </summary>
    readonly string prefsFile = Path.GetTempFileName();
    readonly Host host;

    public JobTests() => host = new Host(prefsFile);
    public void Dispose() => File.Delete(prefsFile);

    /// <summary>
    /// Aggregate throws away the earlier results, so the string returned is the status from the
    /// last command only. With no commands it is the empty string.
    /// </summary>
    string Run(params string[] commands) => commands.Aggregate("", (_, command) => host.Run(command));
    /// <summary>
    /// First throws when no object has the name, so a missing object fails the test at once.
    /// </summary>
    static GameObject Find(string name) => Engine.Objects.First(o => o.name == name);
    static Vector3 At(string name) => Find(name).transform.position;
    static int Count(string name) => Engine.Objects.Count(o => o.name == name);

    /// <summary>Runs frames until the condition holds, for at most the given seconds.</summary>
    void WaitFor(Func<bool> condition, float seconds)
    {
        // The condition is checked before any frame runs, so a condition that already holds costs
        // no time. Each round asks the host for a 0.02-second wait and adds Host.FrameTime to the
        // clock.
        for (float t = 0; !condition(); t += Host.FrameTime)
        {
            Assert.True(t < seconds, "waited too long");
            host.Run("wait 0.02");
        }
    }

    [Fact]
    public void LoadingCityShowsTheGameAndMainMenuBringsTheMenuBack()
    {
        string status = Run("click UI LoadScene City");
        Assert.Contains("City*", status);
        Assert.Contains("| InGame Score=0 Timer=00:59", status);
        Assert.DoesNotContain("| Menu", status);

        status = Run("wait 1", "click UI LoadScene MainMenu");
        Assert.Contains("| Menu", status);
        Assert.DoesNotContain("InGame", status);

        // The panels of the run before are destroyed and must not hear the new run's scene loads.
        Assert.Contains("| InGame Score=0", new Host(prefsFile).Run("click UI LoadScene City"));
    }

    [Fact]
    public void DroneHoversAndFliesForwardNoFasterThanItsLimit()
    {
        Run("click UI LoadScene City", "wait 3");
        // After three seconds the drone holds its hover height within half a unit.
        Assert.InRange(At("Drone").y, 19.5f, 20.5f);

        var drone = Find("Drone").GetComponent<DroneController>();
        // Raising moveSpeed makes the speed cap, not the push, the limit that the range below
        // checks.
        drone.moveSpeed = 30;
        Run("hold W", "wait 1");
        var velocity = Find("Drone").GetComponent<Rigidbody>().linearVelocity;
        Assert.True(At("Drone").z > 5);
        // Only the horizontal part of the velocity is measured, so the climb or sink that holds
        // the hover does not count against maxHorizontalSpeed.
        Assert.InRange(new Vector3(velocity.x, 0, velocity.z).magnitude, 9f, drone.maxHorizontalSpeed);
        Assert.InRange(At("Drone").y, 19.5f, 20.5f);
    }

    [Fact]
    public void PickupZoneAddsRopesUpToTheCapAndSpaceThrowsOutsideIt()
    {
        Run("click UI LoadScene City", "wait 0.1");
        // A run starts with one rope hanging, and Space away from the pickup zone throws it.
        Assert.Equal(1, Count("Rope(Clone)"));
        Run("press Space");
        Assert.Equal(0, Count("Rope(Clone)"));

        // About 2.6 seconds of forward flight reaches the pickup zone, where Space adds a rope.
        Run("hold W", "wait 2.6", "release W", "press Space");
        Assert.Equal(1, Count("Rope(Clone)"));
        Run("press Space", "press K", "press K", "press Space");
        // Further presses in the zone stop adding ropes once the count reaches maxAmountOfBubbles.
        Assert.Equal(Find("Drone").GetComponent<BubbleController>().maxAmountOfBubbles, Count("Rope(Clone)"));

        Run("hold S", "wait 2", "release S", "press Space");
        // Backing out of the zone and pressing Space removes one rope and leaves one thrown
        // bubble.
        Assert.Equal(2, Count("Rope(Clone)"));
        Assert.Equal(1, Count("Bubble(Clone)"));
    }

    [Fact]
    public void HangingBubbleSettlesOnItsRopeWithinTheStretchLimits()
    {
        Run("click UI LoadScene City", "wait 5");
        var rope = Find("Rope(Clone)").GetComponent<RopeControllerRealistic>();
        var sections = rope.allRopeSections;
        // Section 0 carries the bubble and the last section is pinned to the anchor.
        Assert.Equal(7, sections.Count);
        Assert.Equal(At("RopeAnchor"), sections[^1].pos);
        for (int i = 1; i < sections.Count; i++)
        {
            // Each gap between neighbouring sections must stay within 10% of ropeSectionLength,
            // plus 1e-3 of slack. For a length of 1, a gap must lie between 0.899 and 1.101.
            Assert.InRange((sections[i].pos - sections[i - 1].pos).magnitude, 0.9f * rope.ropeSectionLength - 1e-3f, 1.1f * rope.ropeSectionLength + 1e-3f);
        }
        Assert.Equal(sections[0].pos, At("HangingBubble"));
        // Seven sections have six gaps, so the bubble can hang no lower than six fully stretched
        // gaps below the anchor, and it must hang at least 2.5 below it.
        Assert.InRange(At("HangingBubble").y, At("RopeAnchor").y - 6 * 1.1f * rope.ropeSectionLength, At("RopeAnchor").y - 2.5f);

        var line = Find("Rope(Clone)").GetComponent<LineRenderer>();
        Assert.Equal(7, line.positionCount);
        // The line renderer gets one point for each section, in the same order.
        Assert.Equal(sections[3].pos, line.GetPosition(3));
    }

    [Fact]
    public void BubbleScoresInTheDropZoneAndPopsOnTheGround()
    {
        // Flying back for 3.1 seconds reaches the drop zone. The bubble thrown there adds one to
        // the score within four seconds.
        Run("click UI LoadScene City", "hold S", "wait 3.1", "release S", "wait 4", "press Space", "press K");
        Assert.Contains("Score=1", Run("wait 4"));

        // Thrown after flying sideways out of the drop zone, the bubble lands on the ground
        // instead.
        Run("hold D", "wait 2", "release D", "wait 4", "press Space");
        var bubble = Find("Bubble(Clone)");
        var sound = bubble.GetComponent<AudioSource>();
        WaitFor(() => sound.playCount > 0, 4);
        // The pop sound leaves the score unchanged. The bubble still exists 0.9 seconds after the
        // sound and is destroyed by 1.1 seconds.
        Assert.Contains("Score=1", Run("wait 0.9"));
        Assert.True(bubble);
        Run("wait 0.2");
        Assert.False(bubble);
    }

    [Fact]
    public void TimerCountsDownPausesMovesAndEndsTheGame()
    {
        Run("click UI LoadScene City", "wait 1.5");
        // Paused at 00:58, the timer still reads 00:58 two seconds later. One resumed second
        // brings it to 00:57.
        Assert.Contains("Timer=00:58", Run("click InGame PauseTimer", "wait 2"));
        Assert.Contains("Timer=00:57", Run("click InGame ResumeTimer", "wait 1"));
        // AddTime 10 turns 00:57 into 01:07, and RemoveTime 60 then leaves 00:07.
        Assert.Contains("Timer=01:07", Run("click InGame AddTime 10", "wait 0.02"));
        Assert.Contains("Timer=00:07", Run("click InGame RemoveTime 60", "wait 0.02"));

        // Eight more seconds use up the remaining seven. City is unloaded, the cursor is freed and
        // the high-score screen shows its name input.
        string status = Run("wait 8");
        Assert.DoesNotContain("City", status);
        Assert.Contains("cursor None", status);
        Assert.Contains("| Highscore NameInput=", status);

        var again = new Host(prefsFile);
        again.Run("click UI LoadScene City");
        // Removing more time than is left ends the game at once as well.
        Assert.Contains("| Highscore NameInput=", again.Run("click InGame RemoveTime 100"));
    }

    [Fact]
    public void HighScoresAreRankedKeptAndCleared()
    {
        var highscore = Find("Highscore").GetComponent<HighScoreUIManager>();
        // Scores are added straight to the manager, with no game played.
        highscore.AddNewScore("amy", 5);
        highscore.AddNewScore("bob", 9);
        Run("click UI UnloadScene City", "type NameInput a:b");
        string status = Run("click Highscore SaveHighScore");
        // Entries are ranked by score, highest first.
        Assert.Contains("| Highscore Position=1 Name=bob Score=9 Position=2 Name=amy Score=5", status);
        Assert.DoesNotContain("a:b", status);

        // A new host reading the same prefs file sees the same ranking, so the scores were kept in
        // the prefs.
        var again = new Host(prefsFile);
        again.Run("click UI UnloadScene City");
        Assert.Contains("Position=1 Name=bob Score=9 Position=2 Name=amy", again.Run("click Highscore DisplayHighScoreUI"));
        again.Run("click Highscore ClearHigh");
        Assert.DoesNotContain("Position=", again.Run("click Highscore DisplayHighScoreUI"));
    }

    [Fact]
    public void BallRollsJumpsOnlyFromTheGroundAndKeepsItsSpeedLimit()
    {
        Run("click UI LoadScene SampleScene", "hold W", "wait 4");
        var ball = Find("Ball").GetComponent<Rigidbody>();
        var controller = Find("Ball").GetComponent<RollingBallController>();
        Assert.True(At("Ball").z > 15);
        // The upper bound lets the speed pass maxSpeed by one step of moveForce times
        // Time.fixedDeltaTime, plus a small tolerance.
        Assert.InRange(ball.linearVelocity.magnitude, 9f, controller.maxSpeed + controller.moveForce * Time.fixedDeltaTime + 1e-3f);

        Run("release W", "press Space", "wait 0.1");
        Assert.True(ball.linearVelocity.y > 2);
        float rising = ball.linearVelocity.y;
        // A second press in the air gives no new jump: gravity has already slowed the rise.
        Run("press Space");
        Assert.True(ball.linearVelocity.y < rising);
        Run("wait 2");
        Assert.InRange(At("Ball").y, 0.49f, 0.51f);
    }

    [Fact]
    public void HoverBubbleRisesWithSpaceAndFallsInLoadingMode()
    {
        Run("click UI LoadScene SampleScene", "wait 2");
        var hover = Find("HoverBubble").GetComponent<HoveringBubbleController>();
        Assert.InRange(At("HoverBubble").y, 1.2f, 2.2f);

        // Holding Space raises hoverHeight to its maximum, where it stays after Space is released.
        Run("hold Space", "wait 5", "release Space", "wait 3");
        Assert.Equal(hover.maxHoverHeight, hover.hoverHeight);
        Assert.InRange(At("HoverBubble").y, 4f, 5.2f);

        // Mouse0 toggles loading mode. The first press frees the cursor and lets the bubble drop
        // to rest. The second press locks the cursor again and the bubble climbs back up.
        Assert.Contains("cursor None", Run("press Mouse0", "wait 3"));
        Assert.InRange(At("HoverBubble").y, 0.49f, 0.51f);
        Assert.Contains("cursor Locked", Run("press Mouse0", "wait 3"));
        Assert.True(At("HoverBubble").y > 4f);
    }

    [Fact]
    public void OrbitCameraTurnsItsTargetAndKeepsItsPitchWithinLimits()
    {
        Run("click UI LoadScene SampleScene", "wait 1", "mouse 10 0", "wait 1");
        var camera = Find("Bubble Camera").GetComponent<ThirdPersonCameraFollow>();
        // A horizontal mouse move of 10 turns the target about 30 degrees in yaw.
        Assert.InRange(Find("HoverBubble").transform.eulerAngles.y, 29f, 31f);

        // A large downward move drives the pitch to maxYAngle. The camera then sits distance times
        // sin(maxYAngle) plus height above the target, with 0.1 of slack. An upward move drives it
        // to minYAngle.
        Run("mouse 0 -1000", "wait 1");
        Assert.InRange(At("Bubble Camera").y - At("HoverBubble").y, 5.9f, camera.distance * Mathf.Sin(camera.maxYAngle * Mathf.Deg2Rad) + camera.height + 0.1f);
        Run("mouse 0 1000", "wait 1");
        Assert.InRange(At("Bubble Camera").y - At("HoverBubble").y, camera.distance * Mathf.Sin(camera.minYAngle * Mathf.Deg2Rad) + camera.height - 0.1f, 0.7f);
    }

    [Fact]
    public void PendulumSwingsToBothSidesAtRopeLengthFromThePivot()
    {
        Run("click UI LoadScene SampleScene");
        var pendulum = Find("Bob").GetComponent<SimplePendulum>();
        var offsets = new List<float>();
        // 150 frames of 0.02 seconds cover three seconds. In every frame the bob stays ropeLength
        // from the pivot, within 1e-3.
        for (int i = 0; i < 150; i++)
        {
            Run("wait 0.02");
            Vector3 offset = At("Bob") - At("Pivot");
            Assert.InRange(offset.magnitude, pendulum.ropeLength - 1e-3f, pendulum.ropeLength + 1e-3f);
            offsets.Add(offset.x);
        }
        // Reach is the horizontal offset at the starting angle. Each side's swing must reach at
        // least 0.9 and must never exceed that starting amplitude.
        float reach = pendulum.ropeLength * Mathf.Sin(pendulum.initialAngleDeg * Mathf.Deg2Rad) + 1e-3f;
        Assert.InRange(offsets.Min(), -reach, -0.9f);
        Assert.InRange(offsets.Max(), 0.9f, reach);
    }

    [Fact]
    public void PlatformFollowsTheBall()
    {
        Run("click UI LoadScene SampleScene", "hold W D", "wait 1.5");
        // The platform copies the ball's x and z exactly, while its height stays at -0.1.
        Assert.Equal(new Vector3(At("Ball").x, -0.1f, At("Ball").z), At("Platform"));
        Assert.True(At("Platform").z > 2);
    }

    [Fact]
    public void SpawnedBubblesRiseAndReturnToTheirStartHeightWithTheirSound()
    {
        // The fixed seed makes the spawn positions the same on every run.
        UnityEngine.Random.InitState(7);
        Run("click UI LoadScene City", "wait 0.02");
        var bubbles = Engine.Objects.Where(o => o.name == "FloatingBubble(Clone)").ToList();
        Assert.Equal(50, bubbles.Count);
        Assert.All(bubbles, b => Assert.True(Math.Abs(b.transform.position.x) <= 100 && Math.Abs(b.transform.position.z) <= 100 && b.transform.position.y is >= 0 and <= 40.1f));

        var starts = bubbles.ToDictionary(b => b, b => b.transform.position.y);
        Run("wait 1");
        // Every bubble rises two units in the first second, within 0.01.
        Assert.All(bubbles, b => Assert.InRange(b.transform.position.y - starts[b], 1.99f, 2.01f));

        WaitFor(() => bubbles.Any(b => b.GetComponent<AudioSource>().playCount > 0), 30);
        var returned = bubbles.First(b => b.GetComponent<AudioSource>().playCount > 0);
        // Back at the height it was spawned at, which lies a frame or two of rising below where it was first seen.
        Assert.InRange(returned.transform.position.y, starts[returned] - 0.1f, starts[returned] - 0.03f);
    }

    [Fact]
    public void BezierPointsRunFromAToDAlongTheCurve()
    {
        Vector3 a = new Vector3(0, 0, 0), b = new Vector3(0, 4, 0), c = new Vector3(4, 4, 0), d = new Vector3(4, 0, 2);
        var points = new List<Vector3> { a };
        // The list already holds a, and the curve's points are appended after it.
        BezierCurve.GetBezierCurve(a, b, c, d, points);
        Assert.Equal(a, points[0]);
        Assert.Equal(d, points[^1]);
        for (int i = 0; i < points.Count - 1; i++)
        {
            // Points are expected at steps of 0.1 in t. The loop leaves out the last point, which
            // is checked against d above.
            float t = i * 0.1f, u = 1 - t;
            Vector3 expected = u * u * u * a + 3 * u * u * t * b + 3 * u * t * t * c + t * t * t * d;
            Assert.True((points[i] - expected).magnitude < 1e-3f, $"point {i} is off the curve");
        }
    }

    [Fact]
    public void QuitGameEndsTheHostAndKeepsThePrefs()
    {
        Find("Highscore").GetComponent<HighScoreUIManager>().ClearHigh();
        Run("click UI QuitGame");
        Assert.True(host.Quit);
        // The temporary file starts empty, so Score= text in it was written out through the game's
        // prefs.
        Assert.Contains("Score=", File.ReadAllText(prefsFile));
    }
}
