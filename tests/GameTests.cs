/*
 * xUnit tests that build a Level, run frames and check what the game scripts did to transforms,
 * materials, saved prefs and the score server's answer. The engine's scene list, coroutines,
 * PlayerPrefs and touches are static, and so are FireBall's flags, so the constructor clears them
 * before each test and the assembly attribute turns off parallel runs. Time is counted in frames,
 * with deltaTime taken from the stub's frame rate rather than the clock. The nickname tests also
 * wait in real time for an HTTP answer, through Level.RunUntil.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    static readonly Touch Drag = new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(140, 0) };

    public GameTests()
    {
        Engine.Reset();
        // Engine.Reset does not touch FireBall's stop flags, so they are cleared here, and each
        // test starts with both false.
        FireBall.stopRotationRight = FireBall.stopRotationLeft = false;
    }

    [Fact]
    public void TowerIsBuiltFromTheTopDownAndTheGameStarts()
    {
        Level level = new Level();
        Engine.RunFrames();
        // After one frame the game has not started yet; RunUntil then waits up to 500 frames for
        // fireItUp and GetGameStarted, which StartGame sets together.
        Assert.False(level.gameHandler.GetGameStarted());
        Assert.True(Level.RunUntil(() => FireBall.fireItUp && level.gameHandler.GetGameStarted()));

        var stages = level.tower.GetComponent<StageBuilder>().GetCreatedStages();
        // With no saved level the tower has 10 stages and the cylinder scale is 10 in y; the list
        // runs from the top easy stage at y 9 down to StageLast at y 0.
        Assert.Equal(10, stages.Count);
        Assert.Equal(10f, level.cylinder.transform.localScale.y);
        Assert.Equal(("Prefabs/Stages/Easy/Stage 1", 9f), (stages[0].name, stages[0].transform.position.y));
        Assert.Equal(("Prefabs/Stages/StageLast", 0f), (stages[^1].name, stages[^1].transform.position.y));
        // each stage is turned about y by the whole degrees that Random.Range gives
        Assert.All(stages, stage => Assert.Equal(Mathf.RoundToInt(stage.transform.eulerAngles.y), stage.transform.eulerAngles.y, 2));
        // 10.5 is the ball's start of 0.5 plus 10 stages, and 13 is the camera's 3 plus 10.
        Assert.Equal(10.5f, Object.FindObjectOfType<FireBall>().transform.position.y);
        Assert.Equal(13f, Object.FindObjectOfType<CameraFollower>().transform.position.y);
    }

    [Fact]
    public void SavedLevelGivesATallerTowerAndTheSavedMaterial()
    {
        // The test expects level 5 to give 12 stages, and one call to SetLastCylinderMaterial to
        // give cylinderMaterials[2] with a texture scale of 18 in y.
        PlayerPrefsManager.SetCurrentLevel(5);
        PlayerPrefsManager.SetLastCylinderMaterial();
        Level level = new Level();
        Assert.True(Level.RunUntil(level.gameHandler.GetGameStarted));

        Assert.Equal(12, level.tower.GetComponent<StageBuilder>().GetCreatedStages().Count);
        Assert.Equal(12f, level.cylinder.transform.localScale.y);
        Material material = level.cylinder.GetComponent<Renderer>().sharedMaterial;
        Assert.Same(level.cylinderMaterials[2], material);
        Assert.Equal(18f, material.GetTextureScale("_MainTex").y);
    }

    [Fact]
    public void TowerTurnsByADragHeldByTheBallAndOnlyWhilePlaying()
    {
        Level level = new Level();
        Transform tower = level.tower.transform;
        // The drag is held from before the start, so the first frame turns nothing; once started,
        // three frames turn the tower by -1 degree.
        Input.touches.Add(Drag);
        Assert.Equal(0f, Level.Turn(tower, 1));
        Assert.True(Level.RunUntil(level.gameHandler.GetGameStarted));
        Assert.Equal(-1f, Level.Turn(tower, 3), 3);

        // With stopRotationRight set, the same drag gives +2 degrees in one frame and with
        // stopRotationLeft set it gives -2; after SetRestartStatus it gives 0.
        FireBall.stopRotationRight = true;
        Assert.Equal(2f, Level.Turn(tower, 1), 3);
        FireBall.stopRotationRight = false;
        FireBall.stopRotationLeft = true;
        Assert.Equal(-2f, Level.Turn(tower, 1), 3);
        Object.FindObjectOfType<PanelController>().SetRestartStatus();
        Assert.Equal(0f, Level.Turn(tower, 1));
    }

    [Fact]
    public void LiquidRingTurnsOnceStartedTheOtherWayWhenAHelixEntersAndStopsOnRestart()
    {
        Level level = new Level();
        Transform ring = level.rings[0].transform;
        Assert.Equal(0f, Level.Turn(ring, 1));
        Assert.True(Level.RunUntil(level.gameHandler.GetGameStarted));

        // The speed is only bounded, 2 to 4 degrees over three frames in either direction, so the
        // reverse turn is checked against the measured value to two decimals.
        float before = Level.Turn(ring, 3);
        Assert.InRange(System.Math.Abs(before), 2f, 4f);
        // A helix entering reverses the turn; with infiniteRotation set, a second entry leaves the
        // direction as it is.
        level.rings[0].gameObject.SendMessage("OnTriggerEnter", new GameObject("Helix 4").AddComponent<Collider>());
        Assert.Equal(-before, Level.Turn(ring, 3), 2);
        Engine.Set(level.rings[0], "infiniteRotation", true);
        level.rings[0].gameObject.SendMessage("OnTriggerEnter", new GameObject("Helix 2").AddComponent<Collider>());
        Assert.Equal(-before, Level.Turn(ring, 3), 2);

        Object.FindObjectOfType<PanelController>().SetRestartStatus();
        Assert.Equal(0f, Level.Turn(ring, 1));
    }

    [Fact]
    public void LiquidMaterialComesFromPrefsAndItsOffsetScrolls()
    {
        // One call made before the Level is built selects liquidMaterials[2]; after three frames
        // the x offset is expected to be 3/30 = 0.1.
        PlayerPrefsManager.SetLastLiquidMaterial();
        Level level = new Level();
        Engine.RunFrames(3);

        Material material = level.rings[0].GetComponent<Renderer>().sharedMaterial;
        Assert.Same(level.liquidMaterials[2], material);
        Assert.Equal(3f / 30, material.GetTextureOffset("_MainTex").x, 4);
    }

    [Fact]
    public void SpinnerTurnsInStepsOf72Degrees()
    {
        Level level = new Level();
        Engine.RunFrames(4);
        // After four frames the z angle is 0, and two frames later it is 288, which is -72 wrapped
        // into 0 to 360.
        Assert.Equal(0f, level.loader.transform.rotation.eulerAngles.z, 2);
        Engine.RunFrames(2);
        Assert.Equal(288f, level.loader.transform.rotation.eulerAngles.z, 2);
    }

    [Fact]
    public void LevelsMoveOnAndScoresOnlyRise()
    {
        // Unlocking 3 and then 1 leaves 4 as both the unlocked and the current level, so the lower
        // unlock does not lower it.
        PlayerPrefsManager.UnlockLevel(3);
        PlayerPrefsManager.UnlockLevel(1);
        Assert.Equal((4, 4), (PlayerPrefsManager.GetUnlockedLevel(), PlayerPrefsManager.GetCurrentLevel()));

        // Setting 50 and then 20 keeps 50 in all four records.
        foreach (int points in new[] { 50, 20 })
        {
            PlayerPrefsManager.SetBestResult(points);
            PlayerPrefsManager.SetLastHighScore(points);
            PlayerPrefsManager.SetBestCombo(points);
            PlayerPrefsManager.SetLastComboHighScore(points);
        }
        Assert.Equal((50, 50), (PlayerPrefsManager.GetBestResult(), PlayerPrefsManager.GetLastHighScore()));
        Assert.Equal((50, 50), (PlayerPrefsManager.GetBestCombo(), PlayerPrefsManager.GetLastComboHighScore()));
    }

    [Fact]
    public void CountersWrapCountAndReset()
    {
        // The liquid counter starts at 1 and each call adds one; after seven calls both counters
        // have wrapped back to 1.
        for (int i = 0; i < 7; i++)
        {
            Assert.Equal(i + 1, PlayerPrefsManager.GetLastLiquidMaterial());
            PlayerPrefsManager.SetLastCylinderMaterial();
            PlayerPrefsManager.SetLastLiquidMaterial();
        }
        Assert.Equal((1, 1), (PlayerPrefsManager.GetLastCylinderMaterial(), PlayerPrefsManager.GetLastLiquidMaterial()));

        PlayerPrefsManager.SetRestartCount();
        PlayerPrefsManager.SetRestartCount();
        Assert.Equal(2, PlayerPrefsManager.GetRestartCount());
        PlayerPrefsManager.ResetRestartCount();
        Assert.Equal(0, PlayerPrefsManager.GetRestartCount());
    }

    [Fact]
    public void RewardCountIsSetBackOnANewDay()
    {
        // The first check runs before any reward is counted; one counted reward still allows a
        // video.
        PlayerPrefsManager.CanShowRewardVideo();
        PlayerPrefsManager.SetCurrentRewardCount();
        Assert.True(PlayerPrefsManager.CanShowRewardVideo());
        Assert.Equal(1, PlayerPrefsManager.GetCurrentRewardCount());

        // Storing yesterday's date under last_date, in DateTime's default string form, makes the
        // next check set the count back to 0.
        PlayerPrefs.SetString("last_date", System.DateTime.Today.AddDays(-1).ToString());
        PlayerPrefsManager.CanShowRewardVideo();
        Assert.Equal(0, PlayerPrefsManager.GetCurrentRewardCount());
    }

    /// <summary>
    /// Builds a fresh scene aimed at the given URL, types the name and saves; the panel must be
    /// shown after one frame, and the loader must be inactive once the response turns on.
    /// </summary>
    static Level SaveNickName(string url, string nickName)
    {
        Engine.Reset();
        // The variable stays set for the rest of the process, and UnityWebRequest reads it on
        // every request.
        System.Environment.SetEnvironmentVariable("WEB_BASE_URL", url);
        Level level = new Level();
        Engine.RunFrames();
        Assert.Equal(1f, level.panel.transform.localScale.x);
        level.input.text = nickName;
        level.panel.GetComponent<NickName>().SaveNickName();
        Assert.True(Level.RunUntil(() => level.response.enabled));
        Assert.False(level.loader.activeSelf);
        return level;
    }

    [Fact]
    public void NickNameIsSavedOnTheScoreServer()
    {
        using ScoreServer server = new ScoreServer();
        Level level = SaveNickName(server.Url, "Alice");

        // A success stores the name, turns the button off and loads the Leaderboard scene.
        Assert.Equal("Success! Your nickname has been saved!", level.response.text);
        Assert.Equal("Alice", PlayerPrefsManager.GetNickName());
        Assert.False(level.button.interactable);
        Assert.Equal("Leaderboard", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void NickNameRefusedOrUnansweredIsNotSaved()
    {
        // The first save sends an empty name, which the server answers with Failed; the second
        // goes to the same URL after the server is disposed, so no answer comes and the request
        // fails.
        string closed;
        using (ScoreServer server = new ScoreServer())
        {
            closed = server.Url;
            AssertNotSaved(SaveNickName(server.Url, ""));
        }
        AssertNotSaved(SaveNickName(closed, "Alice"));
    }

    static void AssertNotSaved(Level level)
    {
        // Both kinds of failure show this message, leave the button on, save no nickname and stay
        // in the Game scene.
        Assert.Equal("A problem accuried! Please try again and check your internet connection!", level.response.text);
        Assert.True(level.button.interactable);
        Assert.Null(PlayerPrefsManager.GetNickName());
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
    }
}
