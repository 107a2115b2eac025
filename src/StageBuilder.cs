/*
 * Builds a level's tower from the stored level number. Awake derives the cylinder height from the
 * level, SetupPercentage turns the height into easy, medium and hard counts, and SetupStageList
 * maps each height to a stage resource path. BuildStages then instantiates stages near the camera
 * view. Each stage path is loaded from Resources once; the first instance is kept and cloned
 * later, with its children reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

public class StageBuilder : MonoBehaviour
{
    [SerializeField] private GameObject cylinder;
    [SerializeField] private Material[] cMaterials;

    private int maxEasyStages = 21; // Max stages easy count
    private int maxMediumStages = 8; // Max stages medium count
    private int maxHardStages = 8; // Max stages hard count

    private int minEasyPercent = 60; // Min easy stages percent
    private int maxEasyPercent = 100; // Max easy stages percent
    private int maxMediumPercent = 30; // Max medium stages percent
    private int maxHardPercent = 10; // Max hard stages percent

    private int currentEasyPercent; // Current easy stages percent
    private int easyCount; // Total easy stages count
    private int minMediumPercent = 0; // Min medium percent
    private int currentMediumPercent; // Current medium stages percent
    private int mediumCount; // Total medium stages count
    private int minHardPercent = 0; // Min hard percent
    private int currentHardPercent; // Current hard stages percent
    private int hardCount; // Total hard stages count

    private int percentChangeStep = 5; // Every 5 stage stage difficultys percents will be changed 

    private int minScale = 10; // Cylinder start scale
    private int cylinderStep = 3; // Increase scale every 3 level
    private int currentLevel = 1; // Current level

    private FireBall fireball; // Fireball instance
    private CameraFollower cameraFollower; // CameraFollower instance
    private GameHandler gameHandler; // GameHandler instance

    private List<int> lastBuildKey = new List<int>();
    private List<GameObject> createdStages = new List<GameObject>();

    /// <summary>
    /// Maps height to a stage path under Prefabs/Stages; height 0 holds the last stage and minScale
    /// - 1 the first.
    /// </summary>
    private Dictionary<int, string> stages = new Dictionary<int, string>();
    private Dictionary<string, GameObject> cachedStages = new Dictionary<string, GameObject>();

    private void Awake()
    {
        Application.targetFrameRate = 30;

        currentEasyPercent = maxEasyPercent;
        currentMediumPercent = minMediumPercent;
        currentHardPercent = minHardPercent;
        
        currentLevel = PlayerPrefsManager.GetCurrentLevel();
        fireball = FindObjectOfType<FireBall>();
        cameraFollower = FindObjectOfType<CameraFollower>();
        gameHandler = FindObjectOfType<GameHandler>();

        // Height grows by one at i = 1, 4, 7, ..., giving 10 + ceil((level - 1) / 3). Level 1
        // gives 10, level 2 gives 11 and level 8 gives 13.
        for (int i = 1; i < currentLevel; i++)
        {
            if (i % cylinderStep != 1)
            {
                continue;
            }

            minScale++;
        }
        
        fireball.SetStartPosition(minScale);
        cameraFollower.SetStartPosition(minScale);
        cylinder.transform.localScale = new Vector3(1, minScale, 1);
        
        Renderer renderer = cylinder.GetComponent<Renderer>();
        // The stored index runs 1 to 7, so cMaterials needs at least eight entries.
        renderer.material = cMaterials[PlayerPrefsManager.GetLastCylinderMaterial()];

        renderer.material.SetTextureScale("_MainTex", new Vector2(1, minScale * 1.5f));
        
        SetupPercentage();
        SetupStageList();
        StartCoroutine(BuildStages());

        // StartCoroutine runs BuildStages only up to its first yield, so Setup can run before
        // every stage exists.
        gameHandler.Setup();
    }

    private void SetupPercentage()
    {
        for (int i = 0; i < currentLevel; i++)
        {
            // Only i = 6, 11, 16, ... take a step, so level 7 is the first whose mix is not all
            // easy.
            if (i % percentChangeStep != 1 || i == 1)
            {
                continue;
            }

            if (currentEasyPercent <= minEasyPercent)
            {
                continue;
            }

            if (currentMediumPercent > maxMediumPercent)
            {
                continue;
            }

            if (currentHardPercent > maxHardPercent)
            {
                continue;
            }

            // Each step moves one point from easy to medium. Level 12, with steps at 6 and 11,
            // ends at 98 easy and 2 medium.
            currentEasyPercent--;
            currentMediumPercent++;

            // When medium reaches 6, 11, 16, ..., a further easy point moves, this time to hard,
            // while easy stays above 60 and hard below 10.
            if (currentMediumPercent % percentChangeStep == 1 && currentMediumPercent >= percentChangeStep)
            {
                if (currentEasyPercent > minEasyPercent)
                {
                    currentEasyPercent--;
                }

                if (currentHardPercent < maxHardPercent)
                {
                    currentHardPercent++;
                }
            }

            // Medium never ends a step above 30: when it reaches 31 it drops back, and the point
            // goes to hard instead.
            if (currentMediumPercent > maxMediumPercent && currentMediumPercent >= percentChangeStep)
            {
                currentMediumPercent--;

                if (currentHardPercent < maxHardPercent)
                {
                    currentHardPercent++;
                }
            }
        }

        // Counts are rounded shares of the height. Level 1 gives 10 easy and nothing else; level
        // 12 gives round(0.98 × 14) = 14 easy and round(0.02 × 14) = 0 medium.
        easyCount = Mathf.RoundToInt(currentEasyPercent / 100f * minScale);
        mediumCount = Mathf.RoundToInt(currentMediumPercent / 100f * minScale);
        hardCount = Mathf.RoundToInt(currentHardPercent / 100f * minScale);
    }

    private void SetupStageList()
    {
        int easyInt = 1;
        int mediumInt = 2;
        int hardInt = 3;

        stages.Add(minScale - 1, "Easy/Stage 1"); // First stage
        
        // Fills heights minScale - 2 down to 1. At level 1 that is 8 heights, all easy, since the
        // medium and hard counts are 0 and the 10 easy suffice.
        for (int i = minScale - 2; i > 0; i--)
        {
            int generateStageTypeId = Random.Range(1, 4);

            // A drawn type whose count is used up falls back to easy for medium and hard. If the
            // resulting count is also zero, the height stays empty.
            if (mediumCount <= 0 && generateStageTypeId == mediumInt)
            {
                generateStageTypeId = easyInt;
            }
            else if (hardCount <= 0 && generateStageTypeId == hardInt)
            {
                generateStageTypeId = easyInt;
            }
            
            if (generateStageTypeId == easyInt && easyCount > 0)
            {
                easyCount--;
                int stageNumber = Random.Range(1, maxEasyStages);
                stages.Add(i, "Easy/Stage " + stageNumber);
            }
            else if (generateStageTypeId == mediumInt && mediumCount > 0)
            {
                mediumCount--;
                int stageNumber = Random.Range(1, maxMediumStages);
                stages.Add(i, "Medium/Stage " + stageNumber);
            }
            else if (generateStageTypeId == hardInt && hardCount > 0)
            {
                hardCount--;
                int stageNumber = Random.Range(1, maxHardStages);
                stages.Add(i, "Hard/Stage " + stageNumber);
            }
        }
        stages.Add(0, "StageLast"); // Last Stage
    }

    /// <summary>
    /// Walks the height map and builds each unbuilt stage that is near the view, plus the first and
    /// last stages. Skipped stages stay unrecorded, so a later run can build them. At the end it
    /// starts the game if it has not started.
    /// </summary>
    public IEnumerator BuildStages()
    {
        int firstStageKey = minScale - 1;
        
        foreach (var stage in stages)
        {
            if (lastBuildKey.Contains(stage.Key))
            {
                continue;
            }
            
            Vector3 pos = new Vector3(0, stage.Key, 0);
            Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);

            // The shift accepts points from half a screen below the bottom edge up to the middle.
            // At 1000 pixels, y 300 becomes 800 and passes, while y 600 becomes 1100 and fails.
            screenPos.y = (screenPos.y + (Camera.main.pixelHeight / 2));
            
            // && binds tighter than ||, so the first and last stages are built wherever they are
            // on screen.
            if (screenPos.x > 0f && screenPos.x < Camera.main.pixelWidth && screenPos.y > 0f && screenPos.y < Camera.main.pixelHeight && screenPos.z > 0f || stage.Key == firstStageKey || stage.Key == 0)
            {
                GameObject stagePrefab;

                if (cachedStages.ContainsKey(stage.Value))
                {
                    // The clone comes from the kept scene instance, whose children may have moved.
                    // Each child is stopped, its gravity turned off, and its position, layer,
                    // rotation and active state restored from its Helix.
                    stagePrefab = Instantiate(cachedStages[stage.Value], transform);

                    for (int i = 0; i < stagePrefab.transform.childCount; i++)
                    {
                        Rigidbody rbBlock = stagePrefab.transform.GetChild(i).GetComponent<Rigidbody>();

                        if (rbBlock)
                        {
                            rbBlock.velocity = Vector3.zero;
                            rbBlock.angularVelocity = Vector3.zero;
                            rbBlock.useGravity = false;
                        }
                        
                        Helix helix = stagePrefab.transform.GetChild(i).GetComponent<Helix>();
                        stagePrefab.transform.GetChild(i).transform.localPosition = Vector3.zero;
                        stagePrefab.transform.GetChild(i).gameObject.layer = helix.layer;
                        
                        float rotY = helix.rot > 180 ? helix.rot - 360 : helix.rot;
                        stagePrefab.transform.GetChild(i).transform.localEulerAngles = new Vector3(0, rotY, 0);
                        stagePrefab.transform.GetChild(i).gameObject.SetActive(true);
                    }

                }
                else
                {
                    ResourceRequest rq = Resources.LoadAsync<GameObject>("Prefabs/Stages/" + stage.Value);

                    while (!rq.isDone || rq.asset == null)
                    {
                        yield return null;
                    }

                    stagePrefab = Instantiate(rq.asset, transform) as GameObject;
                }

                stagePrefab.transform.position = new Vector3(0, stage.Key, 0);
                
                // The first stage keeps its prefab orientation; every other stage gets a random
                // whole-degree turn from -360 to 359.
                if (stage.Key != firstStageKey)
                {
                    Vector3 rot = stagePrefab.transform.eulerAngles;
                    rot.y = Random.Range(-360, 360);
                    stagePrefab.transform.eulerAngles = rot;
                }

                lastBuildKey.Add(stage.Key);
                createdStages.Add(stagePrefab.gameObject);

                if (!cachedStages.ContainsKey(stage.Value))
                {
                    // On a path's first build, each child with a Helix records its local Y angle
                    // and layer, the state later clones are reset to.
                    for (int i = 0; i < stagePrefab.transform.childCount; i++)
                    {
                        Helix helix = stagePrefab.transform.GetChild(i).GetComponent<Helix>();

                        if (!helix)
                        {
                            continue;
                        }

                        helix.rot = stagePrefab.transform.GetChild(i).transform.localEulerAngles.y;
                        helix.layer = stagePrefab.transform.GetChild(i).gameObject.layer;
                    }

                    cachedStages.Add(stage.Value, stagePrefab);
                }
            }
        }

        if (!gameHandler.GetGameStarted() && !FireBall.fireItUp)
        {
            gameHandler.StartGame();
        }
    }

    public List<GameObject> GetCreatedStages()
    {
        return createdStages;
    }

    /// <summary>
    /// Returns the height, the number of slots 0 to minScale - 1. This is not the count of stages
    /// placed, which can be lower.
    /// </summary>
    public int GetStagesCount()
    {
        return minScale;
    }
}
