using UnityEngine;
using System.Collections;

/// <summary>
/// Простой класс для описания поведения дерева.
/// </summary>
public class SimpleTree : DamageReceiver {

	public delegate void FallEventHandler( SimpleTree tree, Vector3 direction );
	public event FallEventHandler OnFall;

	public AnimationCurve FallingCurve;

	private Quaternion nativeRotation;

	public void Awake() {
		collider.isTrigger = true;
		transform = ((Component)this).transform;
		nativeRotation = transform.rotation;
	}

	/// <summary>
	/// Вызывается движком когда в него что-то попадает;
	/// рассчитываем урон, и наносим его;
	/// </summary>
	public void OnTriggerEnter( Collider col ) {
		Rigidbody target = col.transform.root.rigidbody;
		if( target == null || target.isKinematic == true )
			return;
		if( destroyed == true )
			return;
		// Only the horizontal part of the hitter's velocity is passed on, so the tree never falls
		// up or down; power is the hitter's full speed.
		Damage( new Vector3( target.velocity.normalized.x, 0.0f, target.velocity.normalized.z ), target.velocity.magnitude );
		target.velocity = target.velocity * speedSuspension;
		target.angularVelocity = target.angularVelocity * speedSuspension;
	}

	/// <summary>
	/// Нанесение урона объекту;
	/// </summary>
	/// <param name="sourceDirection">Направление силы, наносящей урон.</param>
	/// <param name="power">Количество урона.</param>
	public override void Damage( Vector3 sourceDirection, float power ) {
		// Damage only reports the hit; the tree falls only when a listener calls Fall.
		if( OnFall != null )
			OnFall( this, sourceDirection );
	}

	public void Fall( Vector3 direction ) {
		if( destroyed == true )
			return;
		// Setting destroyed first and disabling the collider stop repeated hits from starting a
		// second fall.
		destroyed = true;
		collider.enabled = false;
		StartCoroutine( FallCoroutine( direction ) );
		if( string.IsNullOrEmpty( particleSystemName ) == false ) {
			Utils.Spawn( "Particles", particleSystemName, transform.position, transform.rotation );
		}
	}

	public override void Recover() {
		transform.rotation = nativeRotation;
		collider.enabled = true;
		destroyed = false;
	}

	/// <summary>
	/// Корутина для поворота дерева до соответствующего состояния.
	/// </summary>
	private IEnumerator FallCoroutine( Vector3 direction ) {
		float time = 0.0f;
		// Falling tips the top toward direction: the axis is perpendicular to both the tree's up
		// vector and the horizontal fall direction.
		Vector3 rotationVector = Vector3.Cross( transform.up, direction );
		while( time < FallingCurve[ FallingCurve.length - 1 ].time ) {
			// Angle is taken from the curve in degrees about that axis, replacing the whole
			// rotation rather than adding to nativeRotation, so the curve should start near zero.
			transform.rotation = Quaternion.AngleAxis( FallingCurve.Evaluate( time += Time.deltaTime ), rotationVector );
			yield return new WaitForEndOfFrame();
		}
	}

}
