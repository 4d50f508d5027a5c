/*
 * Waits time seconds after Start, then calls callbackAction with callbackObject if one is set;
 * both must be assigned before Start runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CallbackEvent : MonoBehaviour 
{
	public float time;

	public UnityAction<object> callbackAction;
	public object callbackObject;
	
	IEnumerator Start () 
	{
		yield return new WaitForSeconds(time);

		if(callbackAction != null)
			callbackAction(callbackObject);
	}
}
