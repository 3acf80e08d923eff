/*
 * Splits the equipped skills into pages of three orbs, using two page objects mounted on this
 * rotating transform. A horizontal swipe in a strip at the bottom centre moves the page index. It
 * then fills the hidden page with that page's skills and rotates 180° to bring it into view. The
 * page references are then swapped, so pageOne always names the visible page. Start fills pageOne
 * with the first page, and OnDestroy unregisters the gesture.
 */
using UnityEngine;
using DG.Tweening;
using Prime31.TouchKit;
using System.Linq;

public class SkillOrbController : MonoBehaviour
{
    TKRect touchRect;
    TKSwipeRecognizer recognizer;
    int pageIndex;
    /// <summary>
    /// Each page object must hold at least this many SkillOrbs, because indexes 0 to 2 are used.
    /// </summary>
    const int MAX_ORBS_PER_PAGE = 3;

    [SerializeField]
    GameObject pageOne;
    [SerializeField]
    GameObject pageTwo;

    void Awake()
    {
        Vector2 resolution = TouchKit.instance.designTimeResolution;
        // The strip is a third of the design width and a fifth of its height, centred at the
        // bottom: at 1920x1080 it is 633.6 wide and 216 tall, starting at x 643.2.
        float w = resolution.x * 0.33f;
        float h = (resolution.y) * 0.2f;

        touchRect = new TKRect((resolution.x * 0.5f) - (w / 2), 0, w, h); //bottom middle
        recognizer = new TKSwipeRecognizer(TKSwipeDirection.Horizontal);
    }

    void Start()
    {

        // The list is captured once, and the swipe handler reads its current Count on every swipe.
        var skills = Game.instance.gameData.player.skills.equipped;

        recognizer.boundaryFrame = touchRect;
        recognizer.gestureRecognizedEvent += (TKSwipeRecognizer obj) =>
        {
            // A left swipe moves to the next page and a right swipe to the previous one; the sign
            // also sets which way the page rotates.
            int direction = obj.completedSwipeDirection == TKSwipeDirection.Left ? 1 : -1;
            // The last page's index: 1 to 3 slots give 0, 4 to 6 give 1.
            int maxPages = (skills.Count - 1) / MAX_ORBS_PER_PAGE;

            // With 5 skills maxPages is 1, so a left swipe on page 0 goes to page 1. A right swipe
            // on page 0 clamps back to 0 and does nothing.
            var target = Mathf.Clamp(pageIndex + direction, 0, maxPages);
            if (target != pageIndex)
            {
                pageIndex = target;
                SwapPages(direction);
            }

            Debug.Log("swipe recognized, direction = " + direction);
        };
        TouchKit.addGestureRecognizer(recognizer);


        var orbs = pageOne.GetComponentsInChildren<SkillOrb>();
        for (int i = 0; i < MAX_ORBS_PER_PAGE; ++i)
        {
            // pageIndex is still 0 here, so the first three skills fill the visible page.
            int index = pageIndex * MAX_ORBS_PER_PAGE + i;
            if (index < skills.Count)
            {
                orbs[i].UpdateButton(skills[index]);
            }
            else
            {
                orbs[i].UpdateButton(null);
            }
        }
    }

    void SwapPages(int direction)
    {
        var skills = Game.instance.gameData.player.skills.equipped;
        // The hidden page is filled before the 180° rotation brings it into view; orbs past the
        // last skill are hidden.
        var orbs = pageTwo.GetComponentsInChildren<SkillOrb>(true);
        for (int i = 0; i < MAX_ORBS_PER_PAGE; ++i)
        {
            int index = pageIndex * MAX_ORBS_PER_PAGE + i;
            if (index < skills.Count)
            {
                orbs[i].UpdateButton(skills[index]);
            }
            else
            {
                orbs[i].UpdateButton(null);
            }
        }

        // SetRelative adds to the current rotation, so repeated swipes accumulate turns of ±180°.
        transform.DORotate(new Vector3(0, 0, direction * 180), 0.5f).SetRelative().SetEase(Ease.OutCubic);

        var temp = pageOne;
        pageOne = pageTwo;
        pageTwo = temp;
    }

    void OnDestroy()
    {
        // Removing the recognizer stops TouchKit from calling the handler after this object is
        // gone.
        TouchKit.removeGestureRecognizer(recognizer);
    }
}
