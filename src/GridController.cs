/*
 * Builds the tile grid the pieces snap to and turns the finished pieces into a rotating showcase.
 * GenerateNewGrid lays out rows by cols tiles under this object and keeps them in both a 2D array
 * and a flat list, which FindClosestGrid and FindRandomGrid read. ShowcaseCreation, started by
 * GameController or the F key, keeps locked-in pieces, destroys the rest, gathers the kept ones
 * under finishedCreationNode and moves it to showcaseNode. While m_ShowcaseRotation is set, Update
 * spins that node, and SendShowCase later lifts it away.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class GridController : MonoBehaviour {
    [SerializeField] private GameObject m_GridTilePrefab;
    [SerializeField] private Vector3 m_StartPos;
    [SerializeField] private int m_MaxGridHeight = 6;
    [SerializeField] private float m_GridSize = 1f;
    [SerializeField] private int m_GridRows = 20;
    [SerializeField] private int m_GridCols = 20;
    [SerializeField] private float m_RotationSpeed = 20;

    public GridTile[,] GridObjs;
    private List<GridTile> m_GridList;
    public bool m_ShowcaseRotation = false;
    public bool MinimumPlacedComplete = false;

    public int MaxGridHeight {
        get {
            return m_MaxGridHeight;
        }
    }
    public float GridSize {
        get {
            return m_GridSize;
        }
    }

    void Start () {
        GenerateNewGrid();
	}

    void Update()
    {
        // F starts the showcase directly, whatever the placement count.
        if (Input.GetKeyUp(KeyCode.F))
            ShowcaseCreation();

        if (m_ShowcaseRotation)
        {
            Transform dd = GameController.Instance.finishedCreationNode.transform;
            // Scaling by frame time makes the speed degrees per second: at 20, a 0.05 second frame
            // turns 1 degree.
            var rotAmount = m_RotationSpeed * Time.deltaTime;
            dd.Rotate(Vector3.up * rotAmount);
        }
    }
    #region Control The Grid Creation Logic

    public void GenerateNewGrid()
    {
        GridObjs = new GridTile[m_GridRows, m_GridCols];
        m_GridList = new List<GridTile>();

        // With the default 20 rows and size 1, xLength is 20 and the first row sits at
        // m_StartPos.x - 10, the last at +9, since tiles are placed at their index times the size.
        float xLength = m_GridRows * m_GridSize;        //X rows
        float yLength = m_GridCols * m_GridSize;        //Z cols
        Vector3 bottomStart = new Vector3(m_StartPos.x - xLength / 2, m_StartPos.y, m_StartPos.z - yLength / 2);

        for (int row = 0; row < m_GridRows; row++)
        {
            for (int col = 0; col < m_GridCols; col++)
            {
                GameObject gridObj = Instantiate(m_GridTilePrefab, new Vector3(bottomStart.x + (row * m_GridSize), m_StartPos.y, bottomStart.z + (col * m_GridSize)), Quaternion.identity);
                gridObj.transform.SetParent(this.gameObject.transform);
                GridTile newTile = gridObj.GetComponent<GridTile>();
                // Tiles whose prefab lacks a GridTile stay null in GridObjs and are left out of
                // m_GridList.
                if (newTile != null)
                {
                    GridObjs[row, col] = newTile;
                    newTile.Init(row, col);
                    m_GridList.Add(newTile);
                }
            }
        }
    }

    //Finds the closest grid tile to the given position
    public GridTile FindClosestGrid(Vector3 pos, bool ignoreYPos)
    {
        Vector3 snapPoint = pos;
        if (ignoreYPos)
        {
            snapPoint.y = m_StartPos.y;
        }

        GridTile closest = null;
        float gridDistance = float.PositiveInfinity;
        // Every tile is checked, 400 with the defaults; the strict comparison keeps the first tile
        // found on a tie.
        foreach (GridTile gridTile in m_GridList)
        {                                                                                   //Loop through all the gridTiles
            Transform gridPos = gridTile.transform;
            if (ignoreYPos)
            {
                snapPoint.y = gridPos.position.y;                                           //A highlighted tile is lifted to its stack, so its height is left out too
            }
            float dis = Vector3.Distance(gridPos.position, snapPoint);
            if (dis < gridDistance)
            {
                gridDistance = dis;
                closest = gridTile;
            }
        }
        if (closest != null) {
            return closest;
        }
        return null;
    }
    #endregion

    #region Boss Mode

    public GridTile FindRandomGrid()
    {
        // Int Random.Range excludes its upper bound, so any row from 0 to m_GridRows - 1 and any
        // column may be picked.
        return GridObjs[Random.Range(0, m_GridRows), Random.Range(0, m_GridCols)];
    }

    #endregion

    #region Gifts and Showcase
    public void ShowcaseCreation()
    {
        Debug.Log("Starting Showcase");

        List<Transform> AllBlockPieces = new List<Transform>();
        List<Transform> BlockPiecesInBox = new List<Transform>();
        // Children are copied out first, so the SetParent calls below, which move them out of
        // blockPiecesNode, do not change the set being walked.
        foreach (Transform item in GameController.Instance.blockPiecesNode.transform)
        {
            AllBlockPieces.Add(item);
        }

        foreach (Transform pieceTransform in AllBlockPieces)
        {
            PieceDragger pieceDrag = pieceTransform.GetComponent<PieceDragger>();
            if (pieceDrag && pieceDrag.LockedIn)      //Is the pieceDraggable locked in?
            {
                Debug.Log("Including Piece: " + pieceTransform.gameObject.name);
                // Completing running tweens puts the piece at its final snapped position before
                // the center is measured.
                pieceTransform.transform.DOComplete();
                BlockPiecesInBox.Add(pieceTransform.transform);

            } else
            {
                Debug.LogWarning("Not Including Piece: Deleting:" + pieceTransform.gameObject.name);
                Destroy(pieceTransform.gameObject);
            }
        }

        // The node is moved to the pieces' mean position before they are reparented; SetParent
        // keeps world positions, so the pieces stay put and the node's pivot lies at their center,
        // which Update rotates around.
        GameController.Instance.finishedCreationNode.transform.position = CalcShowcaseCenter(BlockPiecesInBox);

        foreach (Transform pieceTransform in BlockPiecesInBox)
        {
            pieceTransform.transform.SetParent(GameController.Instance.finishedCreationNode.transform);
        }

        // Setting this stops GameController.Update from calling this method again and starts the
        // spin in Update.
        m_ShowcaseRotation = true;
        Vector3 pos = GameController.Instance.showcaseNode.transform.position;

        GameController.Instance.finishedCreationNode.transform.DOMove(pos, 1f);

        UIManager.uiMan.sendGiftButton.SetActive(true);
        UIManager.uiMan.finishGiftButton.SetActive(false);
    }

    private Vector3 CalcShowcaseCenter(List<Transform> pieceList)
    {
        Vector3 size = Vector3.zero;

        foreach (Transform piece in pieceList)
        {
            size += piece.position;
        }
        // The mean of the pieces' positions; an empty list divides by 1 and gives Vector3.zero.
        size = size / System.Math.Max(pieceList.Count, 1);
        return size;
    }

    public void SendShowCase()
    {
        Transform dd = GameController.Instance.finishedCreationNode.transform;

        // Lifts the showcase 40 units straight up over 5 seconds.
        Vector3 pos = dd.position + (Vector3.up * 40f);
        dd.DOMove(pos, 5);
        UIManager.uiMan.sendGiftButton.SetActive(false);
        UIManager.uiMan.finishGiftButton.SetActive(false);
    }
    #endregion
}
