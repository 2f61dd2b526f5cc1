/*
 * Drives one grid cell's color and out-of-bounds tile from a set of state flags, most of them
 * copied each frame from its parent block. Update folds the flags and the unit type into a check
 * sum, and when the sum changes, changeUnitType picks a new target color. The material color then
 * eases toward that target every frame. getNeighbors reads the four adjacent cells from the
 * controller's shared grid, indexed by the truncated position.
 */
using UnityEngine;

public class A_Unit : MonoBehaviour
{
    public enum unitTypes { Energy, Carbon, Volume, NA }
    public unitTypes unitType;
    public A_Block parentBlock;

    public bool afford = true;
    public bool collide;
    public bool outOfBounds;
    public bool neutral;
    public bool initialized;

    public int clusterTag = -1;

    [SerializeField]
    private MeshRenderer tileOut;
    private int sumCheck;

    private Color targetColor;
    private Color slowColor;
    private Material unitMat;

    public A_Unit[] uNeighbors;

    void Start()
    {
        unitMat = GetComponent<MeshRenderer>().material;
        tileOut.enabled = false;
        targetColor = Color.clear;
        slowColor = targetColor;
        unitMat.color = targetColor;
    }

    void Update()
    {
        if(parentBlock)
        {
            afford = parentBlock.canAfford;
            collide = parentBlock.canCollide;
            initialized = parentBlock.initialized;
        }

        // Adds each set flag as 1 to the type's enum value, so Carbon (1) with afford and
        // initialized set gives 3.
        int newSumCheck = (afford ? 1 : 0) + (collide ? 1 : 0) + (outOfBounds ? 1 : 0) + (neutral ? 1 : 0) + (initialized ? 1 : 0) + ((int)unitType);
        if(sumCheck != newSumCheck)
        {
            changeUnitType();
        }

        sumCheck = newSumCheck;

        // At 60 fps t is about 0.17, so each frame closes roughly a sixth of the remaining gap.
        slowColor = Color.Lerp(slowColor, targetColor, Time.deltaTime * 10f);
        unitMat.color = slowColor;
    }

    public void setAsWasteUnit(int uRef)
    {
        name = "CleaveBlock: " + uRef.ToString();
        neutral = false;
        outOfBounds = false;
        // initialized is set only for this call, so the tile and fading rules apply, and is then
        // cleared.
        initialized = true;
        changeUnitType();
        initialized = false;
    }

    private void changeUnitType()
    {
        Color nColor = Color.white;
        if(unitType == unitTypes.Energy)
        {
            nColor = Color.yellow;
        }
        else if(unitType == unitTypes.Volume)
        {
            nColor = Color.blue;
        }
        else if(unitType == unitTypes.Carbon)
        {
            nColor = Color.green;
        }
        else if(unitType == unitTypes.NA)
        {
            nColor = Color.grey;
        }

        if(initialized)
        {
            tileOut.enabled = outOfBounds;

            if(!afford || neutral)
            {
                // Color.clear is all zeros, so blue (0,0,1,1) becomes (0,0,0.5,0.5).
                nColor = Color.Lerp(nColor, Color.clear, 0.5f);
            }
        }

        targetColor = nColor;

    }

    public void getNeighbors()
    {
        uNeighbors = new A_Unit[4];
        // Slots are ordered up, down, right, left.
        uNeighbors[0] = A_Controller.instance.gridConnection[(int)transform.position.x, (int)transform.position.y + 1];
        uNeighbors[1] = A_Controller.instance.gridConnection[(int)transform.position.x, (int)transform.position.y - 1];
        uNeighbors[2] = A_Controller.instance.gridConnection[(int)transform.position.x+1, (int)transform.position.y];
        uNeighbors[3] = A_Controller.instance.gridConnection[(int)transform.position.x-1, (int)transform.position.y];
    }
}
