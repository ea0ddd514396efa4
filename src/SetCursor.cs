/*
 * Static helpers that lock and hide, or free and show, the mouse cursor.
 */
using UnityEngine;

public class SetCursor : MonoBehaviour {
 	
	public static void Locked(){
		Cursor.lockState=CursorLockMode.Locked;
		Cursor.visible=false;
	}
	public static void UnLocked(){
		Cursor.lockState=CursorLockMode.None;
		Cursor.visible=true;
	}
}
