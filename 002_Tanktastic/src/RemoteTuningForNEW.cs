/*
 * Reads the local player's tank physics and recoil values once and sends them as a query string to
 * a remote script. It then applies comma-separated numbers from replies back onto the rigidbody,
 * chassis controller, wheels and unit data. Update captures the components and fires the first
 * request. WaitForRequest splits each successful reply into arr and hands it to calculate.
 * calculate starts the next get request before writing the values, so replies keep chaining with
 * no interval between them.
 */
using UnityEngine;
using System.Collections;

public class RemoteTuningForNew : MonoBehaviour {
	/// <summary>
	/// Zero until the local unit is captured; any nonzero value both stops Update from capturing
	/// again and lets replies be applied.
	/// </summary>
	int sendCount = 0;
	/// <summary>
	/// Fields of the latest successful reply, split on commas; calculate reads indices up to 30, so
	/// a shorter reply throws partway through and leaves the earlier values applied.
	/// </summary>
	string[] arr;
	private GroundChassisController _controller;
	private ChassisAnimator chassis;
	private Rigidbody rbody;
	/// <summary>
	/// JointSpring is a struct, so these hold copies that calculate edits and then assigns back to
	/// each wheel.
	/// </summary>
	private JointSpring js_left;
	private JointSpring js_right;
	float secondaryRecoilingForce;

	private string urlSet = "https://script.google.com/macros/s/NEW_SET_SCRIPT_ID/exec";
	private string urlGet = "https://script.google.com/macros/s/NEW_GET_SCRIPT_ID/exec";

	/// <summary>
	/// Returns the same WWW it was given while the request completes in the WaitForRequest
	/// coroutine.
	/// </summary>
	public WWW GET (WWW www){
		StartCoroutine(WaitForRequest(www));
		return www;
	}


	private IEnumerator WaitForRequest(WWW www)
	{
		yield return www;
		// check for errors
		if (www.error == null)
		{
			arr = www.text.Split (',');

			// The reply to the first send is also parsed here, because sendCount is already 1 by then, so
			// that reply goes through calculate like any get response.
			if(sendCount != 0){calculate ();}
		} else {
			Debug.Log("WWW Error: "+ www.error);
		}   
	}



	void Update () {
		// Runs only until the first successful capture of the local unit; after sendCount++ this block is
		// skipped for good.
		if(sendCount==0 && Player.GetLocal().online != null && Player.GetLocal ().online.unit != null && Player.GetLocal ().online.unitGameLogic.unitData != null ){
			try{
				_controller = Player.GetLocal ().online.unit.GetComponent<GroundChassisController> ();
				chassis = Player.GetLocal ().online.unit.gameObject.GetComponent<ChassisAnimator> ();
				rbody = Player.GetLocal ().online.unit.gameObject.GetComponent<Rigidbody> ();
				// Counted before the query is built, so an exception below leaves no request sent
				// and no second capture. A controller with fewer than four wheels is one such
				// case.
				sendCount++;
				if( Player.GetLocal ().online.unitGameLogic.unitData.hasSecondaryWeapon){
					// Stays 0 when the unit has no secondary weapon, and that 0 is what goes out
					// as p24.
					secondaryRecoilingForce = Player.GetLocal ().online.unitGameLogic.unitData.SecondaryWeapon.recoilingForce;
				}
				Debug.Log("PrimaryWeapon: "+Player.GetLocal ().online.unitGameLogic.unitData.PrimaryWeapon.recoilingForce+" SecondaryWeapon: "+secondaryRecoilingForce);
				string query = 
					"p1=" + rbody.mass.ToString()
						+"&p2=" + _controller.maxBrakeTorque.ToString()
						+"&p3=" + _controller.forwardTorque.ToString()
						+"&p5=" + _controller.minForwardTorque.ToString()
						+"&p6=" + _controller.rotateOnMoveBrakeTorque.ToString()
						+"&p7=" + _controller.rotateOnStandBrakeTorque.ToString()
						+"&p8=" + _controller.rotateOnStandTorque.ToString()
						+ "&p10=" + _controller.minOnStayStiffness.ToString()
						+ "&p11=" + _controller.minOnMoveStiffness.ToString()
						+ "&p12=" + _controller.rotateOnMoveMultiply.ToString()
						+ "&p14=" + _controller.maxXAngle.ToString()
						+ "&p15=" + _controller.breakParam.ToString()
						+ "&p16=" + chassis.wheelSize.ToString()
						+ "&p17=" + _controller.rightPhysicalWheels[0].suspensionSpring.damper.ToString()
						+ "&p18=" + Player.GetLocal ().online.unitGameLogic.unitData.trackWidth.ToString()
						+ "&p19=" + Player.GetLocal ().online.unitGameLogic.unitData.trackOffSetX.ToString()
						+ "&p20=" + _controller.gearbox [0].ToString()
						+ "&p20x=" + _controller.gearbox [1].ToString()
						+ "&p20y=" + _controller.gearbox [2].ToString()
						+ "&p20z=" + _controller.gearbox [3].ToString()
						+ "&p21=" + _controller.rightPhysicalWheels[0].suspensionSpring.spring.ToString()
						+ "&p21x=" + _controller.rightPhysicalWheels[1].suspensionSpring.spring.ToString()
						+ "&p21y=" + _controller.rightPhysicalWheels[2].suspensionSpring.spring.ToString()
						+ "&p21z=" + _controller.rightPhysicalWheels[3].suspensionSpring.spring.ToString()
						+ "&p22=" + _controller.leftPhysicalWheels[0].suspensionDistance.ToString()
						+ "&p22x=" + _controller.leftPhysicalWheels[1].suspensionDistance.ToString()
						+ "&p22y=" + _controller.leftPhysicalWheels[2].suspensionDistance.ToString()
						+ "&p22z=" + _controller.leftPhysicalWheels[3].suspensionDistance.ToString()
						+ "&p23=" + Player.GetLocal ().online.unitGameLogic.unitData.PrimaryWeapon.recoilingForce.ToString()
						+ "&p24=" + secondaryRecoilingForce.ToString();
				// Swaps every decimal point in the query for a comma, so a mass of 1.5 goes out as
				// p1=1,5.
				query = query.Replace('.',',');

				WWW www = new WWW(urlSet + "?" + query); 
				GET (www);
			}
			catch(System.Exception ex){
				Debug.Log(ex);
			}
		}
	}


