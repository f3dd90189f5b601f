/*
 * Unity component that boots and drives the game loop. Awake reads the command line, builds the
 * app data path and creates the default camera layer. Start publishes itself as gc.system and
 * builds a ContentManager whose callback creates the net and game objects from their type names.
 * Each Unity callback then forwards to gc.game and gc.net when they exist. Update steps timers and
 * measures the frame tick, and LateUpdate sizes the cameras, recomputes the visible tile range and
 * moves the camera after the followed entity within cameraRect, with optional shake. Shared state
 * passes through the static gc holder.
 */
using UnityEngine;
using Lidgren.Network;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class uSystem : MonoBehaviour {

    public string netClass  = string.Empty;
    public string gameClass = string.Empty;

    public GameObject cameraPrefab;

    /// <summary>
    /// xRange and yRange are recalculated every LateUpdate from the camera size, so the values set
    /// here only hold until the first frame.
    /// </summary>
    public int xRange = 80;
    public int yRange = 60;
    public int scale  = 32;

    /// <summary>
    /// Used as the orthographic size; with aspectZoom at a 1080 pixel screen height it becomes 1080
    /// / 768 × 18 = 25.3125.
    /// </summary>
    public float zoom = 18; 

    /// <summary>
    /// Seconds since the previous Update, read by other code such as the Valfer wall-grind timer.
    /// </summary>
    public float tick;
    public Entity follow;
    public Vector2 followOffset;

    public float tileFudge;
    private Timer clock;
    public bool aspectZoom;
    public Material overlayMaterial;

    [HideInInspector]
    public string[] commandLineArguments;

    public AssetBundle[] bundles;

    public string appDataName = string.Empty;

    [HideInInspector]
    public string appDataPath = string.Empty;

    public bool networkDebug;
    public int soundChannels = 20;
    private System.Random random = new System.Random();

    public Sound sound;

    /// <summary>
    /// While this has not expired, LateUpdate adds a random offset of length shakePower to the
    /// camera position.
    /// </summary>
    private Timer shakeTime = new Timer(0);
    private float shakePower;

    /// <summary>
    /// World bounds the followed camera is clamped to, from 0 to width and 0 to height.
    /// </summary>
    public Rect cameraRect = new Rect(0, 0, 2000, 8000);
    private Vector2 worldMousePosition;
    private Vector2 screenMousePosition;

    Timer freeOldMaterialsTimer = new Timer(1);
    private ContentManager contentManager;

    public Camera defaultCamera;
    public BlurEffect blurEffect;


    public Vector2 WorldScreenCenter {
        get {
            return transform.position;
        }
    }

    public Dictionary<string, cameraCallback> cameraLayers = new Dictionary<string, cameraCallback>();

    private List<Camera> cameras = new List<Camera>();

    /// <summary>
    /// Clients use the remote time from ENet's client so timing matches the server; others use the
    /// local Lidgren NetTime.Now.
    /// </summary>
    public double Time {
        get {
            if(gc.net.IsClient) return ENet.i.client.RemoteTime;
            return NetTime.Now;
        }
    }

    private HashSet<string> commandArgs = new HashSet<string>();
    public Dictionary<string, string> commandLineOptions = new Dictionary<string, string>();

    public bool HasCommandLineArgument(string arg) {
        return commandArgs.Contains(arg);
    }

    public Vector2 WorldMousePosition
    {
        get
        {
            return worldMousePosition;
        }
    }
    public Vector2 ScreenMousePosition
    {
        get
        {
            return screenMousePosition;
        }
    }

    /// <summary>
    /// The script list must include Camera, since every line below reads it without a null check.
    /// Culling mask 0 and no clearing mean the camera renders no scene layers itself; drawing
    /// arrives through cameraCallback's renderCallback into OnCameraDraw. Only layers with a
    /// cameraCallback go into cameraLayers, and reusing a name there throws from Dictionary.Add.
    /// </summary>
    public GameObject createCameraLayer(string name, int depth, params Type[] scripts) {
        GameObject go = new GameObject(name, scripts);
        go.transform.parent = transform;
        go.transform.localPosition = Vector2.zero;
        go.transform.localRotation = Quaternion.identity;
        go.GetComponent<Camera>().clearFlags = CameraClearFlags.Nothing;
        go.GetComponent<Camera>().orthographic = true;
        go.GetComponent<Camera>().orthographicSize = 12;
        go.GetComponent<Camera>().depth = 10 + depth;
        go.GetComponent<Camera>().cullingMask = 0;
        if (go.GetComponent<cameraCallback>() != null) go.GetComponent<cameraCallback>().renderCallback += OnCameraDraw;
        cameras.Add(go.GetComponent<Camera>());
        if (go.GetComponent<cameraCallback>() != null) cameraLayers.Add(name, go.GetComponent<cameraCallback>());

        return go;
    }

    void Awake() {
        sound = new Sound(soundChannels);
        // The path ends with a separator so file names can be appended directly.
        appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create) + System.IO.Path.DirectorySeparatorChar + appDataName + System.IO.Path.DirectorySeparatorChar;
        commandLineArguments = Environment.GetCommandLineArgs();
        foreach (string arg in commandLineArguments)
            commandArgs.Add(arg);
        // Each key=value argument fills commandLineOptions; the first value of a repeated key
        // wins, and "a=b=c" stores only "b". The whole string also stays in commandArgs.
        foreach (string arg in commandLineArguments) {
            if(arg.Contains("=") == false) continue;

            string[] keyVaue = arg.Split('=');

            if (commandLineOptions.ContainsKey(keyVaue[0]) == false)
                commandLineOptions.Add(keyVaue[0], keyVaue[1]);
        }
        Debug.Log(Environment.CommandLine);
        defaultCamera = createCameraLayer("Default Camera", 1,
            typeof(Camera),
            typeof(cameraCallback),
            typeof(PixelPerfectCamera),
            typeof(AntialiasingAsPostEffect)).GetComponent<Camera>();
        // Keeps this object across scenes loaded through LoadScene.
        DontDestroyOnLoad(gameObject);
    }
    
    public void Start() {
        Application.targetFrameRate = 60;
        
        ThreadEvents.Start();
        CollisionMap.init();
        gc.system = this;
        clock = new Timer(0);
        // In the ready callback the net object is created first, then the game is created and
        // initialised, and net.init runs last. With an empty netClass, gc.net keeps its earlier
        // value and the null checks in the loops skip it.
        contentManager = new ContentManager(()=>{
            if(netClass != string.Empty) {
                gc.net = Activator.CreateInstance(Type.GetType(netClass)) as Net;
            }
            Debug.Log(gc.net + "+"+netClass);
            gc.game = Activator.CreateInstance(Type.GetType(gameClass)) as Game;
            gc.game.init();
            if (gc.net != null) gc.net.init();
        });
        
    }


    public void FixedUpdate() {
        if (gc.game != null) gc.game.fixedUpdate();
        if (gc.net != null) gc.net.fixedUpdate();
    }

    public void Update() {
        // Messages queued for the main thread are handled before timers step and before game and
        // net update this frame.
        ThreadEvents.ProcessMessages(Threads.Main);
        Timer.step();
        tick = (float)clock.tick();

        worldMousePosition = defaultCamera.ScreenToWorldPoint(Input.mousePosition); // instead of normalized screen position
        Vector2 sMousePos = Input.mousePosition; // mouse position needs to flip Y. Good ol' Cartesian coords.
        // Input reports Y upward from the bottom, so it is flipped for IMGUI, which measures from
        // the top.
        sMousePos.y = Screen.height - sMousePos.y; // but.. ImGUI doesn't use Cartesian mouse
        screenMousePosition = sMousePos;

        if (gc.game != null) gc.game.update();
        if (gc.net != null) gc.net.update();

        if (sound != null) sound.Update();
    }

    void OnGUI() {
        if (gc.game != null) gc.game.onGUI();
        if(gc.net != null) gc.net.onGUI();
    }

    public void LateUpdate() {
        if(aspectZoom) {
            float a = Screen.height / 768f;
            foreach (Camera camera in cameras)
                camera.orthographicSize = a * zoom;
        } else {
            foreach (Camera camera in cameras)
                camera.orthographicSize = zoom;
        }

        // update the x and y range based on zoom factor + some headroom
        float height = 2f * defaultCamera.orthographicSize;
        // Example: orthographic size 18 and a 16:9 aspect give height 36 and width 64, so xRange
        // is 68 and yRange 40.
        float width = height * defaultCamera.aspect;
        gc.system.xRange = Mathf.CeilToInt(width) + 4;
        gc.system.yRange = Mathf.CeilToInt(height) + 4;

        if (follow != null) {
            Vector2 offset = follow.pos + followOffset;
            // The camera centre stays half a view from each edge; with xRange 68 and a 2000 wide
            // rect, x is clamped to 32 through 1968.
            float camX = (xRange - 4) / 2f, camEndX = cameraRect.width - (xRange - 4) / 2f;
            float camY = (yRange - 4) / 2f, camEndY = cameraRect.height - (yRange - 4) / 2f;
            offset.x = Mathf.Clamp(offset.x , camX, camEndX);
            offset.y = Mathf.Clamp(offset.y, camY, camEndY);

            // Shake is added after clamping, so it can push the view slightly past cameraRect.
            if (!shakeTime.expired()) offset += random.Direction() * shakePower;

            if (UIManager.v != null) {
                //  "Update" screenspace camera
                if (transform.position.x != offset.x || transform.position.y != offset.y) {
                    Vector2 screenCam = defaultCamera.WorldToScreenPoint(new Vector3(0, 0, 10)); // screenspace camera, with a z-offset of 10 to combat near-plane culling
                    UIManager.UpdateCamera(screenCam.x, screenCam.y);
                }
            }
            transform.position = new Vector3(offset.x, offset.y, 10);
        }
        
        if (gc.game != null) {
            gc.game.lateUpdate();
            
        }
    }

    public void OnCameraDraw(String camera) {
        // The game receives the camera position truncated to whole tiles with the current visible
        // ranges.
        if (gc.game != null) gc.game.draw(camera, (int)transform.position.x, (int)transform.position.y, xRange, yRange);

        if (gc.net != null) gc.net.draw();
    }

    public void OnDrawGizmos() {
        if (gc.game != null) gc.game.drawGizmos();
        if (gc.net != null) gc.net.drawGizmos();
    }

    /// <summary>
    /// The game quits and drops its world first, then thread events are reset and the net is
    /// stopped last.
    /// </summary>
    public void OnApplicationQuit() {
        if(gc.game != null) {
            gc.game.onQuit();
            gc.game.currentWorld = null;
        }

        ThreadEvents.Reset();
        gc.game = null;
        if (gc.net != null) gc.net.stop();
        gc.net = null;
    }

    public void LoadScene(String sceneName, onCallback callback) {
        StartCoroutine(loadLevel(sceneName, callback));
    }

    public void ShakeCamera(float time, float power) {
        // The player's disableShake setting turns every ShakeCamera call into a no-op.
        if (EGame.i != null && EGame.i.getSettings().disableShake) return;

        shakeTime.set(time);
        shakePower = power;
    }

    public void UnloadResources() {
        StartCoroutine(coroutineUnloadResources());
    }

    IEnumerator coroutineUnloadResources() {
        yield return Resources.UnloadUnusedAssets();
    }

    IEnumerator loadLevel(string sceneName, onCallback callback) {
        // The callback runs only after the scene has finished loading asynchronously.
        yield return Application.LoadLevelAsync(sceneName);
        if(callback != null)
			callback();
    }

    public void RunCoroutine(coroutineWrapper method) {
        StartCoroutine(method());
    }

    IEnumerator Corortine(coroutineWrapper method) {
        yield return method();
    }

    /// <summary>
    /// Throws a plain Exception with the message when the condition is false.
    /// </summary>
    public static void Assert(bool conditional, string message) {
        if (!conditional) throw new Exception(message);
    }

    public ContentManager getContent() {
        return contentManager;
    }

    void OnApplicationFocus(bool currentFocus) {
    }

    /// <summary>
    /// Eight random bytes become one 64-bit value, read in the platform's byte order by
    /// BitConverter.
    /// </summary>
    public ulong Get64BitRandom() {
        byte[] rBytes = new byte[8];
        random.NextBytes(rBytes);
        return BitConverter.ToUInt64(rBytes, 0);
    }
}
