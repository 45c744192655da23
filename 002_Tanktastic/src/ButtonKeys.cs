/*
 * Moves NGUI menu selection between buttons with the menu axes and records where selection should
 * go after a click. Each button links to up to two neighbours per direction: the primary is used
 * if it is assigned and active in the hierarchy, and the secondary is the fallback. Update acts
 * only on the button that UICamera reports as selected, and only while Game._changingSelectedObj
 * is false. It hands each move to Game.Instance.ChangeSelectedObj. Start and OnClick instead write
 * Game._previousSelectedObject.
 */
using UnityEngine;

public class ButtonKeys : MonoBehaviour
{
    /// <summary>
    /// When set, Start nominates this button as the initial selection, but only if no active object
    /// is already selected.
    /// </summary>
    public bool startsSelected;

    public ButtonKeys primarySelectOnClick,
           secondarySelectOnClick;

    public ButtonKeys primarySelectOnUp,
           secondarySelectOnUp;

    public ButtonKeys primarySelectOnDown,
           secondarySelectOnDown;

    public ButtonKeys primarySelectOnLeft,
           secondarySelectOnLeft;

    public ButtonKeys primarySelectOnRight,
           secondarySelectOnRight;

    private void Start()
    {
        if(startsSelected)
        {
            // A selected object that has been deactivated counts as no selection, so this button
            // may replace it.
            if(UICamera.selectedObject == null || !NGUITools.GetActive(UICamera.selectedObject))
            {
                Game._previousSelectedObject = gameObject;
            }
        }
    }


    private void Update()
    {
        // A disabled or inactive button never moves selection, even if UICamera still reports it
        // as selected.
        if(enabled && NGUITools.GetActive(gameObject))
        {
            if(!Game._changingSelectedObj)
            {
                if(UICamera.selectedObject != null && gameObject == UICamera.selectedObject)
                {
                    // An axis value must pass ±0.4 to count. Horizontal is tested before vertical,
                    // so a diagonal such as (0.6, 0.6) moves right only. A positive menuUpDown
                    // value means up and a negative one means down.
                    if(InputManager.GetAxis(Preferences.menuLeftRight) < -0.4f)
                    {
                        // If neither neighbour for the pressed direction is usable, the selection
                        // stays where it is.
                        if(primarySelectOnLeft != null && primarySelectOnLeft.gameObject.activeInHierarchy)
                        {
                            Game.Instance.ChangeSelectedObj(primarySelectOnLeft.gameObject);
                        }
                        else if(secondarySelectOnLeft != null && secondarySelectOnLeft.gameObject.activeInHierarchy)
                        {
                            Game.Instance.ChangeSelectedObj(secondarySelectOnLeft.gameObject);
                        }
                    }
                    else if(InputManager.GetAxis(Preferences.menuLeftRight) > 0.4f)
                    {
                        if(primarySelectOnRight != null && primarySelectOnRight.gameObject.activeInHierarchy)
                        {
                            Game.Instance.ChangeSelectedObj(primarySelectOnRight.gameObject);
                        }
                        else if(secondarySelectOnRight != null && secondarySelectOnRight.gameObject.activeInHierarchy)
                        {
                            Game.Instance.ChangeSelectedObj(secondarySelectOnRight.gameObject);
                        }
                    }
                    else if(InputManager.GetAxis(Preferences.menuUpDown) > 0.4f)
                    {
                        if(primarySelectOnUp != null && primarySelectOnUp.gameObject.activeInHierarchy)
                        {
                            Game.Instance.ChangeSelectedObj(primarySelectOnUp.gameObject);
                        }
                        else if(secondarySelectOnUp != null && secondarySelectOnUp.gameObject.activeInHierarchy)
                        {
                            Game.Instance.ChangeSelectedObj(secondarySelectOnUp.gameObject);
                        }
                    }
                    else if(InputManager.GetAxis(Preferences.menuUpDown) < -0.4f)
                    {
                        if(primarySelectOnDown != null && primarySelectOnDown.gameObject.activeInHierarchy)
                        {
                            Game.Instance.ChangeSelectedObj(primarySelectOnDown.gameObject);
                        }
                        else if(secondarySelectOnDown != null && secondarySelectOnDown.gameObject.activeInHierarchy)
                        {
                            Game.Instance.ChangeSelectedObj(secondarySelectOnDown.gameObject);
                        }
                    }
                }
            }
        }
    }

    private void OnClick()
    {
        if(enabled)
        {
            // The secondary target is consulted only when a primary is assigned but inactive. With
            // no primary assigned, nothing is recorded.
            if(primarySelectOnClick != null)
            {
                if(primarySelectOnClick.gameObject.activeInHierarchy)
                {
                    Game._previousSelectedObject = primarySelectOnClick.gameObject;
                }
                else if(secondarySelectOnClick != null && secondarySelectOnClick.gameObject.activeInHierarchy)
                {
                    Game._previousSelectedObject = secondarySelectOnClick.gameObject;
                }
            }
        }
    }
}
