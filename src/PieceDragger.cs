using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

public class PieceDragger : MonoBehaviour
{
    [SerializeField] private bool m_CanBePlacedOn = true;   //Can this be placed ON
    [SerializeField] private GameObject[] m_GridPoints;     //GridPoints For checking
    [SerializeField] private float m_YFloatLevel = 3f;               //Height of while dragging
    [SerializeField] private float m_SnapDistance = 1f;     //Distance it can snap when let go
    [SerializeField] private float m_TweenTime = 0.2f;      //Tween speed
    
    private float m_MouseZ;
    private Vector3 m_MouseOffset;
    private Rigidbody m_PieceRigidbody;
    private Collider m_Collider;
    private List<GridTile> m_HoveredTiles = new List<GridTile>();
    [SerializeField] private bool m_LockedIn = false;
    private float m_DragRotation = 0f;

    public bool CanBePlacedOn
    {
        get
        {
            return m_CanBePlacedOn;
        }
    }
    public List<GridTile> HoveredTile {
        get {
            return m_HoveredTiles;
        }
    }

    public bool LockedIn
    {
        get
        {
            return m_LockedIn;
        }
    }
    /// <summary>
    /// Succeeds only if every grid point hits layer 8 (mask 256). On a miss it returns false
    /// straight away, with the tiles found so far still highlighted and listed.
    /// </summary>
    public bool IsOverGrid()
    {
        m_HoveredTiles.Clear();
        foreach (GameObject gridMarker in m_GridPoints)                                                                                     //Loop through all the Gridpoints, assumes that the 0Pos is at the botttom
        {
            float dis = 20;
            RaycastHit hit;
            int layerMask = 1 << 8;
            // The ray starts MaxGridHeight above the point and runs 20 units down, e.g. from 6
            // above to 14 below.
            if (!Physics.Raycast(gridMarker.transform.position + new Vector3(0, GameController.Instance.GridController.MaxGridHeight, 0), Vector3.down, out hit, dis, layerMask))      //If we hit the grid layer
            {
                return false;                                                                             //no grid found, return false immediately
            } else
            {
                GridTile gridTile = hit.collider.gameObject.GetComponent<GridTile>();
                // A hit on layer 8 without a GridTile still counts as a hit but adds nothing,
                // which is why OnMouseUp also checks the count.
                if (gridTile)
                {
                    gridTile.HighlightGrid();
                    m_HoveredTiles.Add(gridTile);
                }
            }
        }
        return true;                                                                                 //at the end of the loop every raycast hit the grid, thus we return true
    }

    #region Framework
    void Start()
    {
        m_PieceRigidbody = GetComponent<Rigidbody>();               //Setup the base rigidbody
        m_Collider = GetComponent<Collider>();                      //setup the collider
    }

    void OnMouseDown()
    {
        // Once locked in, a piece ignores all mouse input.
        if (m_LockedIn) return;
        m_MouseZ = Camera.main.WorldToScreenPoint(gameObject.transform.position).z;         //setup the current distance
        m_MouseOffset = gameObject.transform.position - GetMouseWorldPos();
        // Every click turns the piece a further 90 degrees.
        RotatePiece();                                                                      //Rotate is currently the only way to manipulate the piece
        m_PieceRigidbody.useGravity = false;                                                // turn off gravity and leave it hovering over the tile
    }

    void OnMouseUp()                                                                        //When we let go
    {
        if (m_LockedIn) return;
        m_PieceRigidbody.useGravity = true;                                                 //Turn on gravity so it flops down
       

        if (IsOverGrid() && m_HoveredTiles.Count > 0)                                    //if theres atleast 1 gridpoint overlapping
        {
            // x and z go into a Vector2, which becomes a Vector3 with z in its y, so SnapToGrid
            // reads the world z from snapPoint.y.
            Vector2 snapPoint = new Vector2(m_HoveredTiles[0].transform.position.x, m_HoveredTiles[0].transform.position.z);        //Find the grid potentioal X and Z, assumes Y is 0
            SnapToGrid(snapPoint);
            GameController.Instance.AudioController.PlayOneShotSound(GameController.Instance.AudioController.m_EyeSound);
        } else
        {
            m_Collider.enabled = true;                                                  //turn the collider back on

        }
        //Assumes that the gridpoints can provide a snap point, doesn't account for those whose center lay outside of the grid board.

    }