	/// <summary>
	/// Starts the next get request, then writes every parsed value into the live unit; that request
	/// completes in a later frame, so arr is not replaced while this runs.
	/// </summary>
	public void calculate (){
		StopCoroutine ("WaitForRequest");
		WWW www = new WWW(urlGet); 
		GET (www);

		// Indices here differ from the p-number order of the send; arr[3] is never read, and
		// float.Parse uses the current culture.
		rbody.mass = float.Parse(arr[0]);
		_controller.maxBrakeTorque = float.Parse(arr[1]);
		_controller.forwardTorque = float.Parse(arr[2]);
		Debug.Log("minFprwardTorque: "+ float.Parse(arr[4]));
		_controller.minForwardTorque= float.Parse(arr[4]);
		_controller.rotateOnMoveBrakeTorque= float.Parse(arr[5]);
		_controller.rotateOnStandBrakeTorque= float.Parse(arr[6]);
		_controller.rotateOnStandTorque= float.Parse(arr[7]);
		_controller.minOnStayStiffness= float.Parse(arr[8]);
		_controller.minOnMoveStiffness= float.Parse(arr[9]);
		_controller.rotateOnMoveMultiply= float.Parse(arr[10]);
		_controller.maxXAngle= float.Parse(arr[11]);
		_controller.breakParam= float.Parse(arr[12]);
		chassis.wheelSize= float.Parse(arr[13]);
		Player.GetLocal ().online.unitGameLogic.unitData.trackWidth = float.Parse (arr[15]);
		Player.GetLocal ().online.unitGameLogic.unitData.trackOffSetX = float.Parse (arr [16]);
		Player.GetLocal ().online.unitGameLogic.unitData.PrimaryWeapon.recoilingForce = float.Parse (arr [29]);
		// Derived after its three inputs are set: forwardTorque 1000, minForwardTorque 200 and
		// maxXAngle 20 give 40; a maxXAngle of 0 gives an infinite or NaN float.
		_controller.angleParam = (_controller.forwardTorque - _controller.minForwardTorque) / _controller.maxXAngle;
		secondaryRecoilingForce = float.Parse (arr [30]);
		// A reply of 0 or less keeps the weapon's current secondary recoil.
		if (secondaryRecoilingForce > 0 && Player.GetLocal ().online.unitGameLogic.unitData.hasSecondaryWeapon) {
			Player.GetLocal ().online.unitGameLogic.unitData.SecondaryWeapon.recoilingForce = secondaryRecoilingForce;
		}

		// Every wheel pair gets the damper from arr[14]; gearbox reads arr[17..20], springs
		// arr[21..24] and suspension distance arr[25..28], with left and right wheels set alike.
		for(int j=0; j<4; j++){
			_controller.leftPhysicalWheels[j].suspensionDistance = float.Parse(arr[25+j]);
			_controller.rightPhysicalWheels[j].suspensionDistance = float.Parse(arr[25+j]);
			_controller.gearbox[j] = float.Parse (arr[17+j]);
			js_left = _controller.leftPhysicalWheels[j].suspensionSpring;
			js_right = _controller.rightPhysicalWheels[j].suspensionSpring;
			js_left.damper = float.Parse(arr[14]);
			js_left.spring = float.Parse(arr[21+j]);
			js_right.damper = float.Parse(arr[14]);
			js_right.spring = float.Parse(arr[21+j]);

			// Wheel radius follows the wheelSize just parsed from arr[13].
			_controller.leftPhysicalWheels[j].radius= chassis.wheelSize;
			_controller.rightPhysicalWheels[j].radius= chassis.wheelSize;
			// Assigning the edited copies back is what makes the spring changes reach the wheels.
			_controller.leftPhysicalWheels[j].suspensionSpring = js_left;
			_controller.rightPhysicalWheels[j].suspensionSpring = js_right;
		}


	}
}
