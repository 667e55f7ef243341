/*
 * Provides a scene-wide logger: Awake publishes the component through the static Instance, Start
 * logs the application version, and Info prefixes each message with the local time before passing
 * it to the Unity console.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class Log : MonoBehaviour
{
    public static Log Instance
    {
        get;
        private set;
    }
    protected void Awake()
    {
        // Each Awake overwrites Instance, so with several Log components the last one to wake is
        // used.
        Instance = this;
    }
    // Use this for initialization
    void Start()
    {
        Info("版本v" + Application.version);
    }

    public void Info(string msg)
    {
        // At 9:05:03 the prefix is "[09:05:03]", followed directly by msg with no space.
        Debug.Log(string.Format("[{0}]", DateTime.Now.ToString("HH:mm:ss")) + msg);
    }

    System.Collections.IEnumerator Test()
    {
        string url = "http://www.gamehost.example:8888/Common/UpdateVersion/1.0.8/Update/MonoBleedingEdge/etc/mono/browscap.ini";
        UnityWebRequest request = UnityWebRequest.Get(url);
        string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "browscap.ini");
        // The response body is written straight to the desktop file rather than held in memory.
        request.downloadHandler = new DownloadHandlerFile(path, false);
        yield return request.SendWebRequest();
        if (!string.IsNullOrEmpty(request.error))
        {
            Debug.LogError(request.error);
        }
        else
        {
            Debug.LogError("下载成功");
        }
    }
}
