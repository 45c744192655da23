/*
 * Drives the visible chassis of a ground vehicle each frame from the left and right track RPM read
 * from GroundChassisController. It spins the wheels, scrolls the track textures, fits the
 * suspension bones to the ground with raycasts, lays skidmarks, and runs dust, exhaust and fire
 * particles. Update reads the RPM and the camera distance first, and every helper then checks
 * those values, so near tanks get full detail and far ones skip the work.
 * UpdateTracksDeformationLevel records the contact points that UpdateSkidmarks reads, and
 * OnCollisionEnter sets the dirty flag that dust needs. The effects setting read in Awake decides
 * whether particles and skidmarks exist at all.
 */
using UnityEngine;

public class ChassisAnimator : MonoBehaviour
{
	public GroundChassisController controller;

	public SkinnedMeshRenderer renderer;

	public Transform transform;

	public Rigidbody rigidbody;

	public Transform[] suspensionBones;

	public Transform[] leftWheels;

	public Transform[] rightWheels;

	public Transform[] forwardWheels;

	public Transform[] backWheels;

	public Transform[] suspensionPositions;

	private bool particlesEnabled;

	public Vector3 dustPosition;

	public Vector3 exhaustPosition;

	public Vector3 exhaustRotation;

	private ParticleSystem dust;

	private ParticleSystem exhaust;

	private Transform dustTransform;

	private Transform exhaustTransform;

	private Transform fireTransform;

	public bool grounded;

	public bool dirty;

	public float height_track_pos = 0.08f;

	/// <summary>
	/// Starts at 200 so every distance-gated effect stays off until the first Update measures the
	/// real distance.
	/// </summary>
	private float cameraDistance = 200f;

	private Skidmark skidmarkR;

	private Skidmark skidmarkL;

	private float rpmL;

	private float rpmR;

	private float averageRPM;

	/// <summary>
	/// Holds the index returned by the last AddSkidMark call, which is passed back on the next
	/// call; it is -1 after a pass with no contact on that side, and after the object is disabled.
	/// </summary>
	private int lastSkidmarkIndexL = -1;

	private int lastSkidmarkIndexR = -1;

	/// <summary>
	/// Vector3.zero means no terrain contact on this side; UpdateTracksDeformationLevel resets it
	/// on each pass and UpdateSkidmarks tests for it.
	/// </summary>
	private Vector3 lastChassisContactPointL = Vector3.zero;

	private Vector3 lastChassisContactNormalL = Vector3.zero;

	private Vector3 lastChassisContactPointR = Vector3.zero;

	private Vector3 lastChassisContactNormalR = Vector3.zero;

	private UnitData unitData;

	public float wheelSize;

	public float track_width = 0.2f;

	public float param_track = 0.1f;

	public float speed_move = 2f;

	public class WheelData
	{
		public Transform wheelTransform;

		public WheelCollider wheelCollider;

		public Vector3 wheelStartPos;

		public float rotation;

		public WheelData()
		{
		}
	}

	private ChassisAnimator.WheelData[] wheels;

	private bool bleft;

	private bool bright;

	public SkinnedMeshRenderer leftTrack;

	public SkinnedMeshRenderer rightTrack;

	private Material leftTrackMaterial;

	private Material rightTrackMaterial;

	/// <summary>
	/// Counts frames between suspension raycast passes; see UpdateTracksDeformationLevel.
	/// </summary>
	private byte deformationCounter;

	/// <summary>
	/// Flips on every UpdateWheels call, so each side's wheels turn on alternate frames.
	/// </summary>
	private bool processLeftWheels = true;

	protected void Awake()
	{
		controller = GetComponent<GroundChassisController>();
		transform = GetComponent<Transform>();
		rigidbody = GetComponent<Rigidbody>();
		unitData = GetComponent<UnitData>();
		// Renderer.material returns this renderer's own material instance, so the UV scrolling in
		// UpdateTracksUvOffset moves only this tank's tracks.
		leftTrackMaterial = leftTrack.material;
		rightTrackMaterial = rightTrack.material;
		// Effects level 0 turns off all particles, 1 (the default) allows dust and exhaust, and 2
		// also creates the two skidmark objects.
		byte effects = (byte)PlayerPrefs.GetInt("settings.graphics.effects", 1);
		if (effects == 2)
		{
			skidmarkL = Utils.Spawn("Misc", "Skidmark", Vector3.zero, Quaternion.identity).GetComponent<Skidmark>();
			skidmarkR = Utils.Spawn("Misc", "Skidmark", Vector3.zero, Quaternion.identity).GetComponent<Skidmark>();
			// The mark width is twice UnitData.trackWidth; trackWidth 0.4 gives 0.8.
			skidmarkL.markWidth = unitData.trackWidth * 2;
			skidmarkR.markWidth = unitData.trackWidth * 2;
		}
		particlesEnabled = effects > 0;
		// A random start of 0, 1 or 2 shifts which frame this tank's suspension pass lands on
		// relative to other tanks.
		deformationCounter = (byte)Random.Range(0, 3);
	}

