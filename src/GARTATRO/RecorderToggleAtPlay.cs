/*
 * Switches listed components and game objects off when play starts and back on when play stops.
 */
using System.Threading.Tasks;
using UnityEngine;

public class RecorderToggleAtPlay : MonoBehaviour
{
	[SerializeField] private MonoBehaviour[] m_componentsToToggle;
	[SerializeField] private GameObject[] m_gameObjectsToToggle;

	/// <summary>
	/// Has no await, so it runs synchronously and returns an already completed task; null entries
	/// are skipped.
	/// </summary>
	public virtual async Task ApplyStateAtPlayStart()
	{
		foreach (MonoBehaviour l_component in m_componentsToToggle)
		{
			if (l_component != null)
				l_component.enabled = false;
		}

		foreach (GameObject l_gameObject in m_gameObjectsToToggle)
		{
			if (l_gameObject != null)
				l_gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Turns every entry on, whatever its state was before play start.
	/// </summary>
	public virtual async Task RevertStateAtPlayStop()
	{
		foreach (MonoBehaviour l_component in m_componentsToToggle)
		{
			if (l_component != null)
				l_component.enabled = true;
		}

		foreach (GameObject l_gameObject in m_gameObjectsToToggle)
		{
			if (l_gameObject != null)
				l_gameObject.SetActive(true);
		}
	}
}
