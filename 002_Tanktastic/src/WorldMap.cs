/*
 * Shows a world map of region meshes with pinch zoom and tap selection. Start loads the World
 * database and stores one Polygon per region mesh, keyed by the number in the mesh's name. Update
 * tracks two-finger pinches and short taps, and LateUpdate applies the zoom and pans the camera. A
 * tap raycasts into the map, fills the labels and toggles selection through the static
 * SelectRegion, which recolours polygons and raises OnSelectRegion.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public class WorldMap : MonoBehaviour
{
    public MeshFilter[] Regions;
    public Camera WorldCamera;

    /// <summary>
    /// Static, so SelectRegion and SetRegionColor work without an instance, but only after Start
    /// has filled these; another WorldMap's Start would replace them.
    /// </summary>
    private static Dictionary<ushort, Polygon> Polygons;
    private static WorldDatabase WorldInstance;
    private static readonly Color ACTIVE_REGION_COLOR = Color.red;
    private static readonly Color INACTIVE_REGION_COLOR = Color.grey;

    private Transform _cameraTransform;

    private bool _bResizing = false;

    private float _distance = 12f;
    private float _distanceBegin;
    private float _distanceEnd = 0;

    /// <summary>
    /// ushort.MaxValue means nothing is selected, so that value cannot serve as a region index.
    /// </summary>
    private static ushort activeRegionIndex = ushort.MaxValue;

    private UIViewport _viewport;
    private float _startSize;

    private float _resizingCoef;
    private float _prevSize;

    private float _oneTapTimeD = 0;

    private Vector3 _currentCameraPos;
    private Vector3 _newCameraPos;

    public UILabel lblRegionName;
    public UILabel lblRegionIndex;

    public static event System.Action<ushort> OnSelectRegion;

    protected void Start()
    {
        WorldInstance = Resources.Load<WorldDatabase>("World");

        Polygons = new Dictionary<ushort, Polygon>(WorldInstance.regions.Count);

        foreach (MeshFilter f in Regions)
        {
            // Takes the first run of digits in the mesh name, so "Region12_a" gives key 12; two
            // meshes with the same number make Add throw.
            ushort index = System.Convert.ToUInt16(Regex.Match(f.name, @"\d+").Value);
            Polygons.Add(index, new Polygon(f));
        }

        _viewport = WorldCamera.GetComponent<UIViewport>();
        // The starting size is the widest zoom that pinching allows.
        _startSize = _viewport.fullSize;

        _cameraTransform = WorldCamera.transform;
    }

    protected void Update()
    {
        if (Input.touchCount == 2)
        {
            if (Input.touches[0].phase == TouchPhase.Began || Input.touches[1].phase == TouchPhase.Began)
            {
                // On the frame either finger lands, this records the starting spread, the camera
                // position and the world point under the finger midpoint that zooming pans toward.
                _distanceBegin = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
                _currentCameraPos = _cameraTransform.position;
                _newCameraPos = WorldCamera.ScreenToWorldPoint((Input.touches[0].position + Input.touches[1].position) / 2);
                _prevSize = _viewport.fullSize;
                _bResizing = true;
            }

            if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[1].phase == TouchPhase.Ended)
            {
                _bResizing = false;
            }
        }
        else if (Input.touchCount < 2)
        {
            // A pinch cancelled or ended with a third finger down leaves no Ended with two touches.
            _bResizing = false;
        }

        if (Input.GetMouseButtonDown(0))
        {
            _oneTapTimeD = Time.time;
        }

        // A release within 0.3 s of the press counts as a tap; longer presses select nothing.
        if (Input.GetMouseButtonUp(0) && Time.time - _oneTapTimeD < 0.3)
        {
            OnTouchMap();
        }
    }

    protected void LateUpdate()
    {
        if (_bResizing)
        {
            _distanceEnd = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);

            // Spreading the fingers makes this negative and shrinks fullSize: a 30 px spread in
            // one frame lowers it by 0.1, within the 0.1 to start-size range.
            _distance = _distanceBegin - _distanceEnd;

            _viewport.fullSize = Mathf.Clamp(_viewport.fullSize + _distance / 300, 0.1f, _startSize);

            // The spread is re-based every frame, so each frame applies only its own change.
            _distanceBegin = _distanceEnd;

            // The fraction of the way the size has moved from its pinch-start value toward 0.01.
            // For example, 2 shrinking to 1.005 gives 0.5, placing the camera halfway to the pinch
            // point, and zooming back out returns it toward the start.
            _resizingCoef = _prevSize <= 0.01f ? 0f : (_prevSize - _viewport.fullSize) / (_prevSize - 0.01f);
            _cameraTransform.position = _currentCameraPos + _resizingCoef * (_newCameraPos - _currentCameraPos);
        }
    }

    /// <summary>
    /// Selecting the active region again turns it grey and clears the selection without raising the
    /// event. Any other index turns that region red, turns the previous one grey and notifies
    /// listeners. An index with no polygon makes the lookup throw.
    /// </summary>
    public static void SelectRegion(ushort index)
    {
        if (index == activeRegionIndex)
        {
            Polygons[index].SetColor(INACTIVE_REGION_COLOR);
            activeRegionIndex = ushort.MaxValue;
        }
        else
        {
            Polygons[index].SetColor(ACTIVE_REGION_COLOR);
            if (activeRegionIndex != ushort.MaxValue)
                Polygons[activeRegionIndex].SetColor(INACTIVE_REGION_COLOR);
            activeRegionIndex = index;

            if (OnSelectRegion != null)
                OnSelectRegion(index);
        }
    }

    public static void SetRegionColor(ushort index, Color color)
    {
        Polygons[index].SetColor(color);
    }

    private void OnTouchMap()
    {
        RaycastHit myHit;
        Ray ray = WorldCamera.ScreenPointToRay(Input.mousePosition);

        if (!Physics.Raycast(ray, out myHit, 100f))
            return;

        // Each polygon containing the hit point is selected in turn, so with overlapping regions
        // the last match ends up active and in the labels.
        foreach (var pair in Polygons.Where(pair => pair.Value.Contains(myHit.point)))
        {
            lblRegionName.text = WorldInstance.regions[pair.Key].name;
            lblRegionIndex.text = "[00c800]" + WorldInstance.regions[pair.Key].meshIndex + "[-]";
            SelectRegion(pair.Key);
        }
            
    }
}
