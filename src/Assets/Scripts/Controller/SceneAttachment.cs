/*
 * Lets code without its own MonoBehaviour start and stop coroutines. All coroutines run on a
 * single SceneAttachment component, which the Instance getter creates on a new GameObject the
 * first time it is needed.
 */
using System.Collections;
using UnityEngine;

namespace BrataRen.Framework.SceneAttach
{
	public class SceneAttachment : MonoBehaviour
	{
		private static SceneAttachment instance;

		private static SceneAttachment Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GameObject("SceneAttachment").AddComponent<SceneAttachment>();
				}
				return instance;
			}
		}

		public static Coroutine AttachCoroutine(IEnumerator routine)
		{
			return Instance.StartCoroutine(routine);
		}

		public static void KillCoroutine(Coroutine routine)
		{
			Instance.StopCoroutine(routine);
		}
	}
}
