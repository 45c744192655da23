/*
 * Builds the lettered and numbered edge rulers around a full-map view and sizes the map viewport
 * to fit inside the main panel. Start finds the child "Panel" and schedules ViewPortSize a moment
 * later. ViewPortSize scales and anchors the viewport, the top strip and the left strip from the
 * panel's localScale, then calls CreateSidepanels once for each strip. That fills the top strip
 * with eight cells labelled A–H and the left strip with eight rotated cells numbered 8 down to 1.
 */
using UnityEngine;
using RAIN.Core;

public class ConstructFullMapSidePanel : MonoBehaviour {
	
    public GameObject PanelLeft;
    public GameObject PanelTop;
    public Camera uicamera;
    public GameObject widgetcontainerTop;
    public GameObject widgetcontainerLeft;
    public UIFont font;
	public GameObject uiviewport;
	private GameObject mainPanel;
	private string[] ABC = {"A", "B", "C", "D", "E", "F", "G", "H"};
	float width_panel = 50;

	void Start () {
        // Throws if there is no child named "Panel"; ViewPortSize reads mainPanel, so this must
        // run before it.
        mainPanel = transform.Find("Panel").gameObject;
		// The layout is computed 0.05 s later rather than at once, from whatever localScale
		// mainPanel has at that time.
		Invoke("ViewPortSize",0.05f);
	}

	void Update () {
	
	}

    private void CreateSidepanels(int count, GameObject ParentPanel, GameObject widgetcontainer, int type_side)
    {
		float scalePanels = 1;
        // Each cell takes an equal share of the strip's relative width; with count 8 the step is
        // 0.125.
        float step = scalePanels / count; //шаг

        for (int i = 0; i < count; i++)
        {
			GameObject widgetcontainer_s = Instantiate(Resources.Load("MinimapSideLineContainer")) as GameObject;
			widgetcontainer_s.name = "p" + (i + 1);
			widgetcontainer_s.GetComponent<UIAnchor>().uiCamera = uicamera;
			widgetcontainer_s.GetComponent<UIAnchor>().side = UIAnchor.Side.Left;
			// Cell i starts at i*step across the anchor, so with count 8 cell 3 sits at 0.375.
			widgetcontainer_s.GetComponent<UIAnchor>().relativeOffset = new Vector2(i * step, 0);
			
			GameObject MainSprite = widgetcontainer_s.transform.FindChild("MainSprite").gameObject;
			MainSprite.GetComponent<UIStretch>().uiCamera = uicamera;
			MainSprite.GetComponent<UIStretch>().relativeSize = new Vector2(step, 1);
			
			GameObject LabelContainer = widgetcontainer_s.transform.FindChild("LabelContainer").gameObject; 
			LabelContainer.GetComponent<UIAnchor>().uiCamera = uicamera;
            LabelContainer.GetComponent<UIAnchor>().side = UIAnchor.Side.Center;
			
			LabelContainer.transform.Find("Label").GetComponent<UILabel>().font = font;
            // For type 0, ABC has eight entries, so a count above 8 throws
            // IndexOutOfRangeException here.
            if (type_side == 0)
                LabelContainer.transform.Find("Label").GetComponent<UILabel>().text = ABC[i];
            else
            {
                LabelContainer.transform.Find("Label").GetComponent<UILabel>().transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
                // Numbers run downward: with count 8, cell 0 shows "8" and cell 7 shows "1".
                LabelContainer.transform.Find("Label").GetComponent<UILabel>().text = (count - i).ToString(); 
            }

			// Setting transform.parent keeps the world transform, so the next three lines reset
			// scale, position and rotation to local identity under ParentPanel.
			widgetcontainer_s.transform.parent = ParentPanel.transform;
			widgetcontainer_s.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			widgetcontainer_s.transform.localPosition = new Vector3 (0.0f, 0.0f, 0.0f);
			widgetcontainer_s.transform.localRotation = Quaternion.Euler (new Vector3 (0,0,0));
			// Removes the prefab's own UIPanel from each copy after it is parented.
			Destroy(widgetcontainer_s.GetComponent<UIPanel>());
        }
    }

	private void ViewPortSize(){
		// The viewport's scale comes only from mainPanel's scale. With a panel scale of 800×600, Y
		// is 474 and X is 800 − 42 = 758.
		float viewPort_scaleY = mainPanel.transform.localScale.y*0.79f;
		float viewPort_scaleX = mainPanel.transform.localScale.x - mainPanel.transform.localScale.y*0.07f;
		uiviewport.transform.localScale = new Vector3 (viewPort_scaleX, viewPort_scaleY, 1);
        // This shifts the viewport right by half the left strip's width as a fraction of the panel
        // width. For 800×600 that is 0.5 + 42/800*0.5 = 0.52625.
        uiviewport.GetComponent<UIAnchor>().relativeOffset = new Vector2(0.5f + mainPanel.transform.localScale.y * 0.07f / mainPanel.transform.localScale.x * 0.5f, -0.465f);
        PanelTop.transform.GetComponent<UIAnchor>().relativeOffset = new Vector2(uiviewport.GetComponent<UIAnchor>().relativeOffset.x - 0.5f, 0f);
        PanelLeft.transform.FindChild("MainSideLine").transform.localScale = new Vector3(viewPort_scaleY, mainPanel.transform.localScale.y * 0.07f, 1);
        // Clips the left strip to the viewport's height so its cells line up with the map.
        PanelLeft.transform.GetComponent<UIPanel>().clipRange = new Vector4(0, 0, viewPort_scaleY, 0);
        PanelLeft.transform.GetComponent<UIAnchor>().relativeOffset = new Vector2(0, -0.5f + ((mainPanel.transform.localScale.y*0.07f)/mainPanel.transform.localScale.x));
		CreateSidepanels(8, this.PanelTop, widgetcontainerTop, 0);
		CreateSidepanels(8, this.PanelLeft, widgetcontainerLeft, 1);
	}
	
}
