/*
 * Runs a five-day, turn-based block-picking round and tracks its score and environmental impact.
 * resetGame builds a pool of template blocks and forces autoPopulate, which waits one second and
 * calls addShape to offer three candidate blocks for the next time of day. selectBlock keeps one
 * candidate, adds its cost to the shared static points, and destroys the other two. endRound
 * cleaves out-of-bounds units into a waste block that sets the impact totals, then starts the next
 * day or, after Friday, scores the game in delayEnd. Update eases the displayed score, timeline
 * and impact values toward their targets every frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class A_Controller : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awoken controller is the one other scripts reach.
    /// </summary>
    public static A_Controller instance;

    /// <summary>
    /// addShape advances timeOfDay before it makes an offer, so Start is never offered and the
    /// first offer of a day is Morning. No offer is made once Night is reached. COUNT only serves
    /// as the divisor for the timeline fraction in Update.
    /// </summary>
    public enum TOD
    {
        Start,
        Morning,
        Noon,
        Afternoon,
        Evening,
        Night,
        COUNT
    };

    /// <summary>
    /// addShape uses the first entry whose roundDescription equals the current timeOfDay for the
    /// round title and one randomly chosen option set.
    /// </summary>
    [System.Serializable]
    public struct blockData
    {
        public TOD roundDescription;
        public string roundTitle;
        public optionSet[] options;
    };

    public enum days
    {
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
    }
    [System.Serializable]
    public struct optionSet
    {
        public string o1;
        public string o2;
        public string o3;
    };

    /// <summary>
    /// selectBlock acts only in picking. autoPopulate does nothing in resetting unless forced.
    /// </summary>
    public enum pickStages
    {
        picking,
        picked,
        moving,
        resetting
    };
    public pickStages pickStage;

    [Header("Parameters")]
    public float startTimer = 120;
    public int startBudget = 100;

    [Header("Block Sets")]
    [SerializeField] A_Block genericBlock;
    /// <summary>
    /// Holds three inactive templates per blockDataSet entry. instantiatePrefab cycles through them
    /// when preGenerate is set. They are kept out of allBlocks, so clearing shapes never destroys
    /// them.
    /// </summary>
    private A_Block[] blockSetGenerated = new A_Block[0];

    [Header("Block Set Names")]
    public blockData[] blockDataSet;

    [Header("Spawn Points")]
    [SerializeField] Transform blockSpawn1;
    [SerializeField] Transform blockSpawn2;
    [SerializeField] Transform blockSpawn3;

    [Header("Bounds")]
    [SerializeField] A_GridSnap boundary;

    /// <summary>
    /// Static, so it is shared by every instance and by other classes. It is zeroed only in
    /// resetGame.
    /// </summary>
    public static int points;
    private int pointsHist;
    private static float pointsSlow;

    List<A_Block> allBlocks = new List<A_Block>();

    [Header("Impact")]
    public int i_Carbon;
    public int i_Energy;
    public int i_Waste;

    float i_CarbonSlow;
    float i_EnergySlow;
    float i_WasteSlow;

    List<A_Unit> cUnits = new List<A_Unit>();
    List<A_Unit> eUnits = new List<A_Unit>();
    List<A_Unit> wUnits = new List<A_Unit>();


    [Header("Parameters")]
    public days day;
    public TOD timeOfDay;
    public bool preGenerate;

    /// <summary>
    /// The three candidates currently on offer, at spawn points 1, 2 and 3 respectively.
    /// </summary>
    private static A_Block ab1, ab2, ab3;
    /// <summary>
    /// Index of the next template that instantiatePrefab will copy.
    /// </summary>
    private int genVersion;
    [Header("UI")]
    [SerializeField] Text t_Score, t_HighScore, t_LastScore;
    [SerializeField] Text t_Cost1, t_Title1, t_Cost2, t_Title2, t_Cost3, t_Title3, t_Win, t_Lose;
    [SerializeField] Text t_iCarbon, t_iEnergy, t_iWaste, t_iWasteWarning, t_roundTitle;
    [SerializeField] RectTransform rt_budget;
    [SerializeField] Button b_actionButton;
    [SerializeField] Slider s_timeline;
    [SerializeField] Image medal1, medal2, medal3;
    [SerializeField] ParticleSystem blueSparkles;
    float slowSlider;
    /// <summary>
    /// Medal tiers in Update: above 400 earns medal1, above 300 earns medal2, above 200 earns
    /// medal3.
    /// </summary>
    const int maxPoints = 400;
    const int minPoints = 200;

    /// <summary>
    /// Indexed by each unit's position, rounded, relative to the grid's transform position; rebuilt
    /// by updateGrid.
    /// </summary>
    public A_Unit[,] gridConnection;
    /// <summary>
    /// Set by checkUnits and addShape, and cleared by findUnitGroupings once it rebuilds the
    /// groupings.
    /// </summary>
    bool dirty;



    private void Awake()
    {
        instance = this;
        Application.targetFrameRate = 60;
    }
    void Start()
    {
        Screen.fullScreen = false;
        t_LastScore.text = "Last Score: 0";
        genericBlock.gameObject.SetActive(false);
        resetGame();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            this.resetGame();
        }
        if (Input.GetKeyDown(KeyCode.R))
        {
            PlayerPrefs.DeleteKey("HS");
            t_HighScore.text = "High Score: 0";
        }

        // The timeline value is day plus a fraction of it. For example, Tuesday (1) at Noon (2)
        // gives 1 + 2/6 ≈ 1.33.
        var tod = (float)timeOfDay / (int)TOD.COUNT;
        slowSlider = Mathf.Lerp(slowSlider, (float)day + tod, Time.deltaTime * 5f);
        s_timeline.value = slowSlider;

        pointsSlow = Mathf.Lerp(pointsSlow, points, Time.deltaTime * 2f);
        t_Score.text = "Points: " + Mathf.RoundToInt(pointsSlow).ToString();

        // Win Medals
        if (pointsHist != points)
        {
            medal1.gameObject.SetActive(false);
            medal2.gameObject.SetActive(false);
            medal3.gameObject.SetActive(false);
            if (points> maxPoints)
            {
                medal1.gameObject.SetActive(true);
            }
            else if (points> 300)
            {
                medal2.gameObject.SetActive(true);
            }
            else if (points > minPoints)
            {
                medal3.gameObject.SetActive(true);
            }
        }
        pointsHist = points;


        i_CarbonSlow = Mathf.Lerp(i_CarbonSlow, i_Carbon, Time.deltaTime * 2);
        i_EnergySlow = Mathf.Lerp(i_EnergySlow, i_Energy, Time.deltaTime * 2);
        i_WasteSlow = Mathf.Lerp(i_WasteSlow, i_Waste, Time.deltaTime * 2);

        t_iCarbon.text = "Carbon = " + Mathf.RoundToInt(i_CarbonSlow).ToString();
        t_iEnergy.text = "Energy = " + Mathf.RoundToInt(i_EnergySlow).ToString();
        t_iWaste.text = "Waste = " + Mathf.RoundToInt(i_WasteSlow).ToString();

        // This check uses the raw totals rather than the eased ones, so the warning appears as
        // soon as the sum exceeds 15.
        t_iWasteWarning.enabled = (i_Carbon+ i_Energy+ i_Waste) > 15;

    }
    /// <summary>
    /// The stage is set to resetting first and coroutines are stopped, so a pending delayEnd,
    /// autoPopulate or token move cannot act on the fresh state. The final autoPopulate is forced
    /// because the stage is still resetting at that point.
    /// </summary>
    void resetGame()
    {
        pickStage = pickStages.resetting;
        t_Title1.text = "";
        t_Title2.text = "";
        t_Title3.text = "";
        t_roundTitle.text = "";
        StopAllCoroutines();
        deleteSelectBlocks();
        timeOfDay = TOD.Start;
        points = 0;
        day = days.Monday;
        t_Cost1.transform.parent.gameObject.SetActive(false);
        t_Cost2.transform.parent.gameObject.SetActive(false);
        t_Cost3.transform.parent.gameObject.SetActive(false);
        b_actionButton.interactable = false;
        i_Energy = 0;
        i_Carbon = 0;
        i_Waste = 0;

        t_HighScore.text = "High Score: " + PlayerPrefs.GetInt("HS", 0).ToString();

        genVersion = 0;
        generateBlockSet();

        t_Win.gameObject.SetActive(false);
        t_Lose.gameObject.SetActive(false);

        // -1 never equals a real score, which forces Update to refresh the medals on the next
        // frame.
        pointsHist = -1;
        autoPopulate(true);
        blueSparkles.gameObject.SetActive(false);
    }

    /// <summary>
    /// Replaces the template pool. Each template is built by addShapeAction with addToSet false, so
    /// it stays out of allBlocks. It is then marked non-randomizing and hidden until
    /// instantiatePrefab copies it.
    /// </summary>
    void generateBlockSet()
    {
        for (int i = 0; i < blockSetGenerated.Length; i++)
        {
            Destroy(blockSetGenerated[i]);
        }
        blockSetGenerated = new A_Block[blockDataSet.Length * 3];
        for (int i = 0; i < blockSetGenerated.Length; i++)
        {
            blockSetGenerated[i] = addShapeAction(blockSpawn1, false);
            blockSetGenerated[i].randomizeBlock = false;
            blockSetGenerated[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Kills all existing shapes
    /// </summary>
    void clearShapes()
    {
        // Cleaving runs before the blocks are destroyed. Out-of-bounds units are unparented first,
        // so they survive in the new waste block.
        cleaveUnits();
        foreach (var item in allBlocks)
        {
            if (item)
            {
                Destroy(item.gameObject);
            }
        }
        allBlocks.Clear();
        A_Block.globalUnits.Clear();
        timeOfDay = TOD.Start;
    }

    /// <summary>
    /// Uses the boundary's bounds: an NA unit outside them becomes neutral, and any other unit
    /// outside them is marked outOfBounds. Destroyed and uninitialized units are skipped.
    /// Afterwards the groupings are flagged for a rebuild.
    /// </summary>
    public void checkUnits()
    {
        for (int i = 0; i < A_Block.globalUnits.Count; i++)
        {
            if (A_Block.globalUnits[i])
            {
                if (A_Block.globalUnits[i].initialized)
                {
                    var p = A_Block.globalUnits[i].transform.position;
                    if (A_Block.globalUnits[i].unitType == A_Unit.unitTypes.NA)
                    {
                        A_Block.globalUnits[i].neutral = !boundary.bounds.Contains(p);
                    }
                    else
                    {
                        A_Block.globalUnits[i].outOfBounds = !boundary.bounds.Contains(p);
                    }
                }
            }
        }
        dirty = true;
    }

    /// <summary>
    /// Collects colliding, non-NA units outside the boundary and unparents them. addWasteShape is
    /// still called when the list is empty, which yields a waste block with no units.
    /// </summary>
    void cleaveUnits()
    {
        List<A_Unit> cleavedUnits = new List<A_Unit>();
        for (int i = 0; i < A_Block.globalUnits.Count; i++)
        {
            if (A_Block.globalUnits[i])
            {
                if (A_Block.globalUnits[i].collide)
                {
                    if (A_Block.globalUnits[i].unitType != A_Unit.unitTypes.NA)
                    {
                        var p = A_Block.globalUnits[i].transform.position;
                        if (!boundary.bounds.Contains(p))
                        {
                            A_Block.globalUnits[i].transform.parent = null;
                            cleavedUnits.Add(A_Block.globalUnits[i]);
                        }
                    }
                }
            }
        }
        addWasteShape(cleavedUnits);
    }

    /// <summary>
    /// Builds a block with zero resource values and moves the cleaved units into it. Each unit gets
    /// a 1-based index, and each adds one to the impact total matching its type: Energy, Carbon, or
    /// Volume counting as Waste.
    /// </summary>
    void addWasteShape(List<A_Unit> cleavedUnits)
    {
        A_Block newBlock = Instantiate(genericBlock, blockSpawn1.position, blockSpawn1.rotation);
        newBlock.name = "CleaveBlock";
        newBlock.gameObject.SetActive(true);
        newBlock.r_Carbon = 0;
        newBlock.r_Volume = 0;
        newBlock.r_Energy= 0;
        newBlock.canCollide = true;
        var ind = 0;
        foreach (var item in cleavedUnits)
        {
            ind++;
            item.transform.parent = newBlock.transform;
            newBlock.addUnitToLocal(item);
            item.parentBlock = newBlock;
            item.setAsWasteUnit(ind);
            if (item.unitType == A_Unit.unitTypes.Energy)
            {
                i_Energy++;
            }
            else if (item.unitType == A_Unit.unitTypes.Carbon)
            {
                i_Carbon++;
            }
            else if (item.unitType == A_Unit.unitTypes.Volume)
            {
                i_Waste++;
            }
        }
        StartCoroutine(delayAllBlocksAdd(newBlock));
    }
    /// <summary>
    /// The one-frame wait lets clearShapes finish clearing allBlocks and globalUnits in the same
    /// frame, so this block and its units are registered after the clear and survive it.
    /// </summary>
    IEnumerator delayAllBlocksAdd(A_Block nb)
    {
        yield return null;
        allBlocks.Add(nb);
        nb.neuterBlock();
        nb.addUnitToGlobal();

        yield return new WaitForSeconds(0.1f);
        // Rates the summed impact. For example, a total of 7 is below 10 but not below 5, so "Ok"
        // is shown in yellow.
        if ((i_Energy + i_Carbon + i_Waste)<=0)
            {Popup.runPopup("Nice!", Color.green);}
        else if ((i_Energy + i_Carbon + i_Waste) < 5)
            { Popup.runPopup("Good", Color.Lerp(Color.yellow, Color.green, 0.5f)); }
        else if ((i_Energy + i_Carbon + i_Waste) < 10)
            { Popup.runPopup("Ok", Color.yellow); }
        else if ((i_Energy + i_Carbon + i_Waste) < 20)
            { Popup.runPopup("Warning", Color.Lerp(Color.yellow, Color.red, 0.5f)); }
        else if ((i_Energy + i_Carbon + i_Waste) >= 20)
            { Popup.runPopup("Danger", Color.red); }
    }


    public void exitGame()
    {
        Application.Quit();
    }




    /// <summary>
    /// The impact totals are zeroed before clearShapes, so afterwards they hold only what this
    /// cleave produced, and that is what delayEnd scores. autoPopulate's one-second wait means
    /// addShape runs after clearShapes has set timeOfDay back to Start.
    /// </summary>
    public void endRound()
    {
        day += 1;
        pickStage = pickStages.moving;
        b_actionButton.interactable = false;
        // Incrementing past Friday gives the unnamed value 5, which marks the end of the week.
        if (day > days.Friday)
        {
            StartCoroutine(delayEnd());
        }
        else
        {
            autoPopulate();
        }
        i_Carbon = 0;
        i_Energy = 0;
        i_Waste = 0;
        clearShapes();
        genVersion = 0;
        A_AudioController.playSelect();
    }
    /// <summary>
    /// Waits one frame so the impact counts from the cleave are in place. A high score is saved
    /// only when the week ends with zero waste. After three seconds the game resets itself.
    /// </summary>
    IEnumerator delayEnd()
    {
        yield return null;

        var waste = i_Carbon + i_Energy + i_Waste;
        var highScore = PlayerPrefs.GetInt("HS", 0);
        if (points > highScore && waste <= 0)
        {
            PlayerPrefs.SetInt("HS", points);
        }

        if (waste > 0)
        {
            medal1.gameObject.SetActive(false);
            medal2.gameObject.SetActive(false);
            medal3.gameObject.SetActive(false);
            t_Lose.gameObject.SetActive(true);
            A_AudioController.playFailure();
        }
        else
        {
            A_AudioController.playSuccess();
            t_Win.gameObject.SetActive(true);
            t_LastScore.text = "Last Score: " + points.ToString();
        }
        Debug.LogError("Game Over!");
        // Blocks selection and unforced auto-population during the three-second end screen.
        pickStage = pickStages.resetting;

        yield return new WaitForSeconds(3f);
        resetGame();
        t_Win.gameObject.SetActive(false);
        t_Lose.gameObject.SetActive(false);
    }

    /// <summary>
    /// At Night no candidates are generated; the round title is cleared and the action button is
    /// enabled instead. Otherwise timeOfDay advances one step, for example from Start to Morning,
    /// and three candidates are offered.
    /// </summary>
    public void addShape()
    {
        if (timeOfDay >= TOD.Night)
        {
            t_roundTitle.text = "";
            b_actionButton.interactable = true;
            return;
        }
        pickStage = pickStages.picking;

        timeOfDay += 1;

        var candidates = new List<A_Block>();

        // Three templates are sorted by ascending points, so the highest goes to spawn 1 as ab1.
        // For example, points of 5, 12 and 8 give ab1 = 12, ab2 = 8 and ab3 = 5.
        if (preGenerate)
        {
            candidates.Add(instantiatePrefab(null));
            candidates.Add(instantiatePrefab(null));
            candidates.Add(instantiatePrefab(null));
            candidates = candidates.OrderBy(x => x.points).ToList();
            candidates[0].transform.position = blockSpawn3.position;
            candidates[1].transform.position = blockSpawn2.position;
            candidates[2].transform.position = blockSpawn1.position;

            ab1 = candidates[2];
            ab2 = candidates[1];
            ab3 = candidates[0];
        }
        else
        {
            ab1 = addShapeAction(blockSpawn1);
            ab2 = addShapeAction(blockSpawn2);
            ab3 = addShapeAction(blockSpawn3);
        }

        t_Cost1.text = ab1.points.ToString();
        t_Cost2.text = ab2.points.ToString();
        t_Cost3.text = ab3.points.ToString();
        t_Title1.gameObject.SetActive(true);
        t_Title2.gameObject.SetActive(true);
        t_Title3.gameObject.SetActive(true);

        // If no entry matches the current time of day, the titles keep their previous text.
        foreach (var item in blockDataSet)
        {
            if (timeOfDay == item.roundDescription)
            {
                var r = UnityEngine.Random.Range(0, item.options.Length);
                t_roundTitle.text = item.roundTitle;
                t_Title1.text = item.options[r].o1 + "\n" + ab1.points.ToString();
                t_Title2.text = item.options[r].o2 + "\n" + ab2.points.ToString();
                t_Title3.text = item.options[r].o3 + "\n" + ab3.points.ToString();
                break;
            }
        }
        dirty = true;

    }


    /// <summary>
    /// Copies the current template at the spawn point, or at the origin when given null, then
    /// advances genVersion and wraps it; with 6 templates the indices run 0 to 5 and back to 0. The
    /// copy is shrunk to 0.6 scale until selectBlock restores it.
    /// </summary>
    A_Block instantiatePrefab(Transform spawnpoint)
    {
        var nb = Instantiate(blockSetGenerated[genVersion], spawnpoint ? spawnpoint.position : Vector3.zero, spawnpoint ? spawnpoint.rotation : Quaternion.identity);
        nb.gameObject.SetActive(true);
        nb.initUnits();
        genVersion += 1;
        if (genVersion >= blockSetGenerated.Length)
        { genVersion = 0; }
        nb.transform.localScale = Vector3.one * 0.6f;
        allBlocks.Add(nb);
        return nb;
    }

    /// <summary>
    /// Each block made here generates its own shape. It is tracked in allBlocks only when addToSet
    /// is true.
    /// </summary>
    public A_Block addShapeAction(Transform spawnPos, bool addToSet = true)
    {
        var nb = Instantiate(genericBlock, spawnPos.position, spawnPos.rotation);
        nb.generateNew();
        if (addToSet)
        {
            allBlocks.Add(nb);
        }
        return nb;
    }

    /// <summary>
    /// The destroyed entries stay in allBlocks; later loops skip them through Unity's null check on
    /// destroyed objects.
    /// </summary>
    void deleteSelectBlocks()
    {
        if (ab1)
        {
            Destroy(ab1.gameObject);
        }
        if (ab2)
        {
            Destroy(ab2.gameObject);
        }
        if (ab3)
        {
            Destroy(ab3.gameObject);
        }
        foreach (var item in allBlocks)
        {
            if (item)
            {
                Destroy(item.gameObject);
            }
        }
    }


    /// <summary>
    /// Acts only while picking. A block that is not one of the three current candidates is ignored
    /// without changing the stage. The kept block returns to full scale, and its cost label flies
    /// to the budget display.
    /// </summary>
    public void selectBlock(A_Block thisblock, int cost)
    {
        if (pickStage != pickStages.picking)
        {
            return;
        }

        if (thisblock == ab1)
        {
            Destroy(ab2.gameObject);
            Destroy(ab3.gameObject);
            ab1.transform.localScale = Vector3.one;
            StartCoroutine(moveToken(t_Cost1.transform.parent, rt_budget));
            t_Cost2.transform.parent.gameObject.SetActive(false);
            t_Cost3.transform.parent.gameObject.SetActive(false);
        }
        else if (thisblock == ab2)
        {
            Destroy(ab1.gameObject);
            Destroy(ab3.gameObject);
            ab2.transform.localScale = Vector3.one;
            StartCoroutine(moveToken(t_Cost2.transform.parent, rt_budget));
            t_Cost1.transform.parent.gameObject.SetActive(false);
            t_Cost3.transform.parent.gameObject.SetActive(false);
        }
        else if (thisblock == ab3)
        {
            Destroy(ab1.gameObject);
            Destroy(ab2.gameObject);
            ab3.transform.localScale = Vector3.one;
            StartCoroutine(moveToken(t_Cost3.transform.parent, rt_budget));
            t_Cost1.transform.parent.gameObject.SetActive(false);
            t_Cost2.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            return;
        }
        pickStage = pickStages.picked;
        points += cost;
        StartCoroutine(delaySetActive());
    }
    /// <summary>
    /// Hides the titles one frame after a pick.
    /// </summary>
    IEnumerator delaySetActive()
    {
        yield return null;
        t_Title1.gameObject.SetActive(false);
        t_Title2.gameObject.SetActive(false);
        t_Title3.gameObject.SetActive(false);
    }


    public void autoPopulate(bool force = false)
    {
        if (pickStage == pickStages.resetting && !force)
        { return; }
        StartCoroutine(autoPopulateAction());
    }
    IEnumerator autoPopulateAction()
    {
        yield return new WaitForSeconds(1f);
        addShape();
    }

    /// <summary>
    /// Eases the label a fraction of the remaining gap each frame, at deltaTime × 5. At the end it
    /// hides the label and restores its starting position, so the same label can be reused on the
    /// next offer.
    /// </summary>
    IEnumerator moveToken(Transform obj, Transform destination, bool reverse = false)
    {
        var startPos = obj.position;
        obj.gameObject.SetActive(true);
        if (reverse == false)
        {
            yield return new WaitForSeconds(0.4f);
            while ((destination.position.magnitude - obj.position.magnitude) > 0.1f)
            {
                obj.position = Vector3.Lerp(obj.position, destination.position, Time.deltaTime * 5f);
                yield return null;
            }
        }
        else
        {
            obj.position = destination.position;
            yield return new WaitForSeconds(0.4f);
            while ((startPos.magnitude - obj.position.magnitude) < 0.1f)
            {
                obj.position = Vector3.Lerp(obj.position, startPos, Time.deltaTime * 5f);
                yield return null;
            }
        }
        yield return new WaitForSeconds(0.2f);
        obj.gameObject.SetActive(false);
        obj.position = startPos;
    }

    /// <summary>
    /// Each cell is addressed by the rounded offset from the grid origin. For example, a unit at
    /// (3.4, 2.6) with the origin at (0, 0) lands in [3, 3]. Only colliding units are placed in the
    /// grid.
    /// </summary>
    void updateGrid()
    {
        gridConnection = new A_Unit[Mathf.RoundToInt(A_GridSnap.instance.bounds.size.x), Mathf.RoundToInt(A_GridSnap.instance.bounds.size.y)];

        for (int i = 0; i < A_Block.globalUnits.Count; i++)
        {
            if (A_Block.globalUnits[i])
            {
                if (A_Block.globalUnits[i].collide)
                {
                    var x = Mathf.RoundToInt(A_Block.globalUnits[i].transform.position.x - A_GridSnap.instance.transform.position.x);
                    var y = Mathf.RoundToInt(A_Block.globalUnits[i].transform.position.y - A_GridSnap.instance.transform.position.y);
                    gridConnection[x, y] = A_Block.globalUnits[i];
                }
            }
        }
    }
    /// <summary>
    /// Runs indefinitely. When dirty, it rebuilds the grid and sorts the colliding units into
    /// carbon, volume and energy lists. It yields once per colliding unit, so the work is spread
    /// over frames.
    /// </summary>
    IEnumerator findUnitGroupings()
    {
        new WaitForSeconds(1f);
        while (true)
        {
            if (dirty)
            {
                updateGrid();
                dirty = false;
                cUnits.Clear();
                eUnits.Clear();
                wUnits.Clear();
                for (int i = 0; i < A_Block.globalUnits.Count; i++)
                {
                    if (A_Block.globalUnits[i].collide)
                    {
                        // Track Spaces
                        A_Block.globalUnits[i].getNeighbors();
                        if (A_Block.globalUnits[i].unitType == A_Unit.unitTypes.Carbon)
                        {
                            cUnits.Add(A_Block.globalUnits[i]);
                        }
                        else if (A_Block.globalUnits[i].unitType == A_Unit.unitTypes.Volume)
                        {
                            wUnits.Add(A_Block.globalUnits[i]);
                        }
                        else if (A_Block.globalUnits[i].unitType == A_Unit.unitTypes.Energy)
                        {
                            eUnits.Add(A_Block.globalUnits[i]);
                        }
                        yield return null;
                    }
                }
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Every frame it moves the emitter to each live volume unit in turn, offset by one unit along
    /// -z, and emits one particle there.
    /// </summary>
    IEnumerator blueSparkleAction()
    {
        blueSparkles.gameObject.SetActive(true);
        while (true)
        {
            for (int i = 0; i < wUnits.Count; i++)
            {
                if (wUnits[i])
                {
                    blueSparkles.transform.position = wUnits[i].transform.position - Vector3.forward;
                    blueSparkles.Emit(1);
                }
            }
            yield return null;
        }
    }


}
