using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Block logic and behaviour.
/// </summary>
public class A_Block : MonoBehaviour
{
    //--PARAMETERS--------------------------------------------------

    [Header("Parameters")]
    [SerializeField] private string title = "Resource";
    /// <summary>
    /// The Range limits apply only in the Inspector. generateNew overwrites these values with 0 to
    /// 7.
    /// </summary>
    [Range(1, 10)] public int r_Carbon = 5;
    [Range(1, 10)] public int r_Volume = 5;
    [Range(1, 10)] public int r_Energy = 5;

    //--VARIABLES---------------------------------------------------

    private static int blockNum = 0;
    public bool randomizeBlock = false;
    public int points = 5;

    //Local units
    private List<A_Unit> localUnits = new List<A_Unit>();
    public static List<A_Unit> globalUnits = new List<A_Unit>();

    //State
    private bool colliding = false;
    private float dragCounter = 0f;
    private Vector2 lastKnownGood;
    private float lastKnownGoodRot;

    //--REFERENCES--------------------------------------------------

    [SerializeField] Transform unit;
    [SerializeField] Transform bg;

    //--FLAGS-------------------------------------------------------

    [Header("Flags")]
    public bool initialized = false;
    public bool canCollide = false;
    public bool canAfford = true;
    private bool moved = false;

    //--DIMENSIONS--------------------------------------------------

    [Header("Dimensions")]
    public int h, w;
    public int width, height;
    public bool evenX, evenY;
    public bool flipped;

    //--BLOCK-------------------------------------------------------

    Vector3 lastPos; Quaternion lastRot;

    private void Awake()
    {
        // blockNum counts every block, not only randomized ones, so generated names can skip
        // numbers.
        if (randomizeBlock)
            name = "Block:" + blockNum;

        blockNum++;

        // Stays false until the first drop in OnMouseUp.
        canCollide = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        lastKnownGood = transform.position;
        initialized = false;

        moved = false;

        //Deactivate bg.
        bg.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        //Store useful values
        if (transform.position != lastPos || transform.rotation != lastRot)
            A_Controller.instance.checkUnits();

        lastPos = transform.position; lastRot = transform.rotation;
    }

    /// <summary>
    /// Picks a random number of carbon, energy and volume resources.
    /// </summary>
    public void generateNew()
    {
        gameObject.SetActive(true);

        //Pick random numbers for resources
        r_Carbon = Random.Range(0, 8);
        r_Volume = Random.Range(0, 8);
        r_Energy = Random.Range(0, 8);

        //Initialize units
        initUnits();
    }

    /// <summary>
    /// Turns on background when block is hovered.
    /// </summary>
    private void OnMouseOver()
    {
        bg.gameObject.SetActive(true);
    }

    /// <summary>
    /// Turns off background when block is no longer hovered.
    /// </summary>
    private void OnMouseExit()
    {
        bg.gameObject.SetActive(false);
    }

    /// <summary>
    /// Callback on clicking a block.
    /// </summary>
    private void OnMouseDown()
    {
        //Play click sfx if first pickup
        if (!moved)
            A_AudioController.playClick();

        // The click sound plays before this check, so a block that cannot be afforded still clicks
        // on its first pickup.
        if (!canAfford)
            return;

        A_Controller.instance.selectBlock(this, points);
    }

    /// <summary>
    /// Drags block around and snaps it to the mouse.
    /// Returns if block overlaps with another unit.
    /// </summary>
    private void OnMouseDrag()
    {
        if (!canAfford)
            return;

        // Total hold time. OnMouseUp treats under 0.1 s as a click that rotates instead of a drag.
        dragCounter += Time.deltaTime;

        // Passing true lets even-sized blocks take the half-cell offset once moved.
        transform.position = roundPos(Camera.main.ScreenToWorldPoint(Input.mousePosition), true);

        //Don't move block when collides.
        colliding = detectCollision();

        //Detect last known good
        if (!colliding)
        {
            lastKnownGood = transform.position;
            moved = true;
        }
        else
        {
            // When the block overlaps, it snaps back to the last overlap-free cell, so it never
            // rests on another block.
            transform.position = lastKnownGood;
        }
    }


