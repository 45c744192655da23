/*
 * Sends the local tank's physics and recoil values once to a remote script as named parameters.
 * After that it polls another script every five seconds and applies the comma-separated reply back
 * onto the unit. sendState drives the flow: Update moves it from NotSended to Sending when it
 * captures the components. The Get coroutine moves it to Sended when the send reply arrives
 * without error, and Update polls only in Sended. Next numbers the query parameters, and
 * ResetParams reads reply fields in the same order the query is built.
 */
using UnityEngine;
using System.Collections;

public class RemoteTuningForOld : MonoBehaviour {
	private const float GET_INTERVAL = 5; // seconds

	private string urlGet = "https://script.google.com/macros/s/OLD_GET_SCRIPT_ID/exec";
	private string urlSet = "https://script.google.com/macros/s/OLD_SET_SCRIPT_ID/exec";


	/// <summary>
	/// Starts as NotSended; a send reply with an error leaves it at Sending, after which neither
	/// capturing nor polling runs again.
	/// </summary>
	private SendState sendState;
	private GroundChassisController _controller;
	private ChassisAnimator chassis;
	private Rigidbody rbody;
	private JointSpring js_left;
	private JointSpring js_right;
	private float secondaryRecoilingForce;
	/// <summary>
	/// Last plain parameter number handed out by Next; starts at 0 and reaches 21 once the query is
	/// built, since suffixed calls reuse the current number.
	/// </summary>
	private int sendArgCounter;
	/// <summary>
	/// Starts at 0, so the first poll runs on the first frame in Sended state once Time.time
	/// exceeds 5.
	/// </summary>
	private float lastGetTime;

	private enum SendState : byte {
		NotSended,
		Sending,
		Sended
	}

	
	private IEnumerator Get(string url) {
		StopCoroutine ("Get");

		WWW www = new WWW(url);
		yield return www;
		
		if (www.error == null) {
			Debug.Log(www.text);
			// The first successful reply only confirms the send; later replies come from polling
			// and are applied.
			if (sendState == SendState.Sending) {
				sendState = SendState.Sended;
			} else {
				ResetParams(www.text.Split(','));
			}
		} else {
			Debug.Log("WWW Error: "+ www.error);
		}   
	}


	void Update () {
		// lastGetTime is updated before the request starts, so polls are spaced from when each one
		// begins, not from when it answers.
		if(sendState == SendState.Sended && lastGetTime + GET_INTERVAL < Time.time) {
			lastGetTime = Time.time;
			StartCoroutine(Get(urlGet));
		} else if(sendState == SendState.NotSended && Player.GetLocal().online != null && Player.GetLocal ().online.unit != null && Player.GetLocal ().online.unitGameLogic.unitData != null ){
			try{
				_controller = Player.GetLocal().online.unit.GetComponent<GroundChassisController> ();
				chassis = Player.GetLocal().online.unit.gameObject.GetComponent<ChassisAnimator> ();
				rbody = Player.GetLocal().online.unit.gameObject.GetComponent<Rigidbody> ();
				// Set before the query is built, so an exception below leaves the state at Sending
				// and nothing is sent or polled.
				sendState = SendState.Sending;

				if(Player.GetLocal().online.unitGameLogic.unitData.hasSecondaryWeapon)
					secondaryRecoilingForce = Player.GetLocal().online.unitGameLogic.unitData.SecondaryWeapon.recoilingForce;

				string query =
					Next("Mass")            + rbody.mass.ToString()
					+ Next("Max Brake Torque")    + _controller.maxBrakeTorque.ToString()
					+ Next("Forward Torque")      + _controller.forwardTorque.ToString()
					+ Next("Min Forward Torque")  + _controller.minForwardTorque.ToString()
					+ Next("Rotate On Move Brake Torque") +	_controller.rotateOnMoveBrakeTorque.ToString()
					+ Next("Rotate On Stand Brake Torque") + _controller.rotateOnStandBrakeTorque.ToString()
					+ Next("Rotate On Stand Torque") + _controller.rotateOnStandTorque.ToString()
					+ Next( "Min On Stay Stiffness") + _controller.minOnStayStiffness.ToString()
					+ Next("Min On Move Stiffness") + _controller.minOnMoveStiffness.ToString()
					+ Next("Rotate On Move Multiply") + _controller.rotateOnMoveMultiply.ToString()
					+ Next("Max X Angle") + _controller.maxXAngle.ToString()
					+ Next("Break Param") + _controller.breakParam.ToString()
					+ Next("Wheel Size") + chassis.wheelSize.ToString()
					+ Next("Suspension Dumper") + _controller.rightPhysicalWheels[0].suspensionSpring.damper.ToString()
					+ Next("Track Width") + Player.GetLocal().online.unitGameLogic.unitData.trackWidth.ToString()
					+ Next("Track Offset X") + Player.GetLocal().online.unitGameLogic.unitData.trackOffSetX.ToString()
					+ Next("Gearbox") + _controller.gearbox[0].ToString()
					+ Next("Gearbox", "x") + _controller.gearbox[1].ToString()
					+ Next("Gearbox", "y") + _controller.gearbox[2].ToString()
					+ Next("Gearbox", "z") + _controller.gearbox[3].ToString()
					+ Next("Suspension Spring") + _controller.rightPhysicalWheels[0].suspensionSpring.spring.ToString()
					+ Next("Suspension Spring", "x") + _controller.rightPhysicalWheels[1].suspensionSpring.spring.ToString()
					+ Next("Suspension Spring", "y") + _controller.rightPhysicalWheels[2].suspensionSpring.spring.ToString()
					+ Next("Suspension Spring", "z") + _controller.rightPhysicalWheels[3].suspensionSpring.spring.ToString()
					+ Next("Suspension Distance") + _controller.leftPhysicalWheels[0].suspensionDistance.ToString()
					+ Next("Suspension Distance", "x") + _controller.leftPhysicalWheels[1].suspensionDistance.ToString()
					+ Next("Suspension Distance", "y") + _controller.leftPhysicalWheels[2].suspensionDistance.ToString()
					+ Next("Suspension Distance", "z") + _controller.leftPhysicalWheels[3].suspensionDistance.ToString()
					+ Next("Primary Recoiling Force") + Player.GetLocal().online.unitGameLogic.unitData.PrimaryWeapon.recoilingForce.ToString()
					+ Next("Secondary Recoiling Force") + secondaryRecoilingForce.ToString();
				// Encodes the spaces in parameter names such as Max Brake Torque; nothing else in
				// the query is escaped.
				query = query.Replace(" ", "%20");
				Debug.Log(query);
				StartCoroutine(Get(urlSet + "?" + query)); 
			}
			catch(System.Exception ex){
				Debug.Log(ex);
			}
		}
	}


