/*
 * Most tests load scene 0 as Example builds it, then drive the game by setting Input and running
 * Host frames, or by calling its handlers directly. They then check object state, world positions
 * and the console lines that report sound, animation and links. Output captures what an action
 * prints. A placement chains three steps: Top picks the highest spawned piece, Hold presses it at
 * the spawn point and drags it for 20 frames, and a release runs for 3 frames. Engine state is
 * static, so each test that plays the game first rebuilds the scene.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The scene and the engine's state are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays scene 0 as the example builds it, through button handlers, mouse and keys.
public class GameTests
{
    /// <summary>
    /// Horse and Train index Game.letters, and Block and Plank index BlockPiecesBaseSet, both in
    /// the order Example.Build adds them.
    /// </summary>
    const int Horse = 0, Train = 1, Block = 0, Plank = 1;
    static GameController Game => GameController.Instance;
    static GameObject FinishButton => UIManager.uiMan.finishGiftButton;
    static GameObject SendButton => UIManager.uiMan.sendGiftButton;
    static GridTile Tile(int row, int col) => Game.GridController.GridObjs[row, col];

    /// <summary>
    /// The finally restores the real console even when the action throws, so later output is not
    /// swallowed.
    /// </summary>
    static string Output(Action action)
    {
        var old = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(old); }
        return output.ToString();
    }
    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Host.Frame(Example.Step);
    }
    /// <summary>
    /// The camera is at world x 0, z 0, so the screen point (x, z) aims at world (x, z). Held state
    /// persists across the frames, and the host compares each frame with the last to choose down,
    /// drag or up.
    /// </summary>
    static void Mouse(float x, float z, bool held, int frames = 1)
    {
        Input.mousePosition = new Vector3(x, z, 0);
        Input.leftButtonHeld = held;
        Frames(frames);
    }
    static void Scene()
    {
        // Load's first frame then records the button as up, so the next held Mouse call is a fresh
        // press that raycasts.
        Input.leftButtonHeld = false;
        Example.Load();
    }
    // Reads the given letter with one kind of base piece only.
    static void Read(int letter, int basePiece)
    {
        Scene();
        // RemoveAt(1 - basePiece) removes the other kind: Block (0) removes index 1, and Plank (1)
        // removes index 0.
        Game.BlockPiecesBaseSet.RemoveAt(1 - basePiece);
        Game.currentLetter = letter;
        Game.ReadAndCloseInitialLetter();
    }
    // The highest piece still where pieces spawn, under screen point (15, 0).
    static PieceDragger Top() => Game.blockPiecesNode.transform.Cast<Transform>().Where(t => t.position.x > 14).OrderBy(t => t.position.y).Last().GetComponent<PieceDragger>();
    static void Hold(float x, float z)
    {
        Mouse(15, 0, true);
        Mouse(x, z, true, 20);
    }
    static PieceDragger Place(float x, float z)
    {
        // The piece is picked before pressing, because after the drag it is no longer at the spawn
        // point.
        var piece = Top();
        Hold(x, z);
        Mouse(x, z, false, 3);
        return piece;
    }
    /// <summary>
    /// The 0.01 tolerance covers float error from the quaternion math in positions.
    /// </summary>
    static void AssertAt(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{actual} is not at {expected}");

    [Fact]
    public void TwitterLinkOpensTheProfile()
    {
        var link = new GameObject("Link").AddComponent<OpenTwitterLink>();
        link.twitterUsername = "elf";
        Assert.Equal("Opens https://twitter.com/elf", Output(link.GoToTwitterURL).Trim());
    }

    [Fact]
    public void FirstFrameBuildsTheBoard()
    {
        Scene();
        var grid = Game.GridController;
        Assert.Equal(400, grid.transform.Cast<Transform>().Count(t => t.GetComponent<GridTile>()));
        Assert.Equal("Tile (19,3)", Tile(19, 3).gameObject.name);
        // A tile's world position is x = row - 10 and z = col - 10: Tile(19, 3) gives x 9 and z
        // -7.
        Assert.Equal(new Vector3(-10, 0, -10), Tile(0, 0).transform.position);
        Assert.Equal(new Vector3(9, 0, -7), Tile(19, 3).transform.position);
        Assert.False(Tile(5, 5).GetComponent<Renderer>().enabled);
        Assert.Contains(grid.FindRandomGrid(), grid.GridObjs.Cast<GridTile>());
    }

    [Fact]
    public void FindClosestGridLeavesHeightOutWhenAsked()
    {
        Scene();
        Tile(11, 10).AddPiece(null, 5);
        Tile(11, 10).HighlightGrid();
        Frames(1);
        // With true, the y of 10 and the raised tile's height are ignored, so only horizontal
        // distance counts: x 0.4 is nearer Tile(10, 10) at x 0, and x 0.6 is nearer Tile(11, 10)
        // at x 1.
        Assert.Same(Tile(10, 10), Game.GridController.FindClosestGrid(new Vector3(0.4f, 10, 0), true));
        Assert.Same(Tile(11, 10), Game.GridController.FindClosestGrid(new Vector3(0.6f, 10, 0), true));
    }

    [Fact]
    public void NewLetterArrives()
    {
        Scene();
        string output = Output(Game.ShowNewLetter);
        var sprite = Game.letters[Game.currentLetter].letterSprite;
        Assert.Same(sprite, UIManager.uiMan.letterBig.sprite);
        Assert.Same(sprite, UIManager.uiMan.letterSmall.sprite);
        Assert.Contains("UI animates LetterArrive", output);
        Assert.Contains("MainSource plays EnvelopeSound", output);
    }

    [Fact]
    public void ReadingTheLetterSpawnsItsPiecesOnce()
    {
        Scene();
        Game.currentLetter = Horse;
        Assert.Contains("UI animates LetterMinimise", Output(Game.ReadAndCloseInitialLetter));
        var pieces = Game.blockPiecesNode.transform.Cast<Transform>().ToList();
        Assert.Equal(11, pieces.Count);
        Assert.Equal(11, Game.NumBlocksPerGift);
        Assert.Equal("Horse Head(Clone)", pieces[10].gameObject.name);
        // Pieces stack 1.2 apart above the node's y of 1, so the eleventh piece (index 10) sits at
        // 13.
        Assert.Equal(1 + 10 * 1.2, pieces[10].position.y, 3);
        Assert.Equal("Toy requested: Make a Rocking Horse", UIManager.uiMan.objectiveText.text);
        Assert.True(Game.makingGift);
        // A second read only replays the sound; the piece count and the target stay the same.
        Assert.Contains("MainSource plays EnvelopeSound", Output(Game.ReadAndCloseInitialLetter));
        Assert.Equal(11, Game.blockPiecesNode.transform.Cast<Transform>().Count());
        Assert.Equal(11, Game.NumBlocksPerGift);
        Game.GiftCompleted();
        Game.ShowNewLetter();
        Game.ReadAndCloseInitialLetter();
        // 21 is the 11 pieces still under the node plus 10 for a letter with no extra piece.
        Assert.Equal(21, Game.blockPiecesNode.transform.Cast<Transform>().Count());
        Assert.Equal(10, Game.NumBlocksPerGift);
    }

    [Fact]
    public void ReReadPlaysTheLetterAgain()
    {
        Scene();
        Assert.Contains("UI animates LetterReRead", Output(UIManager.uiMan.ReReadLetter));
    }

    [Fact]
    public void DraggedPieceSnapsOntoTheBoard()
    {
        Read(Train, Block);
        var piece = Top();
        Hold(2, 3);
        var body = piece.GetComponent<Rigidbody>();
        Assert.True(body.isKinematic);
        Assert.False(body.useGravity);
        Assert.True(piece.GetComponent<Collider>().enabled);
        Assert.Equal(3, piece.transform.position.y, 1);
        string output = Output(() => Mouse(2, 3, false, 3));
        Assert.Contains("MainSource plays EyeSound", output);
        Assert.True(piece.LockedIn);
        Assert.Equal(1, Game.piecesPlaced);
        AssertAt(new Vector3(2, 0, 3), piece.transform.position);
        // The release at (2, 3) maps to row 12, col 13 by the tile mapping.
        Assert.Same(piece, Tile(12, 13).CurrentTopPiece);
        Assert.Equal(1, Tile(12, 13).CurrentYHeight);
    }

    [Fact]
    public void PlankTurnsOnTheClickAndOnAKey()
    {
        Read(Train, Plank);
        var first = Place(0, 0);
        // An unturned plank at (0, 0) would also cover Tile(11, 10), one step in x. Covering
        // Tile(10, 9), one step in z, shows that the press turned it.
        Assert.Same(first, Tile(10, 9).CurrentTopPiece);
        Assert.Null(Tile(11, 10).CurrentTopPiece);
        var second = Top();
        Hold(5, 5);
        Input.keysUp.Add(KeyCode.E);
        Frames(3);
        Mouse(5, 5, false, 3);
        // After E, the plank at (5, 5) covers x 4 at z 5, not x 5 at z 4, so it has turned again.
        Assert.Same(second, Tile(14, 15).CurrentTopPiece);
        Assert.Null(Tile(15, 14).CurrentTopPiece);
    }

    [Fact]
    public void PieceOffTheBoardStaysLooseAndALockedPieceIgnoresTheMouse()
    {
        Read(Train, Block);
        var loose = Top();
        // Screen (12, 12) is off the board, whose tiles span -10 to 9.
        Hold(12, 12);
        Assert.False(loose.GetComponent<Collider>().enabled);
        Assert.False(loose.GetComponent<Rigidbody>().isKinematic);
        Mouse(12, 12, false);
        Assert.False(loose.LockedIn);
        Assert.True(loose.GetComponent<Collider>().enabled);
        var placed = Place(0, 0);
        // The press at (0, 0) hits the locked piece, but the drag to (5, 5) leaves it where it
        // was.
        Mouse(0, 0, true);
        Mouse(5, 5, true, 20);
        Mouse(5, 5, false, 3);
        AssertAt(Vector3.zero, placed.transform.position);
        Assert.Equal(1, Game.piecesPlaced);
    }

    [Fact]
    public void PiecePlacedOverAStackSitsOnItsTop()
    {
        Read(Horse, Plank);
        Place(0, 0);
        var plank = Place(0, 1);
        AssertAt(new Vector3(0, 1, 1), plank.transform.position);
        // Both tiles under the upper plank report a height of 2: the lower plank plus the upper
        // one.
        Assert.Equal(2, Tile(10, 10).CurrentYHeight);
        Assert.Equal(2, Tile(10, 11).CurrentYHeight);
        Assert.True(Tile(10, 10).CanPlaceHere());
    }

    [Fact]
    public void TilesUnderADraggedPieceLightUp()
    {
        Read(Train, Block);
        Place(0, 0);
        Hold(0, 0);
        var lit = Game.GridController.GridObjs.Cast<GridTile>().Where(t => t.GetComponent<Renderer>().enabled);
        Assert.Equal(new[] { Tile(10, 10) }, lit);
        // The lit tile under the held piece rises to 1.05, just above the one-piece stack.
        Assert.Equal(1.05, Tile(10, 10).transform.position.y, 3);
        Mouse(12, 12, true, 20);
        // lit is a lazy query, so it is evaluated again here after the drag moved off the board.
        Assert.Empty(lit);
        Mouse(12, 12, false);
    }

    [Fact]
    public void FinishButtonShowsAtTheThirdPieceOnce()
    {
        Read(Train, Block);
        Place(0, 0);
        Place(2, 0);
        Assert.False(FinishButton.activeSelf);
        Place(4, 0);
        Assert.True(FinishButton.activeSelf);
        // Hiding the button by hand shows that a fourth placement does not show it again.
        FinishButton.SetActive(false);
        Place(6, 0);
        Assert.False(FinishButton.activeSelf);
    }

    [Fact]
    public void ShowcaseKeepsThePlacedPiecesAndTurnsThemOnTheStand()
    {
        Read(Train, Block);
        var pieces = new[] { Place(4, 0).transform, Place(6, 0).transform };
        Input.keysUp.Add(KeyCode.F);
        // F is released in the first of the 11 frames, and the check runs once the turn has
        // reached about 22 degrees.
        Frames(11);
        Assert.Empty(Game.blockPiecesNode.transform);
        Assert.Equal(pieces, Game.finishedCreationNode.transform.Cast<Transform>());
        AssertAt(Game.showcaseNode.transform.position, (pieces[0].position + pieces[1].position) / 2);
        var turn = Game.finishedCreationNode.transform.rotation;
        // This uses the same yaw formula as Example.Look, without the wrap to 0 to 359.
        Assert.Equal(22, 2 * Math.Atan2(turn.y, turn.w) * 180 / Math.PI, 1);
        Assert.True(SendButton.activeSelf);
        Assert.False(FinishButton.activeSelf);
    }

    [Fact]
    public void SendingLiftsTheToyAndCompletesTheGiftOnce()
    {
        Read(Train, Block);
        Place(0, 0);
        Game.GridController.ShowcaseCreation();
        Frames(10);
        var node = Game.finishedCreationNode.transform;
        Vector3 start = node.position;
        string output = Output(() => { Game.GridController.SendShowCase(); Game.GiftCompleted(); });
        // After the 51 frames, the finished toy is 40 units above where it stood.
        Frames(51);
        AssertAt(start + Vector3.up * 40, node.position);
        Assert.False(SendButton.activeSelf);
        Assert.False(FinishButton.activeSelf);
        Assert.Contains("MainSource plays EnvelopeSound", output);
        Assert.Equal(-1, Game.currentLetter);
        Assert.False(Game.makingGift);
        Game.GiftCompleted();
        // A second GiftCompleted leaves the one remaining letter in place.
        Assert.Equal("Rocking Horse", Assert.Single(Game.letters).toyName);
    }

    [Fact]
    public void RestartBuildsSceneZeroAgain()
    {
        Read(Train, Block);
        Game.GiftCompleted();
        var oldGame = Game;
        var oldTile = Tile(0, 0);
        UIManager.uiMan.PressRestart();
        Frames(1);
        // The destroyed objects compare equal to null through the engine's == even though the
        // references remain.
        Assert.True(oldGame == null);
        Assert.True(oldTile == null);
        Assert.NotSame(oldGame, Game);
        Assert.Equal(2, Game.letters.Count);
        Assert.Equal(400, Game.GridController.transform.Cast<Transform>().Count());
    }

    [Fact]
    public void ExitEndsThePlay()
    {
        Input.leftButtonHeld = false;
        // The second line would show a letter, but "exit" sets hasQuit first, so Main never reads
        // it.
        Console.SetIn(new StringReader("exit\nnew letter\n"));
        string output = Output(Example.Main);
        Assert.True(Application.hasQuit);
        Assert.DoesNotContain("LetterArrive", output);
    }

    [Fact]
    public void DecorationSparklesOnceAndDropsOnlyItsScript()
    {
        Scene();
        // The ray down from above (-15, 5) finds the snowman's collider, which gives the test the
        // object to check.
        Physics.Raycast(new Ray(new Vector3(-15, 50, 5), Vector3.down), out var hit, Mathf.Infinity, ~0);
        var decoration = hit.collider.gameObject;
        string output = Output(() => { Mouse(-15, 5, true); Mouse(-15, 5, false); });
        Assert.Contains("Snowman plays Jingle", output);
        Assert.Contains("Snowman plays its particles", output);
        Assert.False(decoration.GetComponent<Renderer>().enabled);
        Assert.False(decoration.GetComponent<Collider>().enabled);
        // With its collider off, the press now hits only the floor, which has no scripts, so
        // nothing is printed.
        Assert.Empty(Output(() => { Mouse(-15, 5, true); Mouse(-15, 5, false); }));
        Assert.NotNull(decoration.GetComponent<PlayParticleAndDestroy>());
        // 40 frames are 4 seconds. The script goes, but the object itself stays.
        Frames(40);
        Assert.Null(decoration.GetComponent<PlayParticleAndDestroy>());
        Assert.True(decoration);
    }

    [Fact]
    public void EffectsCutEachOtherButNotTheMusic()
    {
        Scene();
        var audio = Game.AudioController;
        audio.PlayMusic(audio.m_BackgroundMusic);
        audio.PlayOneShotSound(audio.m_EnvelopeSound);
        audio.PlayOneShotSound(audio.m_EyeSound);
        // The second one-shot replaces the clip on MainSource, while MusicSource keeps the music.
        Assert.Same(audio.m_EyeSound, audio.MainSource.clip);
        Assert.Same(audio.m_BackgroundMusic, audio.MusicSource.clip);
    }

    [Fact]
    public void SecondGameControllerRemovesItself()
    {
        Scene();
        var first = Game;
        var second = UnityEngine.Object.Instantiate(first.gameObject, (Transform)null);
        Frames(1);
        // The clone's Awake runs during Instantiate; after one frame the clone is gone and
        // Instance is unchanged.
        Assert.True(second == null);
        Assert.Same(first, Game);
    }
}
