/*
 * Runs the gift loop as a scene singleton reached through Instance. ShowNewLetter picks a random
 * entry from letters and shows it, and closing it with ReadAndCloseInitialLetter starts the gift
 * once, spawning the base pieces plus that letter's extras. PieceDragger raises piecesPlaced as
 * pieces lock in, and Update compares it with NumBlocksPerGift to start the grid showcase and to
 * reveal the finish button after three. GiftCompleted drops the used letter and undoes the
 * extra-piece count, so ShowNewLetter must run again before the next gift.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour {
    private static GameController _instance;

    [SerializeField] private GameObject m_GridFloor;
    [SerializeField] private GridController m_GridController;
    [SerializeField] private AudioController m_AudioController;

    public GameObject blockPiecesNode;
    public GameObject finishedCreationNode;
    public GameObject showcaseNode;
    public int piecesPlaced;
    public int currentLetter;

    public int NumBlocksPerGift = 10;
    public List<GameObject> BlockPiecesBaseSet = new List<GameObject>();        //Basic set of things all packages will have (Large furniture, large figure parts)
    public List<Letters> letters = new List<Letters>();

    public bool makingGift = false;

    public static GameController Instance {
        get {
            return _instance;
        }
    }
    public float GridSize {
        get {
            return m_GridController.GridSize;
        }
    }

    private void Awake()
    {
        // if another instance already exists, remove this one
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        _instance = this;
    }

    public GameObject GridFloor {
        get {
            return m_GridFloor;
        }
    }
    public GridController GridController {
        get {
            return m_GridController;
        }
    }
    public AudioController AudioController {
        get {
            return m_AudioController;
        }
    }

    #region New Gift

    public void ShowNewLetter()
    {
        Debug.Log("ShowLetter");
        // Random.Range with ints excludes the upper bound, so with three letters the index is 0, 1
        // or 2.
        currentLetter = Random.Range(0, letters.Count);
        UIManager.uiMan.letterBig.sprite = letters[currentLetter].letterSprite;
        UIManager.uiMan.letterSmall.sprite = letters[currentLetter].letterSprite;
        UIManager.uiMan.uiAnim.Play("LetterArrive");

        this.AudioController.PlayOneShotSound(this.AudioController.m_EnvelopeSound);
    }
    public void ReadAndCloseInitialLetter()
    {
        UIManager.uiMan.uiAnim.Play("LetterMinimise");
        // makingGift keeps a second close of the letter from spawning another set of pieces.
        if (!makingGift)
        {
            UIManager.uiMan.objectiveText.text = "Toy requested: Make a " + letters[currentLetter].toyName;
            SpawnBlockPieces();
            makingGift = true;
        }

        this.AudioController.PlayOneShotSound(this.AudioController.m_EnvelopeSound);

    }
    #endregion

    #region Gifts and  Objectives

    public void SpawnBlockPieces()
    {
        // Pieces are dropped as a column: each sits 1.2 higher than the last, so 10 base pieces
        // span heights 0 to 10.8 and the first extra starts at 12.
        float height = 0f;
        for(var i = 0; i < NumBlocksPerGift; i++)
        {
            GameObject prefab = Instantiate(BlockPiecesBaseSet[Random.Range(0,BlockPiecesBaseSet.Count)], blockPiecesNode.transform);
            prefab.transform.localPosition += new Vector3(Random.Range(-1f, 0f), height, Random.Range(0f, 1f));
            height += 1.2f;
        }
        foreach(var item in letters[currentLetter].specialExtraObjects)
        {
            GameObject prefab = Instantiate(item, blockPiecesNode.transform);
            prefab.transform.localPosition += new Vector3(Random.Range(-1f, 0f), height, Random.Range(0f, 1f));
            // Raising the count makes the completion threshold include extras, so 10 base pieces
            // plus 2 extras need 12 placed pieces.
            NumBlocksPerGift++;
            height += 1.2f;
            //To ensure that the game doesnt say its complete if theres still more to place
        }

    }
    public void GiftCompleted()
    {
        if (currentLetter >= 0)
        {
            // The next gift starts from the base count again, without this letter's extras.
            if (makingGift) NumBlocksPerGift -= letters[currentLetter].specialExtraObjects.Count;
            letters.RemoveAt(currentLetter);
        }
        // -1 marks no active letter, so a repeated call skips the removal.
        currentLetter = -1;
        makingGift = false;

        this.AudioController.PlayOneShotSound(this.AudioController.m_EnvelopeSound);
    }

    private void Update()
    {
        if (!this.GridController.m_ShowcaseRotation)
        {
            if (piecesPlaced >= NumBlocksPerGift)
            {
                this.GridController.ShowcaseCreation();
            }

            // MinimumPlacedComplete latches this, so the finish button is activated once, after
            // the third placed piece.
            if (piecesPlaced >= 3 && !this.GridController.MinimumPlacedComplete)
            {
                UIManager.uiMan.finishGiftButton.SetActive(true);
                this.GridController.MinimumPlacedComplete = true;
            }
        }
    }

    #endregion

    public void ExitGame()
    {
        Application.Quit();
    }

    public void RestartGame()
    {
        SceneManager.LoadScene(0);
    }

    [System.Serializable]
    public class Letters
    {
        public Sprite letterSprite;
        public string toyName;
        public List<GameObject> specialExtraObjects = new List<GameObject>();
    }

}