	/**
	 * 
	 * return: [p1n=name&p1=] for the first argument, [&p2n=name&p2=] for the next,
	 * [&p2xn=name&p2x=] with a suffix; sendArgCounter is incremented only without a suffix
	 */
	string Next(string name, string suffix = ""){
		// Worked trace: Next("Mass") sees counter 0, adds no ampersand, raises the counter to 1
		// and returns p1n=Mass&p1=. Next("Gearbox") later raises it to 17, and Next("Gearbox",
		// "x") keeps 17 and returns &p17xn=Gearbox&p17x=.
		string and = (sendArgCounter == 0)? string.Empty : "&";

		if (suffix == string.Empty) {
			sendArgCounter++;
		}
		return and + "p" + sendArgCounter + suffix + "n=" + name + "&p" + sendArgCounter + suffix + "=";
	}


	/// <summary>
	/// Expects at least 30 fields in send order: 0 to 12 are scalars, 13 the shared damper, 14 and
	/// 15 track width and offset, 16 to 19 gearbox, 20 to 23 springs, 24 to 27 suspension distance,
	/// and 28 and 29 recoil. A short or malformed reply throws partway through, keeping the values
	/// set before it.
	/// </summary>
	public void ResetParams (string[] arr){
		rbody.mass = float.Parse(arr[0]);
		_controller.maxBrakeTorque = float.Parse(arr[1]);
		_controller.forwardTorque = float.Parse(arr[2]);
		_controller.minForwardTorque= float.Parse(arr[3]);
		_controller.rotateOnMoveBrakeTorque= float.Parse(arr[4]);
		_controller.rotateOnStandBrakeTorque= float.Parse(arr[5]);
		_controller.rotateOnStandTorque= float.Parse(arr[6]);
		_controller.minOnStayStiffness= float.Parse(arr[7]);
		_controller.minOnMoveStiffness= float.Parse(arr[8]);
		_controller.rotateOnMoveMultiply= float.Parse(arr[9]);
		_controller.maxXAngle= float.Parse(arr[10]);
		_controller.breakParam= float.Parse(arr[11]);
		chassis.wheelSize= float.Parse(arr[12]);
		Player.GetLocal().online.unitGameLogic.unitData.trackWidth = float.Parse (arr[14]);
		Player.GetLocal().online.unitGameLogic.unitData.trackOffSetX= float.Parse (arr[15]);
		Player.GetLocal().online.unitGameLogic.unitData.PrimaryWeapon.recoilingForce= float.Parse (arr[28]);
		// Example: forwardTorque 1000, minForwardTorque 200 and maxXAngle 20 give 40; a maxXAngle
		// of 0 makes it infinite or NaN.
		_controller.angleParam = (_controller.forwardTorque - _controller.minForwardTorque) / _controller.maxXAngle;
		secondaryRecoilingForce = float.Parse (arr[29]);

		// Any parsed value, 0 included, is applied whenever the unit has a secondary weapon.
		if (Player.GetLocal().online.unitGameLogic.unitData.hasSecondaryWeapon) {
			Player.GetLocal().online.unitGameLogic.unitData.SecondaryWeapon.recoilingForce = secondaryRecoilingForce;
		}

		for(int j=0; j<4; j++){
			_controller.leftPhysicalWheels[j].suspensionDistance= float.Parse(arr[24+j]);
			_controller.rightPhysicalWheels[j].suspensionDistance = float.Parse(arr[24+j]);
			_controller.gearbox[j] = float.Parse(arr[16+j]);
			// The spring structs are copied out here, edited, and assigned back below; only that
			// assignment changes the wheels.
			js_left = _controller.leftPhysicalWheels[j].suspensionSpring;
			js_right = _controller.rightPhysicalWheels[j].suspensionSpring;
			js_left.damper = float.Parse(arr[13]);
			js_left.spring = float.Parse(arr[20+j]);
			js_right.damper = float.Parse(arr[13]);
			js_right.spring = float.Parse(arr[20+j]);
			_controller.leftPhysicalWheels[j].radius= chassis.wheelSize;
			_controller.rightPhysicalWheels[j].radius= chassis.wheelSize;
			_controller.leftPhysicalWheels[j].suspensionSpring = js_left;
			_controller.rightPhysicalWheels[j].suspensionSpring = js_right;
		}
	}
}