    void OnMouseDrag()
    {
        if (m_LockedIn) return;
        Vector3 newPos = GetMouseWorldPos();                                                //Get the current position of the mouse from the raycast
        newPos.y = CalculateYFloat(newPos);
        //Nice Drag
        transform.DOMove(newPos, 0.7f);
        
        bool hovered = IsOverGrid();
        // Kinematic while over the grid so other pieces cannot push it; it becomes dynamic again
        // when it leaves the grid.
        m_PieceRigidbody.isKinematic = hovered;                                                 //if its going to snap and move, make it kinematic so none of the other game objects can push it
        m_Collider.enabled = hovered;
        if (Input.GetMouseButtonUp(1) || Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.Q) || Input.GetKeyUp(KeyCode.E))           //right click, space, Q or E rotates
        {
            RotatePiece();
        }
    }
    #endregion

    //Snap to Grid Point
    private void SnapToGrid(Vector3 snapPoint)
    {
        Debug.Log("LOCKED IN!" + this.gameObject.name);
        // The lock is set first so no later mouse event moves the piece, and the counter feeds the
        // completion check in GameController.Update.
        m_LockedIn = true;
        GameController.Instance.piecesPlaced++;
        m_PieceRigidbody.velocity = Vector3.zero;                                          //clear any remaining velocity
        int gridHeight = GetHighestHover();                         //Calc Height
        // Sits on the highest hovered stack, e.g. tiles at heights 0 and 1 with grid size 1 place
        // it at y = 1.
        Vector3 snappedPos = new Vector3(snapPoint.x, (gridHeight * GameController.Instance.GridSize), snapPoint.y);
        // Kills the drag tweens, which would otherwise fight the snap move.
        transform.DOKill();
        transform.DOMove(snappedPos, m_TweenTime);

        transform.DORotate(new Vector3(transform.rotation.x, m_DragRotation, transform.rotation.z), m_TweenTime);

        foreach (GridTile gridTile in m_HoveredTiles)
        {
            // Every tile under the piece is set to the same new height, even a lower one.
            gridTile.AddPiece(this, gridHeight + 1);
        }
    }

    private void RotatePiece()
    {
        // The angle grows without wrapping, e.g. five turns give 450, which faces the same way as
        // 90.
        m_DragRotation += 90;
        transform.DORotate(new Vector3(transform.rotation.x, m_DragRotation, transform.rotation.z), m_TweenTime);
    }

    private int GetHighestHover()
    {
        // With no hovered tiles the height is 0.
        int maxHeight = 0;
        foreach (GridTile gridTile in m_HoveredTiles)
        {
            if (gridTile.CurrentYHeight > maxHeight)
            {
                maxHeight = gridTile.CurrentYHeight;
            }
        }
        return maxHeight;
    }

    private float CalculateYFloat(Vector3 dragPos)
    {
        // Keeps the dragged piece above the stack below it, e.g. floor y 0, float level 3, grid
        // size 1 and height 2 give 5.
        return GameController.Instance.GridFloor.transform.position.y + m_YFloatLevel + (GameController.Instance.GridSize * GetHighestHover());
    }

    /// <summary>
    /// Returns the 3d World Position of where the cursor is
    /// </summary>
    /// <returns></returns>
    private Vector3 GetMouseWorldPos()
    {
        Ray Pray = Camera.main.ScreenPointToRay(Input.mousePosition);

        RaycastHit PHit;
        // The mask hits every layer except layer 9.
        int LayerMask = 1 << 9;
        LayerMask = ~LayerMask;
        Physics.Raycast(Pray, out PHit, Mathf.Infinity, LayerMask);
       // When nothing is hit, PHit keeps its default point, Vector3.zero.
       return PHit.point;
    }
}