    /// <summary>
    /// Callback on dropping
    /// </summary>
    private void OnMouseUp()
    {
        if (!canAfford)
            return;

        A_AudioController.playPlace();

        //If mouse didn't move much then rotate it.
        if (dragCounter < 0.1f)
        {
            // A short click rotates by 90 degrees. If that overlaps, the rotation reverts to the
            // last angle that did not.
            transform.Rotate(0f, 0f, 90f, Space.Self);

            //Don't rotate if next to another unit
            colliding = detectCollision();
            if (!colliding)
            {
                lastKnownGoodRot = transform.rotation.eulerAngles.z;
            }
            else
            {
                A_AudioController.playPlace();
                transform.localRotation = Quaternion.Euler(0, 0, lastKnownGoodRot);
            }

        }
        else
        {
            A_AudioController.playRotate();
        }

        dragCounter = 0f;

        //First placement conditions.
        if (!initialized)
        {
            // Runs only on the block's first drop.
            A_Controller.instance.autoPopulate(false);
        }

        //Enable collider
        canCollide = true;
        initialized = true; //Done random initialization and positioning.


        // Rounded z of 90 or 270 degrees means the block lies sideways, so width and height swap.
        flipped = ((Mathf.Round(transform.localRotation.eulerAngles.z) / 90f == 1f || Mathf.Round(transform.localRotation.eulerAngles.z) / 90f == 3f));

        //Set dimensions/even
        if (flipped)
        {
            width = h;
            height = w;
        }
        else
        {
            width = w;
            height = h;
        }

        // Even sizes put unit centres on half cells. roundPos then shifts the block by 0.5 so its
        // units land on whole cells.
        evenX = width % 2 == 0;
        evenY = height % 2 == 0;
    }


    /// <summary>
    /// Adds a unit to this block's local units.
    /// </summary>
    /// <param name="newUnit">Unit to add.</param>
    public void addUnitToLocal(A_Unit newUnit)
    {
        localUnits.Add(newUnit);

    }

    /// <summary>
    /// Gives unit to another global block list.
    /// </summary>
    public void addUnitToGlobal()
    {
        // Appends on every call, so calling twice lists each unit twice.
        for (int i = 0; i < localUnits.Count; i++)
        {
            globalUnits.Add(localUnits[i]);
        }
    }

    /// <summary>
    /// Removes useless things.
    /// </summary>
    public void neuterBlock()
    {
        // Unity mouse callbacks need a collider, so removing it ends all dragging and hovering.
        Collider col = GetComponent<Collider>();

        if (col)
            Destroy(col);

        if (unit)
            Destroy(unit.gameObject);

        if (bg)
            bg.gameObject.SetActive(false);

        StartCoroutine(moveUnitsToBlock());
    }

    /// <summary>
    /// Moves this block's associated units to random free grid spaces.
    /// </summary>
    private IEnumerator moveUnitsToBlock()
    {
        // If no free spaces are returned, the units stay where they are.
        Vector3[] gridPositions = A_GridSnap.instance.findSpacesWithinGridRandom(localUnits.Count);

        if (gridPositions == null)
            yield break;

        // Eases for two seconds at rate 5 per second, then snaps exactly to the grid.
        float timer = 2f;

        //Animate lerping to said positions
        while (timer > 0)
        {
            timer -= Time.deltaTime;

            for (int i = 0; i < localUnits.Count; i++)
            {
                localUnits[i].transform.position = Vector3.Lerp(localUnits[i].transform.position, gridPositions[i], Time.deltaTime * 5f);
            }

            yield return null;
        }

        //Actually set the positions
        for (int i = 0; i < localUnits.Count; i++)
        {
            localUnits[i].transform.position = roundPos(gridPositions[i]);
        }
    }

