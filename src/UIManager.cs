/*
 * Holds the scene's UI references behind the static uiMan and plays the letter and restart
 * actions.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public static UIManager uiMan;

    public Animator uiAnim;
    public Image letterBig;
    public Image letterSmall;
    public Text objectiveText;
    public GameObject finishGiftButton;
    public GameObject sendGiftButton;
    public GameObject ExitButton;

    private void Start()
    {
        // uiMan is null until this Start runs, so GameController's letter methods depend on it
        // having run first.
        uiMan = this;
    }
    public void ReReadLetter()
    {
        uiAnim.Play("LetterReRead");
    }

    public void PressRestart()
    {
        GameController.Instance.RestartGame();
    }
}
