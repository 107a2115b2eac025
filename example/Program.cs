// The start: plays the engine's part for one level and no more. It lays out the scene as a scene file
// would, runs frames, plays a drag, a helix entering a liquid ring and the nickname panel, and prints
// what the scripts did.
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds one level in code, wiring each serialized field through Engine.Set as a scene file would;
/// Main and the tests construct it, then run frames to play the level.
/// </summary>
public class Level
{
    public readonly GameObject tower = new GameObject("Tower"), cylinder = new GameObject("Cylinder");
    public readonly GameObject loader = new GameObject("Loader"), panel = new GameObject("NickNamePanel");
    /// <summary>
    /// Each array holds eight blank materials named by index, so a caller can tell which one a
    /// script picked with Array.IndexOf or Assert.Same; the tests expect index 2 after one call to
    /// the matching PlayerPrefsManager setter.
    /// </summary>
    public readonly Material[] cylinderMaterials = Blank("Cylinder"), liquidMaterials = Blank("Liquid");
    /// <summary>
    /// Filled by the constructor: ring 1 at y 3 and ring 2 at y 7, from 3 + 4 * i.
    /// </summary>
    public readonly MovingLiquid[] rings = new MovingLiquid[2];
    public readonly GameHandler gameHandler = new GameObject("GameHandler").AddComponent<GameHandler>();
    public readonly InputField input = new GameObject("NickNameInput").AddComponent<InputField>();
    public readonly Button button = new GameObject("SaveButton").AddComponent<Button>();
    public readonly Text response = new GameObject("ResponseText").AddComponent<Text>();

    public Level()
    {
        // The active scene name starts as Game; the tests read it back to tell whether a nickname
        // save went on to Leaderboard.
        SceneManager.LoadScene("Game");
        cylinder.transform.parent = tower.transform;
        cylinder.AddComponent<Renderer>();
        StageBuilder builder = tower.AddComponent<StageBuilder>();
        // Engine.Set finds the field by this exact string, so if the field is renamed, GetField
        // returns null and this line throws.
        Engine.Set(builder, "cylinder", cylinder);
        Engine.Set(builder, "cMaterials", cylinderMaterials);
        tower.AddComponent<RotationController>();
        // The ball starts at y 0.5 and the camera at y 3; the tests expect 10.5 and 13 after a
        // 10-stage tower, each raised by the stage count.
        new GameObject("FireBall").AddComponent<FireBall>().transform.position = new Vector3(0, 0.5f, -1.5f);
        GameObject camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraFollower>().transform.position = new Vector3(0, 3, -25);
        new GameObject("PanelController").AddComponent<PanelController>();

        for (int i = 0; i < rings.Length; i++)
        {
            GameObject ring = new GameObject("Liquid " + (i + 1));
            ring.transform.position = new Vector3(0, 3 + 4 * i, 0);
            ring.AddComponent<Renderer>();
            Engine.Set(ring.AddComponent<ScrollingUVs_Layers>(), "cMaterials", liquidMaterials);
            rings[i] = ring.AddComponent<MovingLiquid>();
        }
        // Only ring 1 has standStill set to false; ring 2 keeps MovingLiquid's own default, and
        // Main prints both rings' turns side by side.
        Engine.Set(rings[0], "standStill", false);

        loader.AddComponent<RectTransform>();
        loader.AddComponent<simplerotate>();
        // Kept off until an answer comes; RunUntil waits for it to turn on as the sign that the
        // save finished.
        response.enabled = false;
        panel.transform.localScale = new Vector3(0, 0, 0); // hidden until NickName shows it
        NickName nickName = panel.AddComponent<NickName>();
        Engine.Set(nickName, "nickNameInput", input.gameObject);
        Engine.Set(nickName, "loader", loader);
        Engine.Set(nickName, "nickNameButton", button);
        Engine.Set(nickName, "responseText", response);
        new GameObject("LevelManager").AddComponent<LevelManager>();
    }

    static Material[] Blank(string name)
    {
        return Enumerable.Range(0, 8).Select(i => new Material { name = name + " " + i }).ToArray();
    }

    // runs frames, a few milliseconds apart, until done or the frames run out
    public static bool RunUntil(Func<bool> done, int frames = 500)
    {
        // done is tested before each frame and once more at the end, so a condition that is
        // already true returns true without running a frame.
        for (int i = 0; i < frames && !done(); i++)
        {
            Engine.RunFrames();
            // Frames only advance Engine.frame; the sleep gives real time for an HTTP task to
            // finish, so 500 frames wait at least about five seconds.
            Thread.Sleep(10);
        }
        return done();
    }

