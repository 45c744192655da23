/*
 * Lets the user pan and zoom the main camera with the mouse, and pick one region renderer by
 * clicking, turning the previous pick red and the new one green. A press released within 0.2
 * seconds counts as a click. The hit point is flattened to z = 0, and among regions whose bounds
 * contain it, the one whose bounds centre is nearest wins. Two context-menu actions strip the
 * "Region#" prefix from names and then order the array by those names as integers.
 */
using UnityEngine;
using System.Linq;

[ExecuteInEditMode]
public class RegionsTest : MonoBehaviour
{
    private Vector2 lastMousePosition = Vector2.zero;
    private Vector2 mouseDeltaPosition = Vector2.zero;
    private float zoom = 1;

    private float mousePressBegin;
    public MeshRenderer[] regions;
    public MeshRenderer selectedRegion;

    void Awake()
    {
    }

	void Start () {
	}


    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            lastMousePosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            mousePressBegin = Time.time;
            Debug.Log(Time.time);
        }

        // Holding the button longer than 0.2 seconds is treated as a drag, not a selection.
        if (Input.GetMouseButtonUp(0) && Time.time - mousePressBegin < 0.2f)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, 1000))
            {
                // Depth is dropped, so a region's bounds must span z = 0 to be matched.
                Vector3 coordinates = new Vector3(hit.point.x, hit.point.y, 0);
                var possibleRegions = regions.Where(region => region.bounds.Contains(coordinates));

                if (possibleRegions.Any())
                {
                    if (selectedRegion != null)
                    {
                        selectedRegion.material.SetColor("_Color", Color.red);
                    }

                    // The strict comparison means that, on equal distances, the earlier region in
                    // the array is kept.
                    var minDistance = 5000f;
                    foreach (var region in possibleRegions)
                    {
                        if (Vector3.Distance(region.bounds.center, coordinates) < minDistance)
                        {
                            selectedRegion = region;
                            minDistance = Vector3.Distance(region.bounds.center, coordinates);
                        }
                    }

                    selectedRegion.material.SetColor("_Color", Color.green);
                }
            }
        }
        // One scroll step of 0.1 changes the size by 20; for example, 512 becomes 492, and the
        // result is held within 64..1024.
        Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize - Input.GetAxis("Mouse ScrollWheel") * 200, 64, 1024);

        // Gives 1 at size 1024 and 16 at size 64.
        zoom = 1024f / Camera.main.orthographicSize;

        if (Input.GetMouseButton(0))
        {
            mouseDeltaPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y) - lastMousePosition;
            lastMousePosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            // The camera moves against the drag at 2 / zoom units per pixel; a 10-pixel drag moves
            // 20 units at size 1024 and 10 units at size 512.
            Camera.main.transform.Translate(-mouseDeltaPosition.x * 2 / zoom, -mouseDeltaPosition.y * 2 / zoom, 0);
        }
    }

    [ContextMenu("Rename regions to digits")]
    private void DoSomething()
    {
        foreach (var region in regions)
        {
            region.gameObject.name = region.gameObject.name.Replace("Region#", string.Empty);
        }
    }

    [ContextMenu("Sort regions by name")]
    private void Sort()
    {
        var newRegions = regions.ToList();
        newRegions.Sort((renderer1, renderer2) =>
            {
                // int.Parse needs every name to be an integer, so "Rename regions to digits" must
                // run first.
                if (int.Parse(renderer1.gameObject.name) > int.Parse(renderer2.gameObject.name))
                {
                    return 1;
                }

                if (int.Parse(renderer1.gameObject.name) < int.Parse(renderer2.gameObject.name))
                {
                    return -1;
                }

                return 0;
            });
        regions = newRegions.ToArray();
    }
}
