/*
 * Plain data classes that hold one parsed configuration. HoloDesc gathers tracker settings and
 * name-keyed dictionaries of nodes, screens, cameras, viewports and cluster nodes, and each entry
 * names its parent, screen or camera by string. The created flags are mutable state that is set
 * while the scene is built.
 */
using System.Collections.Generic;
using UnityEngine;
using xde.unity.math;

namespace XdeStereo
{
	using math=UnityEngine.Mathf;
	using vec2 =UnityEngine.Vector2;
	using vec3 =UnityEngine.Vector3;

	/// <summary>
	/// Node descriptor.
	/// </summary>
	public class NodeDesc
	{
		public string name;
		public string tag;
		public string parent;
		public Displacement position;
		public bool created = false;
		/// <summary>
		/// -1 means the node is not tracked; otherwise it is the body id handed to ArtTransform.
		/// </summary>
		public int trackerId = -1;
	}

	/// <summary>
	/// Camera descriptor.
	/// </summary>
	public class StereoCamDesc
	{
		public enum RenderMode  
		{
			PlayerMode , Forward , Deferred 
		}
		public RenderMode mode;
		public string name;
		public string parent;
		public Displacement position;
		public string screen;
		public float near , far , fovY , aspectRatio, iod;
		public bool created = false;
		/// <summary>
		/// When mono is true one centered camera is built and iod is ignored.
		/// </summary>
		public bool mono = false;
	}
	
	/// <summary>
	/// Viewport descriptor.
	/// </summary>
	public class ViewportDesc
	{
		public string name;
		public string camera;
		public int top , left , width , height;
		public bool created = false;
		/// <summary>
		/// -1 for a mono viewport, 0 for stereo with one window and two signals, any other value
		/// for a side-by-side split; it stays 0 when the file gives no stereo attributes.
		/// </summary>
		public int stereomode;
	}

	/// <summary>
	/// Screen descriptor.
	/// </summary>
	public class ScreenDesc 
	{
		public string name;
		public string parent;
		public Displacement position;
		public float width, height;
		public bool created = false;
	}

	/// <summary>
	/// Network node descriptor.
	/// </summary>
	public class NetworkNodeDesc
	{
		public string id;
		public string role;
		public string address;
		public string[] viewports;
		/// <summary>
		/// True for the cluster server, whose address becomes the client's server address; false
		/// for replicas, which get network cullers.
		/// </summary>
		public bool server = false;
		public string appname = "";
	}

	public class TrackingDesc
	{
		public vec3 neutral_pos = vec3.zero;
		public vec3 X, Y, Z;
		public bool Yup = false;
		public string name;
	}

	public class HoloDesc
	{
		public TrackingDesc tracker = new TrackingDesc();
		public Dictionary<string, ViewportDesc> viewports = new Dictionary<string, ViewportDesc>();
		public Dictionary<string, StereoCamDesc> stereoCams = new Dictionary<string, StereoCamDesc>();
		public Dictionary<string, NodeDesc> nodes = new Dictionary<string, NodeDesc>();
		public Dictionary<string, ScreenDesc> screens = new Dictionary<string, ScreenDesc>();
		public Dictionary<string, NetworkNodeDesc> network = new Dictionary<string, NetworkNodeDesc>();

		/// <summary>
		/// Replaces the five dictionaries with empty ones but keeps the tracker settings.
		/// </summary>
		public void ResetState()
		{
			viewports = new Dictionary<string, ViewportDesc>();
			stereoCams = new Dictionary<string, StereoCamDesc>();
			nodes = new Dictionary<string, NodeDesc>();
			screens = new Dictionary<string, ScreenDesc>();
			network = new Dictionary<string, NetworkNodeDesc>();
		}
	}
}