    /// <summary>
    /// Checks if a unit is within a space not owned by a block already.
    /// </summary>
    /// <returns>Returns if a unit of this block is colliding with another block or unit.</returns>
    private bool detectCollision()
    {
        // Overlap counts only units with collide set that belong to another block. Destroyed
        // entries test false and are skipped.
        for (int i = 0; i < localUnits.Count; i++)
        {
            for (int j = 0; j < globalUnits.Count; j++)
            {
                //If unit collide and collide with other units and not local unit, return true.
                if (globalUnits[j] && globalUnits[j].collide && localUnits[i].parentBlock != globalUnits[j].parentBlock
                    && roundPos(localUnits[i].transform.position) == roundPos(globalUnits[j].transform.position))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Rounds a position vector to the nearest grid. Optional Half pos. for when transform is colliding
    /// with an edge.
    /// </summary>
    /// <param name="posIn">Vector3 to round to nearest .5 to prevent snapping rounding to edges.</param>
    private Vector2 roundPos(Vector2 posIn, bool pos = false, float factor = 1f) //true = position
    {
        posIn.x = Mathf.Round(posIn.x * factor) / factor;
        posIn.y = Mathf.Round(posIn.y * factor) / factor;

        //When positioning, attempt adding 0.5 where needed.
        if (pos)
        {
            // The half-cell shift applies only after one good drag position.
            if (moved)
            {
                if (evenX)
                    posIn.x += 0.5f;

                if (evenY)
                    posIn.y += 0.5f;
            }
        }

        return posIn;
    }

    /// <summary>
    /// Initializes unit scales, positions and types.
    /// </summary>
    public void initUnits()
    {

        //Randomized builds!
        if (randomizeBlock)
        {
            randomBuild();
        }
        else //Just keep the units
        {
            foreach (A_Unit item in GetComponentsInChildren<A_Unit>())
            {
                localUnits.Add(item);
                globalUnits.Add(item);
            }
        }
    }

    /// <summary>
    /// Builds a new block when randomizeBlock is enabled.
    /// </summary>
    private void randomBuild()
    {
        // Side of a square big enough for all resources. For example, 5+5+5 = 15, sqrt is about
        // 3.87, so side is 4. A total of 0 gives side 0.
        float side = Mathf.CeilToInt(Mathf.Sqrt(r_Carbon + r_Energy + r_Volume));

        int tempC = r_Carbon;
        int tempV = r_Volume;
        int tempE = r_Energy;

        // Integer range is -2 to 2. It stretches one axis and shrinks the other. With side 4 and
        // rnd 2, the block is 6 by 2.
        int rnd = Random.Range(-2, 3);

        //Random width and height.
        w = Mathf.Clamp((int)(side + rnd), 1, 6); //Width random number
        h = Mathf.Clamp((int)(side - rnd), 1, 6); //Height random number

        //Even height or width?
        evenX = w % 2 == 0;
        evenY = h % 2 == 0;

        int c = 0;
        Vector2 adjust;

        // Centres units on the block origin. With w = 4, adjust.x is 1.5, so x runs from -1.5 to
        // 1.5.
        adjust = new Vector2((w * 0.5f) - 0.5f, (h * 0.5f) - 0.5f);

        // Cost equals the unit count.
        points = w * h;

        for (int x = 0; x < w; x++)
        {
            for (int y = 0; y < h; y++)
            {
                //Instantiate new unit in the scene
                A_Unit newUnit = Instantiate(unit, unit.parent).GetComponent<A_Unit>();

                c++;

                //Assing parent block to unit, for organizational sake
                newUnit.parentBlock = this;

                //Name and position
                newUnit.name = this.name + " ," + c;

                // Units fill carbon, then energy, then volume. When w*h is below the total, volume
                // is cut first. Leftover cells become NA.
                if (tempC > 0)
                {
                    newUnit.unitType = A_Unit.unitTypes.Carbon;
                    tempC--;
                }
                else if (tempE > 0)
                {
                    newUnit.unitType = A_Unit.unitTypes.Energy;
                    tempE--;
                }
                else if (tempV > 0)
                {
                    newUnit.unitType = A_Unit.unitTypes.Volume;
                    tempV--;
                }
                else
                {
                    newUnit.unitType = A_Unit.unitTypes.NA;
                }


                newUnit.transform.localPosition = new Vector2(x, y) - adjust;

                //Assign to grouping
                localUnits.Add(newUnit);
                globalUnits.Add(newUnit);
            }
        }

        width = w;
        height = h;

        // The template unit is hidden once cloned.
        unit.gameObject.SetActive(false);
        // Collider matches the unit grid, so hover and click cover the whole block.
        GetComponent<BoxCollider>().size = new Vector3(w, h, 0.1f);

        bg.localScale = new Vector3(w, h, 0f);
        // Offset 0.01 in z from the units' plane.
        bg.position += new Vector3(0f, 0f, 0.01f);
    }
}
