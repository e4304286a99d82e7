using UnityEngine;

/// <summary>
/// One board cell that remembers the top piece on it and how many layers are stacked there.
/// </summary>
public class GridTile : MonoBehaviour {

    private Renderer m_renderer;
    private bool m_IsHighlighted;
    private int m_xPos;
    private int m_zPos;
    private PieceDragger m_PieceOnTop;
    private int m_CurrentYHieght = 0;

    public PieceDragger CurrentTopPiece {
        get {
            return m_PieceOnTop;
        }
    }
    public int CurrentYHeight {
        get {
            return m_CurrentYHieght;
        }
    }
    public void Init(int x, int z)
    {
        m_xPos = x;
        m_zPos = z;
        gameObject.name = "Tile (" + x + "," + z + ")";
    }
    public bool CanPlaceHere()
    {
        // An empty tile always accepts a piece.
        if (m_PieceOnTop && !m_PieceOnTop.CanBePlacedOn)                   //Is something on the tile and is it something that can be placed on?
        {
            return false;
        }
        return true;
    }
    public void HighlightGrid()
    {
        m_IsHighlighted = true;
    }
    public void ResetHighlight()
    {
        m_IsHighlighted = false;
    }

    /// <summary>
    /// Overwrites the previous top piece; newHeight is the layer a piece stacked next would sit on.
    /// </summary>
    public void AddPiece(PieceDragger piece, int newHeight)
    {
        m_CurrentYHieght = newHeight;
        m_PieceOnTop = piece;
    }

    private void Start()
    {
        m_renderer = gameObject.GetComponent<Renderer>();
    }

    // Update is called once per frame
    void Update () {
        //Visible if highlighted, and invisible if not
            if (m_IsHighlighted)
            {
                m_renderer.enabled = true;
            // Lifts the visible highlight to the top of the stack, e.g. height 2 with grid size 1
            // gives y = 2.05, so it shows above the pieces.
            transform.position = new Vector3(transform.position.x, (m_CurrentYHieght * GameController.Instance.GridSize) + 0.05f, transform.position.z); 
        } else
                m_renderer.enabled = false;

        ResetHighlight();                                                                       //Reset it everytime, so the next time the pieces raycasts, they will be the only ones highlighted.
    }
}
