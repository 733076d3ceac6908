/*
 * Measures the UI camera's pixel area in UIRoot units, subtracts borderPadding, and stores the
 * floored result as rawWidth and rawHeight. Start finds the camera and root and runs the
 * measurement. Later UICamera screen resizes rerun it once Start has set mStarted. Each run then
 * fires the onStretched callbacks, followed by the onAfterStretched callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class StretchedSticker : MonoBehaviour
{
	public Camera uiCamera;

	//raw size
	int mRawWidth = 2;
	int mRawHeight = 2;

	public Vector2 borderPadding = Vector2.zero;

	/// <summary>
	/// Keeps resize events from measuring before Start has looked up mRoot.
	/// </summary>
	bool mStarted = false;

	[System.NonSerialized]
	GameObject mGo;
	[System.NonSerialized]
	Rect mPixelRect;

	[System.NonSerialized]
	UIRoot mRoot;

	public bool runOnlyOnce = true;
	List<EventDelegate> onStretched = new List<EventDelegate>();

	List<EventDelegate> onAfterStretched = new List<EventDelegate>();

	void Awake()
	{
		mGo = gameObject;
		mPixelRect = new Rect();
		mStarted = false;
		UICamera.onScreenResize += ScreenSizeChanged;
	}

	void OnDestroy()
	{
		UICamera.onScreenResize -= ScreenSizeChanged;
	}

	void ScreenSizeChanged()
	{
		if (mStarted)
		{	
			DoStretched();
		}
	}

	void Start()
	{
		if (uiCamera == null)
		{
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		}
		mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
		mStarted = true;
		DoStretched();
	}

	/// <summary>
	/// Empties only onStretched; onAfterStretched callbacks stay registered.
	/// </summary>
	public void Clear()
	{
		onStretched.Clear ();
	}

	/// <summary>
	/// Convenience function that returns the width of the widget as if it was at native resolution.
	/// </summary>

	public int rawWidth { get { return mRawWidth; } }

	/// <summary>
	/// Convenience function that returns the height of the widget as if it was at native resolution.
	/// </summary>

	public int rawHeight { get { return mRawHeight; } }


	/// <summary>
	/// Adjusts the scale of the object.
	/// </summary>

	public float pixelSize
	{
		get
		{
			float pixel = 1f;
			if (mRoot != null) pixel = mRoot.pixelSizeAdjustment;
			return pixel;
		}
	}

	public void SetOnStretched(EventDelegate.Callback del, bool oneShot)
	{
		EventDelegate.Set(onStretched, del).oneShot = oneShot;
	}

	public void AddOnStretched(EventDelegate.Callback del, bool oneShot)
	{
		EventDelegate.Add(onStretched, del, oneShot);
	}


	public void SetOnAfterStretched(EventDelegate.Callback del, bool oneShot)
	{
		EventDelegate.Set(onAfterStretched, del).oneShot = oneShot;
	}

	public void AddOnAfterStretched(EventDelegate.Callback del, bool oneShot)
	{
		EventDelegate.Add(onAfterStretched, del, oneShot);
	}

	void DoStretched()
	{		

		float pixel = 1f;
		// Without a camera the method returns early, keeping the previous size (initially 2x2) and
		// firing no callbacks.
		if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		if (uiCamera != null)
		{
			mPixelRect = uiCamera.pixelRect;
			if (mRoot != null) pixel = mRoot.pixelSizeAdjustment;
		}else{
			return;
		}

		float w = mPixelRect.width;
		float h = mPixelRect.height;

		float limit = mPixelRect.height;

		// Rescales to the root's active height when pixel adjustment applies: a 1920x1080 rect
		// with activeHeight 720 gives a ratio of 0.667 and so 1280x720, and padding (10,10) then
		// yields 1270x710.
		if (pixel != 1f && h > 1f)
		{
			var ratio = mRoot.activeHeight / limit;
			w *= ratio;
			h *= ratio;		

		}

		//border padding
		w -= borderPadding.x;
		h -= borderPadding.y;
		mRawWidth = Mathf.FloorToInt(w);
		mRawHeight = Mathf.FloorToInt(h);

		// Callbacks run after the size fields are updated, so they can read rawWidth and
		// rawHeight.
		if (EventDelegate.IsValid(onStretched))
		{
			EventDelegate.Execute(onStretched);
		}
		if (EventDelegate.IsValid(onAfterStretched))
		{
			EventDelegate.Execute(onAfterStretched);
		}

		// In the editor outside play mode the component stays enabled and keeps measuring.
		if (runOnlyOnce && Application.isPlaying)
		{
			enabled = false;
		}
	}

}