    // how far a transform turns about y over some frames, in degrees from -180 to 180
    public static float Turn(Transform transform, int frames)
    {
        float before = transform.localEulerAngles.y;
        Engine.RunFrames(frames);
        // Adding 540 and taking the remainder by 360 wraps the difference: before 359 and after 1
        // gives (1 - 359 + 540) % 360 - 180 = 2, not -358.
        return (transform.localEulerAngles.y - before + 540f) % 360f - 180f;
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        // Exactly two arguments are needed, the first an integer level; anything else prints the
        // usage and exits with 2.
        if (args.Length != 2 || !int.TryParse(args[0], out int levelNumber))
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- LEVEL NICKNAME");
            return 2;
        }
        using ScoreServer server = Environment.GetEnvironmentVariable("WEB_BASE_URL") == null ? new ScoreServer() : null;
        // A local score server is started only when WEB_BASE_URL is unset, and its Url then
        // becomes that variable so UnityWebRequest sends to it; a null server in the using
        // declaration is not disposed.
        if (server != null)
        {
            Environment.SetEnvironmentVariable("WEB_BASE_URL", server.Url);
        }

        PlayerPrefsManager.SetCurrentLevel(levelNumber); // as the game does when a level is won
        Level level = new Level();
        // The result is ignored, so printing goes on even if the game never starts within 500
        // frames.
        Level.RunUntil(level.gameHandler.GetGameStarted);
        StageBuilder builder = level.tower.GetComponent<StageBuilder>();
        Console.WriteLine($"level {levelNumber}: a tower of {builder.GetStagesCount()} stages");
        foreach (GameObject stage in builder.GetCreatedStages())
        {
            Console.WriteLine($"  {stage.name} at y {stage.transform.position.y}");
        }
        Material cylinderMaterial = level.cylinder.GetComponent<Renderer>().sharedMaterial;
        // IndexOf gives -1 if the renderer holds none of the eight materials.
        Console.WriteLine($"cylinder scale {level.cylinder.transform.localScale}, material {Array.IndexOf(level.cylinderMaterials, cylinderMaterial)}");

        float before = level.tower.transform.localEulerAngles.y;
        // A single touch moved 140 pixels right is held for three frames and then lifted; the
        // tests expect this drag to turn the tower by -1 degree over three frames once the game
        // has started.
        Input.touches.Add(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(140, 0) });
        Engine.RunFrames(3);
        Input.touches.Clear();
        Console.WriteLine($"tower y-rotation {before:F2} before the drag, {level.tower.transform.localEulerAngles.y:F2} after");

        // The rings are measured one after the other, so ring 2's five frames come after ring 1's.
        float[] turns = level.rings.Select(ring => Level.Turn(ring.transform, 5)).ToArray();
        // SendMessage calls OnTriggerEnter on each component of ring 1 that has one, passing a
        // collider on a new object named like a helix piece.
        level.rings[0].gameObject.SendMessage("OnTriggerEnter", new GameObject("Helix 1").AddComponent<Collider>());
        for (int i = 0; i < level.rings.Length; i++)
        {
            Console.WriteLine($"ring {i + 1} turned {turns[i]:F2} degrees before the helix touched ring 1, {Level.Turn(level.rings[i].transform, 5):F2} after");
        }
        Console.WriteLine($"liquid texture offset {level.rings[0].GetComponent<Renderer>().sharedMaterial.GetTextureOffset("_MainTex")}");
        Console.WriteLine($"spinner z-rotation {level.loader.transform.rotation.eulerAngles.z:F0}");
        // The constructor set the scale to 0, so x is 1 only if a script has shown the panel.
        Console.WriteLine($"nickname panel shown at start: {level.panel.transform.localScale.x == 1}");

        level.input.text = args[1];
        // RunUntil then runs frames until the response text is enabled, which the tests expect
        // both after an answer and after a failed request.
        level.panel.GetComponent<NickName>().SaveNickName(); // the button's click
        Level.RunUntil(() => level.response.enabled);
        Console.WriteLine(level.response.text);
        Console.WriteLine($"button on: {level.button.interactable}");
        // The ?? prints (none) when no nickname was saved.
        Console.WriteLine($"saved nickname: {PlayerPrefsManager.GetNickName() ?? "(none)"}");
        Console.WriteLine($"active scene: {SceneManager.GetActiveScene().name}");
        return 0;
    }
}
