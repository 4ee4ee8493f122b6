/*
 * Fetches a text document over HTTP, keeps a local file cache and falls back to a Resources asset.
 * Its IEnumerator methods are meant to run as Unity coroutines. A download replaces text and the
 * cache file only when the body starts with '{', so failed or other responses leave the previous
 * text in place.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

public class WebLoader
{
	private string key;
	private string url;
	public string text = String.Empty;
	bool needUpdate = true;

	public WebLoader (string key, string url)
	{
		this.key = key;
		this.url = url;
	}

	public string GetFilePathCache ()
	{
		return Application.persistentDataPath + "/webloader_"+key+".cache";
	}

	IEnumerator LoadFromWeb ()
	{
		Debug.Log ("Loading from web " + this.url);
		string data = String.Empty;
		WWW www;
		if (data != String.Empty) {
			www = new WWW (url, Encoding.UTF8.GetBytes (data));
		} else {
			www = new WWW (url);
		}

		// The request is dropped after 5 seconds of Time.time, and text keeps its previous value.
		float timeOut = Time.time + 5;
		while (!www.isDone) {
			if (Time.time > timeOut) {
				www.Dispose ();
				Debug.Log ("Hit WWW timeout");
				yield break;
			}
			yield return null;
		}

		string localText = www.text;

		if (localText != String.Empty && localText[0] == '{') {
			this.text = localText;
			StreamWriter sw = new StreamWriter (GetFilePathCache ());
			Debug.Log ("Storing to " + GetFilePathCache ());
			sw.Write (localText);
			sw.Close ();
		}else{
			Debug.Log ("Can't store " + www.error);
		}
		www.Dispose ();
	}

	public IEnumerator BackgroundUpdate ()
	{
		Debug.Log ("BackgroundUpdate = " + needUpdate);
		if (needUpdate) {
			yield return LoadFromWeb();
		} else {
			yield break;
		}
	}

	public IEnumerator LoadText (Boolean lookInCache, Boolean lookInResources = false)
	{
		yield return LoadFromWeb ();
		Debug.Log (this.text);
		// Fallbacks run only while text is still empty. The web comes first, then the cache file
		// for this key, then a TextAsset named key under Resources.
		if (text == String.Empty && lookInCache) {
			/* Try to read from local cache */
			try {
				StreamReader sr = new StreamReader (GetFilePathCache ());
				text = sr.ReadToEnd ();
				sr.Close ();
			} catch {
				Debug.Log ("Can't open " + GetFilePathCache ());
			}
		}

		if (text == String.Empty && lookInResources) {
			TextAsset res = Resources.Load<TextAsset>(key);
			if (res != null) {
				Debug.Log ("Loaded " + key + " from Resources");
				text = res.text;
			}
		}
	}

}
