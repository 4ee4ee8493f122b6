using UnityEngine;
using System;
using System.Collections.Generic;
#if UNITY_IOS || UNITY_EDITOR
#endif

public static class Tenjin
{
	public delegate void DeferredDeeplinkDelegate(Dictionary<string, string> deferredLinkData);
	private static Dictionary<string, BaseTenjin> _instances = new Dictionary<string, BaseTenjin>();

	public static BaseTenjin getInstance(string apiKey)
	{
		if (!_instances.ContainsKey(apiKey))
		{
			_instances.Add(apiKey, createTenjin(apiKey));
		}

		return _instances[apiKey];
	}

	private static BaseTenjin createTenjin(string apiKey)
	{
#if UNITY_IOS
        IOSTenjin instance = new IOSTenjin(apiKey);
#elif UNITY_ANDROID
		var TenjinGameObject = new GameObject("Tenjin");
		TenjinGameObject.hideFlags = HideFlags.HideAndDontSave;
		UnityEngine.Object.DontDestroyOnLoad(TenjinGameObject);

		AndroidTenjin instance = TenjinGameObject.AddComponent<AndroidTenjin>();
        instance.Init(apiKey);
#elif UNITY_EDITOR
        BaseTenjin instance = new EditorTenjin();
#else
        BaseTenjin instance = new EditorTenjin();
#endif

		return instance;
	}
}
