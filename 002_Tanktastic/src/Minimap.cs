/*
 * Draws the local player's heading and every tracked unit on a minimap. SetUnitPosition stores a
 * Mark per network id, decides whether the unit can currently be seen, and sets a dirty flag.
 * Update moves the minimap camera with the local tank every frame and, when dirty, rebuilds one
 * quad per mark into a single mesh. ResetArray resizes the mesh buffers whenever the set of marks
 * changes. ClearUnusedMarks runs every 2 seconds and drops marks that have not been reported for
 * 2.5 seconds. World positions map to minimap space through divisors computed once in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public static Minimap Instance { get; private set; }

    /// <summary>
    /// Radius in world units within which a teammate or the local player reveals a unit, scaled by
    /// each observer's radarUpgrade. A revealed unit stays visible for VISIBILITY_DURATION seconds
    /// after its last contact.
    /// </summary>
    private const float VISIBILITY_RADIUS = 70;
    private const float VISIBILITY_DURATION = 3;

    public byte myTeam;

    public UITexture   minimap;
    public Transform   fieldview;
    public Material    material;
    public Transform   photoTransform;
    public Transform   marksTransform;
    public Transform   minimapCameraTransform;
    public UILabel     lblDegree;

	/// <summary>
	/// lastupdate is when the unit was last reported and drives expiry; lastContact is when it was
	/// last seen and drives visibility.
	/// </summary>
	public class Mark
	{
        public Vector3 position = Vector3.zero;
        public float rotation;
		public Color color = Color.red;
        public float lastupdate;
	    public bool visible;
	    public byte team;
	    public float lastContact;

        public UnitGameLogic unitGameLogic;
	}

    /// <summary>
    /// Buffers sized by ResetArray to 4 vertices and 6 indices per mark. dirty tells Update to
    /// refill them.
    /// </summary>
    private Vector3[] verts;
    private Vector2[] uv;
    private int[] tris;
    private Color[] meshColors;
    private bool dirty;
    private Mesh marksMesh;
    /// <summary>
    /// Only extents.x is read, in Awake, so the bounds must already be set when Awake runs.
    /// </summary>
    public Bounds bounds = new Bounds();

    private Transform _player;
    private Transform _turret;
    private float _ownDivider = 1;
    private float _marksDivider = 1;
    private readonly Dictionary<int, Mark> _marks = new Dictionary<int, Mark>(16);
    private readonly List<int> _unusedMarksIndexes = new List<int>();

    private float _markSize = 1.2f;

    protected void Awake()
    {
        // A second Minimap destroys its own GameObject and leaves the first one as Instance.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        marksMesh = new Mesh();
        marksTransform.GetComponent<MeshFilter>().mesh = marksMesh;
        minimap.material = material;

        // Example: extents.x 500 and photo scale 10 give _ownDivider 100 and _marksDivider 100,
        // and the camera's orthographic size becomes 1024/500 = 2.048. The camera size is set only
        // when extents.x is positive.
        _ownDivider = (bounds.extents.x/photoTransform.localScale.x)*2;
        _marksDivider = _ownDivider*(photoTransform.localScale.x/10);
        if (bounds.extents.x > 0)
        {
            minimapCameraTransform.camera.orthographicSize = 1024f/bounds.extents.x;
        }

        // Mark size shrinks as the map grows: a divisor of 10 or less gives 1.2, 20 gives 0.8, and
        // 30 or more gives the floor of 0.4.
        _markSize = Mathf.Clamp((30 - _ownDivider)*0.040000003f + 0.4f, 0.4f, 1.2f);

        // First call comes 2 seconds after Awake, then every 2 seconds. The call is made by name,
        // so the string must match the method name.
        InvokeRepeating("ClearUnusedMarks", 2, 2);
    }

    protected void Update()
    {
        // Nothing is drawn until a local owner unit exists; the search repeats every frame while
        // _player is null.
        if (_player == null && !FindPlayer()) return;
  
        minimapCameraTransform.localPosition = new Vector3(_player.position.x/_ownDivider, 2, _player.position.z/_ownDivider);
        // The z rotation is 315 minus the turret's local yaw; for example, a yaw of 45 gives 270
        // degrees.
        fieldview.rotation = Quaternion.Euler(new Vector3(0f, 0f, (315 - _turret.localEulerAngles.y)));
        minimapCameraTransform.rotation = Quaternion.Euler(new Vector3(90, _player.rotation.eulerAngles.y, 0));
        lblDegree.text = Mathf.RoundToInt(_player.rotation.eulerAngles.y).ToString();

        // The camera and heading update every frame; the marks mesh is rebuilt only after a
        // change.
        if (!dirty) return;

        int i = 0;
        foreach (Mark mark in _marks.Values)
        {
            Vector3 center = Vector3.zero;
            Vector3 forward = Vector3.zero, side = Vector3.zero;
            // Invisible marks keep their slot but collapse: center, forward and side stay zero, so
            // all four vertices sit at the origin and nothing is drawn.
            if (mark.visible)
            {
                center = new Vector3(mark.position.x/_marksDivider, 0.2f, mark.position.z/_marksDivider);
                // forward has length 0.25 and side is perpendicular to it on the ground plane, so
                // each quad is a square with side 0.5×markSize; at 1.2 that is 0.6.
                forward = (Quaternion.Euler(0, mark.rotation, 0))*Vector3.forward/4f;
                side = Vector3.Cross(forward, Vector3.up);
            }
            // Mark i owns vertices 4i to 4i+3 and indices 6i to 6i+5. The order follows dictionary
            // enumeration, and every slot is rewritten on each rebuild.
            int j = 4 * i;
            int k = 6 * i;

            // While the full map is open, every mark uses the largest size, 1.2.
            float markSize = Game.Instance.fullMapPanel.activeSelf ? 1.2f : _markSize;

            verts[j] = center + (forward - side)*markSize;
            verts[j + 1] = center + (forward + side)*markSize;
            verts[j + 2] = center + (-forward + side)*markSize;
            verts[j + 3] = center + (-forward - side)*markSize;
            uv[j] = new Vector2(0, 1);
            uv[j + 1] = new Vector2(1, 1);
            uv[j + 2] = new Vector2(1, 0);
            uv[j + 3] = new Vector2(0, 0);
            meshColors[j] = mark.color;
            meshColors[j + 1] = mark.color;
            meshColors[j + 2] = mark.color;
            meshColors[j + 3] = mark.color;
            // Two triangles, (1,0,2) and (2,0,3), cover the quad.
            tris[k] = j + 1;
            tris[k + 1] = j;
            tris[k + 2] = j + 2;
            tris[k + 3] = j + 2;
            tris[k + 4] = j;
            tris[k + 5] = j + 3;
            i = i + 1;
        }

        // The mesh is cleared before assigning, so the old triangle indices never point past a
        // shorter new vertex array.
        marksMesh.Clear();
        marksMesh.vertices = verts;
        marksMesh.uv = uv;
        marksMesh.colors = meshColors;
        marksMesh.triangles = tris;
        marksMesh.RecalculateNormals();

        dirty = false;
    }

    private bool FindPlayer()
    {
        // Takes the first UnitGameLogic_owner found in the scene; its Turret child drives the view
        // cone.
        UnitGameLogic_owner owner = (UnitGameLogic_owner) GameObject.FindObjectOfType(typeof(UnitGameLogic_owner));
        if (owner == null) return false;
        _player = owner.asOwner.GetComponent<Transform>();
        _turret = _player.FindChild("Turret");
        return true;
    }

    public void SetUnitPosition(Player.Online playerOnline, bool local)
    {
        Mark mark;

        // Marks are keyed by network player id, and a new id grows the buffers through ResetArray.
        if (_marks.ContainsKey(playerOnline.networkPlayer.id)) 
        {
            mark = _marks[playerOnline.networkPlayer.id];
        }
        else
        {
            mark = new Mark {team = playerOnline.currentTeam};
            _marks.Add(playerOnline.networkPlayer.id, mark);
            ResetArray();
        }

        mark.team = playerOnline.currentTeam;
        mark.color = local ? Player.Colors.SelfColor :
            Player.CompareTeams(playerOnline.currentTeam) ? Player.Colors.FriendlyTeamColor : Player.Colors.EnemyTeamColor;
        mark.position = playerOnline.unit.position;
        // The mark takes the local player's yaw, or 0 when the full map is open or no player is
        // known yet.
        mark.rotation = Game.Instance.fullMapPanel.activeSelf || _player == null ? 0 : _player.rotation.eulerAngles.y;
        mark.lastupdate = Time.time;

        mark.unitGameLogic = playerOnline.unitGameLogic;

        // Teammates are always in contact, with team 0 counting as no team; other units are in
        // contact only when GetVisibility finds an observer in range. Example: a last contact at
        // t=10 keeps an alive unit visible until just before t=13.
        bool sameTeamPlayer = playerOnline.currentTeam == myTeam && myTeam != 0;
        bool canSee = GetVisibility(playerOnline.unit.position);
        mark.lastContact = sameTeamPlayer || canSee ? Time.time : mark.lastContact;
        mark.visible = playerOnline.unitGameLogic.state == UnitGameLogic.UnitState.Alive && (Time.time - mark.lastContact < VISIBILITY_DURATION);
        dirty = true;
    }

    /// <summary>
    /// Returns true when the position is within VISIBILITY_RADIUS × radarUpgrade of any teammate
    /// mark, or within the same radius of the local player using its own radarUpgrade; an upgrade
    /// of 1.5 gives 105 units. The player check sits inside the loop, so it only runs when at least
    /// one mark exists. SetUnitPosition ensures this by adding the mark first.
    /// </summary>
    private bool GetVisibility(Vector3 position)
    {
        foreach (Mark markItem in _marks.Values)
        {
            float multiplier = 1;
            if (markItem.unitGameLogic != null)
            {
                multiplier = markItem.unitGameLogic.radarUpgrade;
            }
            
            
            if ((markItem.team == myTeam && myTeam != 0 && Vector3.Distance(markItem.position, position) < VISIBILITY_RADIUS * multiplier) ||
                (_player != null && Vector3.Distance(_player.position, position) < VISIBILITY_RADIUS * _player.GetComponent<UnitGameLogic>().radarUpgrade))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Keys are collected first and removed afterwards, because removing from a Dictionary while
    /// enumerating it throws. Example: a mark last updated at t=7 is removed by the call at t=10,
    /// since the gap of 3 exceeds 2.5.
    /// </summary>
    public void ClearUnusedMarks()
    {
        float time = Time.time;
        foreach (KeyValuePair<int, Mark> pair in _marks)
        {
            if (time - pair.Value.lastupdate > 2.5f)
            {
                _unusedMarksIndexes.Add(pair.Key);
            }
        }

        if (_unusedMarksIndexes.Count > 0)
        {
            foreach (int index in _unusedMarksIndexes)
            {
                _marks.Remove(index);
            }
            // Buffers are rebuilt only when something was removed.
            ResetArray();
        }
        _unusedMarksIndexes.Clear();
    }

    /// <summary>
    /// Returns false both for unknown ids and for known marks that are currently hidden.
    /// </summary>
    public bool CheckMark(int id)
    {
        return _marks.ContainsKey(id) && _marks[id].visible;
    }

    public void RemoveMark(int id)
    {
        // Resizes the buffers and sets dirty even if the id was not present.
        _marks.Remove(id);
        ResetArray();
    }

    private void ResetArray()
    {
        // Allocates fresh zeroed arrays; because dirty is set, Update fills every slot on the next
        // frame that has a player.
        verts = new Vector3[4*_marks.Count];
        uv = new Vector2[verts.Length];
        tris = new int[_marks.Count*2*3];
        meshColors = new Color[verts.Length];
        dirty = true;
    }
}