	protected void Update()
	{
		cameraDistance = Vector3.Distance(TOD_Camera.cameraPos3D, transform.position);
		rpmL = controller.rpmL;
		rpmR = controller.rpmR;
		averageRPM = (Mathf.Abs(rpmL) + Mathf.Abs(rpmR)) / 2;
		SoundManager.TrackTankEnginePosition(transform.position, averageRPM, name);
		// These helpers run before the spawn and despawn block below, so a particle system spawned
		// this frame is first positioned and given a rate on the next frame.
		UpdateDust();
		UpdateExhaust();
		UpdateFire();
		UpdateSkidmarks();
		UpdateTracksUvOffset();
		UpdateWheels();
		UpdateTracksDeformationLevel();
		if (particlesEnabled)
		{
			// 250 * 0.24 = 60 units. Particles spawn inside that range and are despawned at or
			// beyond it.
			if (cameraDistance < 250 * 0.24)
			{
				if (dustTransform == null)
				{
					dustTransform = Utils.Spawn("Particles", "Dust", transform.TransformPoint(dustPosition), Quaternion.identity);
					dust = dustTransform.particleSystem;
				}
				if (exhaustTransform == null)
				{
					exhaustTransform = Utils.Spawn("Particles", "Exhaust", transform.TransformPoint(exhaustPosition), Quaternion.Euler(transform.TransformDirection(exhaustRotation)));
					exhaust = exhaustTransform.particleSystem;
				}
			}
			else if (cameraDistance >= 250 * 0.24)
			{
				if (dustTransform != null)
				{
					Utils.Despawn(dustTransform, 0f);
					dustTransform = null;
				}
				if (exhaustTransform != null)
				{
					Utils.Despawn(exhaustTransform, 0f);
					exhaustTransform = null;
				}
			}
		}
	}

	protected void OnDisable()
	{
		rpmL = 0;
		rpmR = 0;
		averageRPM = 0;
		// Skidmarks exist only at effects level 2. Resetting the indices makes the first marks
		// after re-enabling start fresh.
		if (skidmarkL != null && skidmarkR != null)
		{
			lastSkidmarkIndexL = -1;
			lastSkidmarkIndexR = -1;
			skidmarkL.DestroyTrack();
			skidmarkR.DestroyTrack();
		}
		Utils.Despawn(dustTransform, 0f);
		dustTransform = null;
		Utils.Despawn(exhaustTransform, 0f);
		exhaustTransform = null;
		Utils.Despawn(fireTransform, 0f);
		fireTransform = null;
	}

	protected void OnDestroy()
	{
		if (skidmarkL != null && skidmarkR != null)
		{
			Utils.Despawn(skidmarkL.transform, 0f);
			Utils.Despawn(skidmarkR.transform, 0f);
		}
		Utils.Despawn(dustTransform, 0f);
		dustTransform = null;
		Utils.Despawn(exhaustTransform, 0f);
		exhaustTransform = null;
		Utils.Despawn(fireTransform, 0f);
		fireTransform = null;
	}

	protected void OnCollisionEnter(Collision collision)
	{
		// Terrain contact marks the tank dirty, which UpdateDust needs together with grounded. Any
		// other contact clears the flag and plays a stone sound for tag Building, or a metal sound
		// otherwise.
		if (collision.gameObject.CompareTag("Terrain"))
		{
			dirty = true;
		}
		else
		{
			dirty = false;
			var sound = SoundManager.CollisionSound.Metal;
			if (collision.gameObject.CompareTag("Building"))
			{
				sound = SoundManager.CollisionSound.Stone;
			}
			
			SoundManager.PlayCollision(transform.position, sound);
		}
	}

	public void FireUp(float time)
	{
		// Only one fire effect runs at a time. UpdateFire drops the reference once the despawned
		// object goes inactive, which lets a later FireUp spawn a new one.
		if (fireTransform != null)
		{
			return;
		}
		fireTransform = Utils.Spawn("Particles", "Fire01", transform.position, Quaternion.identity);
		Utils.Despawn(fireTransform, time);
	}

	private void UpdateWheels()
	{
		// Skipped beyond 50 units (250 * 0.2) or below 10 average RPM. The loop uses
		// rightWheels.Length for both sides, so leftWheels needs at least as many entries.
		if (cameraDistance > 250 * 0.2 || averageRPM < 10)
		{
			return;
		}
		for (byte i = 0; i < rightWheels.Length; i++)
		{
			if (!processLeftWheels)
			{
				// Each call turns a wheel by rpm / 6 degrees with up to 10% jitter either way;
				// rpmR 120 gives 20 degrees, between 18 and 22.
				rightWheels[i].Rotate(Vector3.right, rpmR / 6 * Random.Range(0.9f, 1.1f));
			}
			if (processLeftWheels)
			{
				leftWheels[i].Rotate(Vector3.right, rpmL / 6 * Random.Range(0.9f, 1.1f));
			}
		}
		processLeftWheels = !processLeftWheels;
	}

