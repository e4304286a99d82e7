// The example host, playing Unity's part: it builds scene 0 in code, as the Unity scene would hold it,
// with blank placeholders for art and sound, and plays it from typed input, one event a line (see
// README.md). Private [SerializeField] fields are set by reflection, as Unity's scene loading would.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Example
{
    /// <summary>
    /// Every command except look and unknown input runs at least one frame of this length, so "wait
    /// 10" moves the game on by one second.
    /// </summary>
    public const float Step = 0.1f;     // seconds a frame
    static OpenTwitterLink twitter;

    public static void Main()
    {
        Load();
        // The status line comes from the loop's step, so it prints after every input line,
        // including one that failed or was unknown. Application.hasQuit is tested before the next
        // read, so once a command sets it, the lines after that command are never read.
        for (string line; !Application.hasQuit && (line = Console.ReadLine()) != null; Status())
        {
            // RemoveEmptyEntries drops repeated spaces, and a blank line gives no words, which Run
            // reports as unknown. An exception, such as a missing number after wait, is printed
            // and play goes on with the next line.
            try { Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
            catch (Exception e) { Console.WriteLine(e); }
        }
    }

    // Registers scene 0, loads it and runs its first frame.
    public static void Load()
    {
        // LoadScene kills every root object and then calls this entry, so each later LoadScene(0)
        // builds a fresh copy of the scene.
        SceneManager.scenes[0] = Build;
        SceneManager.LoadScene(0);
        // This frame runs Start on the new scripts, so the scene is set up before the first typed
        // line is read.
        Host.Frame(Step);
    }

    static void Build()
    {
        // The camera is at world x 0, z 0, so with the stub's straight-down camera a screen point
        // (x, y) aims at world (x, z). For example, "down 15 0" aims at x 15, z 0.
        New("Main Camera", new Vector3(0, 50, 0)).AddComponent<Camera>();
        var floor = New("Floor");
        floor.AddComponent<BoxCollider>().size = new Vector3(60, 0.1f, 40);

        // Because the tile is a prefab, it gets no messages and no raycast hits; only its clones
        // do.
        var tile = new GameObject("Tile") { prefab = true, layer = 8 };
        tile.AddComponent<MeshRenderer>();
        tile.AddComponent<BoxCollider>().size = new Vector3(1, 0.1f, 1);
        tile.AddComponent<GridTile>();
        var grid = New("Grid").AddComponent<GridController>();
        Set(grid, "m_GridTilePrefab", tile);

        var audio = New("Audio").AddComponent<AudioController>();
        audio.MainSource = New("MainSource", default, audio).AddComponent<AudioSource>();
        audio.MusicSource = New("MusicSource", default, audio).AddComponent<AudioSource>();
        // Each clip is named after its field without the first two characters, so m_EnvelopeSound
        // becomes EnvelopeSound, which is the name printed when it plays.
        foreach (var f in typeof(AudioController).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
            f.SetValue(audio, new AudioClip { name = f.Name.Substring(2) });

        var game = New("GameController").AddComponent<GameController>();
        Set(game, "m_GridFloor", floor);
        Set(game, "m_GridController", grid);
        Set(game, "m_AudioController", audio);
        game.blockPiecesNode = New("Block Pieces", new Vector3(15.5f, 1, -0.5f));
        game.finishedCreationNode = New("Finished Creation");
        game.showcaseNode = New("Showcase", new Vector3(0, 2, 14));
        // Order matters: index 0 is Block and index 1 is Plank, and the tests remove one kind by
        // index.
        game.BlockPiecesBaseSet.Add(Piece("Block", 1));
        game.BlockPiecesBaseSet.Add(Piece("Plank", 2));
        game.letters.Add(new GameController.Letters { letterSprite = new Sprite { name = "Horse letter" }, toyName = "Rocking Horse", specialExtraObjects = { Piece("Horse Head", 1) } });
        game.letters.Add(new GameController.Letters { letterSprite = new Sprite { name = "Train letter" }, toyName = "Toy Train" });

        var ui = New("UI").AddComponent<UIManager>();
        ui.uiAnim = ui.gameObject.AddComponent<Animator>();
        ui.letterBig = New("Letter Big", default, ui).AddComponent<Image>();
        ui.letterSmall = New("Letter Small", default, ui).AddComponent<Image>();
        ui.objectiveText = New("Objective", default, ui).AddComponent<Text>();
        ui.finishGiftButton = New("finish", default, ui);
        ui.sendGiftButton = New("send", default, ui);
        ui.ExitButton = New("exit", default, ui);
        // Both start hidden, and Press refuses a hidden button, so "finish" and "send" only print
        // a refusal until something shows them.
        ui.finishGiftButton.SetActive(false);
        ui.sendGiftButton.SetActive(false);

        twitter = New("Twitter Link").AddComponent<OpenTwitterLink>();
        twitter.twitterUsername = "workshop_dev";
        // The box has the default size 1 around y 0.5, so a click at screen (-15, 5) hits it
        // before the floor.
        var decoration = New("Snowman", new Vector3(-15, 0.5f, 5));
        decoration.AddComponent<MeshRenderer>();
        decoration.AddComponent<BoxCollider>();
        var sparkle = decoration.AddComponent<PlayParticleAndDestroy>();
        sparkle.pfx = decoration.AddComponent<ParticleSystem>();
        sparkle.sfx = decoration.AddComponent<AudioSource>();
        sparkle.sfx.clip = new AudioClip { name = "Jingle" };
    }

    /// <summary>
    /// The parent is set before the position, so the position is a world position whatever the
    /// parent; a null parent leaves a root object.
    /// </summary>
    static GameObject New(string name, Vector3 position = default, Component parent = null)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent?.transform);
        g.transform.position = position;
        return g;
    }

    /// <summary>
    /// If the name matches no non-public instance field, GetField returns null and the call throws
    /// NullReferenceException.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    // A piece prefab on layer 9: one grid point a unit along x, one unit apart.
    static GameObject Piece(string name, int length)
    {
        var piece = new GameObject(name) { prefab = true, layer = 9 };
        piece.AddComponent<Rigidbody>();
        piece.AddComponent<MeshRenderer>();
        piece.AddComponent<BoxCollider>().size = new Vector3(length, 1, 1);
        var points = new GameObject[length];
        for (int i = 0; i < length; i++)
        {
            points[i] = new GameObject("Grid Point " + i);
            points[i].transform.SetParent(piece.transform);
            points[i].transform.localPosition = new Vector3(i, 0, 0);
        }
        Set(piece.AddComponent<PieceDragger>(), "m_GridPoints", points);
        return piece;
    }

    static void Run(string[] words)
    {
        var game = GameController.Instance;
        var ui = UIManager.uiMan;
        // Every command that breaks out of the switch runs this many frames. look and unknown
        // input return before any frame runs. wait replaces the count, and a count of zero or less
        // runs no frame.
        int frames = 1;
        switch (words.FirstOrDefault())
        {
            case "new": game.ShowNewLetter(); break;
            case "letter": game.ReadAndCloseInitialLetter(); break;
            case "reread": ui.ReReadLetter(); break;
            case "finish": Press(ui.finishGiftButton, game.GridController.ShowcaseCreation); break;
            case "send": Press(ui.sendGiftButton, () => { game.GridController.SendShowCase(); game.GiftCompleted(); }); break;
            case "restart": ui.PressRestart(); break;
            case "exit": Press(ui.ExitButton, game.ExitGame); break;
            case "twitter": twitter.GoToTwitterURL(); break;
            case "music": game.AudioController.PlayMusic(game.AudioController.m_BackgroundMusic); break;
            // The press itself happens in the next frame, when the host sees the button held after
            // a frame without it and raycasts from this point.
            case "down": Input.mousePosition = Point(words); Input.leftButtonHeld = true; break;
            case "move": Input.mousePosition = Point(words); break;
            case "up": Input.leftButtonHeld = false; break;
            // Frame clears the release sets at its end, so a right click or a key counts for one
            // frame only.
            case "right": Input.buttonsUp.Add(1); break;
            // The key name is matched without regard to case. A name outside KeyCode throws, and
            // Main prints the exception.
            case "key": Input.keysUp.Add(Enum.Parse<KeyCode>(words[1], true)); break;
            case "wait": frames = int.Parse(words[1]); break;
            case "look": Look(); return;
            default: Console.WriteLine("unknown input: " + string.Join(" ", words)); return;
        }
        for (int i = 0; i < frames; i++) Host.Frame(Step);
    }

    /// <summary>
    /// InvariantCulture makes the dot the decimal separator in any locale. z stays 0 because the
    /// stub camera reads only x and y.
    /// </summary>
    static Vector3 Point(string[] words) => new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0);

    static void Press(GameObject button, Action handler)
    {
        if (button.activeSelf) handler();
        else Console.WriteLine("the " + button.name + " button is hidden");
    }

    // In place of a screen: the pieces and the lit tiles.
    static void Look()
    {
        var game = GameController.Instance;
        foreach (var node in new[] { game.blockPiecesNode, game.finishedCreationNode })
            foreach (Transform piece in node.transform)
            {
                var q = piece.rotation;
                // The turn about y is 2·atan2(y, w) in degrees, which lies in (-360, 360]. Adding
                // 360, rounding and taking % 360 gives 0 to 359: -90 prints as 270, and 359.6
                // rounds to 360 and prints as 0.
                double turn = Math.Round(2 * Math.Atan2(q.y, q.w) * 180 / Math.PI + 360) % 360;
                Console.WriteLine($"{piece.gameObject.name} at {piece.position} turned {turn} {(piece.GetComponent<PieceDragger>().LockedIn ? "locked in" : "loose")}");
            }
        foreach (var tile in game.GridController.GridObjs)
            if (tile.GetComponent<Renderer>().enabled) Console.WriteLine($"lit {tile.gameObject.name} at {tile.transform.position}");
    }

    static void Status()
    {
        var game = GameController.Instance;
        var ui = UIManager.uiMan;
        var shown = new[] { ui.finishGiftButton, ui.sendGiftButton, ui.ExitButton }.Where(b => b.activeSelf).Select(b => b.name);
        Console.WriteLine($"[placed {game.piecesPlaced} of {game.NumBlocksPerGift} | {ui.objectiveText.text} | buttons: {string.Join(", ", shown)}]");
    }
}