	private void UpdateTracksDeformationLevel()
	{
		// Beyond 35 units the || short-circuits and the counter is not advanced. Within range the
		// body runs when the counter reaches 3, so every third near frame.
		if (cameraDistance > 250 * 0.14 || (deformationCounter = (byte)(deformationCounter + 1)) < 3)
		{
			return;
		}
		deformationCounter = 0;
		grounded = false;
		lastChassisContactPointL = Vector3.zero;
		lastChassisContactPointR = Vector3.zero;
		for (byte i = 0; i < suspensionBones.Length; i++)
		{
			var bone = suspensionBones[i];
			RaycastHit hit;
			// A miss leaves hit at its default, with distance 0 and a null collider. The clamp
			// below turns that into a target of 0, and the contact test rejects it.
			Physics.Raycast(suspensionPositions[i].position, -transform.up, out hit, 20f, Preferences.raycastMaskWithoutWater);
			// Bone y moves 75% of the way toward clamp(wheelSize - distance, -wheelSize, 0), plus
			// 0.05. With wheelSize 0.5, a distance of 0.8 targets -0.3, and a distance of 0.3
			// targets 0 after clamping.
			bone.localPosition = new Vector3(
				bone.localPosition.x,
				Mathf.Lerp(
					bone.localPosition.y,
					Mathf.Clamp(wheelSize - hit.distance, -wheelSize, 0f),
					0.75f
					) + 0.05f,
				bone.localPosition.z
			);
			if (hit.distance > 0 && hit.distance < wheelSize * 2 && hit.collider != null && hit.collider.CompareTag("Terrain"))
			{
				grounded = true;
				// The first half of suspensionBones counts as the left track and the rest as the
				// right; on each side the last bone in the loop with a terrain hit wins.
				if (i < suspensionBones.Length / 2)
				{
					// The contact point is moved sideways from the ray hit by trackWidth -
					// trackOffSetX, along +right for the left side and -right for the right side.
					lastChassisContactPointL = transform.right * (unitData.trackWidth - unitData.trackOffSetX) + hit.point;
					lastChassisContactNormalL = hit.normal;
				}
				else
				{
					lastChassisContactPointR = -transform.right * (unitData.trackWidth - unitData.trackOffSetX) + hit.point;
					lastChassisContactNormalR = hit.normal;
				}
			}
		}
	}

	private void UpdateTracksUvOffset()
	{
		if (averageRPM < 5 || cameraDistance > 250 * 0.14 || leftTrackMaterial == null || rightTrackMaterial == null)
		{
			return;
		}
		// The offset falls by rpm * 0.00003 per frame; rpmL 1000 scrolls 0.03 of the texture per
		// frame, and a negative RPM scrolls the other way.
		leftTrackMaterial.mainTextureOffset -= new Vector2(0, rpmL * 0.00003f);
		rightTrackMaterial.mainTextureOffset -= new Vector2(0, rpmR * 0.00003f);
	}

	private void UpdateSkidmarks()
	{
		// Runs only within 150 units, above 10 average RPM, and at effects level 2, where the
		// skidmark objects exist.
		if (averageRPM < 10 || cameraDistance > 150 || skidmarkL == null || skidmarkR == null)
		{
			return;
		}
		// A zero contact point, meaning no terrain under that side on the last pass, stores -1
		// instead of adding a mark. Otherwise the mark is lowered by height_track_pos and the
		// returned index is kept for the next call.
		lastSkidmarkIndexL = lastChassisContactPointL == Vector3.zero ? -1 : skidmarkL.AddSkidMark(
			new Vector3(
				lastChassisContactPointL.x,
				lastChassisContactPointL.y - height_track_pos,
				lastChassisContactPointL.z
				),
			lastChassisContactNormalL,
			1f,
			lastSkidmarkIndexL);
		lastSkidmarkIndexR = lastChassisContactPointR == Vector3.zero ? -1 : skidmarkR.AddSkidMark(
			new Vector3(
				lastChassisContactPointR.x,
				lastChassisContactPointR.y - height_track_pos,
				lastChassisContactPointR.z
				),
			lastChassisContactNormalR,
			1f,
			lastSkidmarkIndexR
			);
	}

	private void UpdateExhaust()
	{
		if (!particlesEnabled || exhaustTransform == null)
		{
			return;
		}
		// The rate rises with RPM from a floor of 2; averageRPM 300 gives 12.
		exhaust.emissionRate = averageRPM / 30 + 2;
		exhaustTransform.position = transform.TransformPoint(exhaustPosition);
		exhaustTransform.rotation = Quaternion.Euler(transform.TransformDirection(exhaustRotation));
	}

	private void UpdateDust()
	{
		if (!particlesEnabled || dustTransform == null)
		{
			return;
		}
		// Dust rate is averageRPM / 50, capped at 2, and 0 off the terrain.
		dust.emissionRate = Mathf.Clamp(grounded && this.dirty ? (averageRPM / 50) : 0, 0, 2);
		// Follows the tank's origin; dustPosition is used only for the spawn point.
		dustTransform.position = transform.position;
	}

	private void UpdateFire()
	{
		// Clears the reference once the fire has been despawned or deactivated; otherwise the fire
		// is kept on the tank.
		if (fireTransform == null || !fireTransform.gameObject.activeSelf)
		{
			fireTransform = null;
			return;
		}
		fireTransform.position = transform.position;
	}
}
