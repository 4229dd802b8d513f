/*
 * Debug overlay and per-frame performance recorder for a Unity scene, driven by function keys in
 * Update. Every frame feeds Time.deltaTime into a 50-sample rolling average, which the optional
 * on-camera TextMeshPro readout shows as fps and milliseconds. While logging is on and not paused,
 * each frame's number, time and main-camera pose are buffered in mFrameLogs. The buffer is written
 * as CSV rows to a timestamped file when it reaches its capacity, when logging ends and when the
 * object is destroyed. BeginLogging opens a file only after mLoggingEnabled is set, so
 * EnableLogging and PauseLogging set their flags before opening or closing the file.
 */
using System.Collections.Generic;
using System.IO;
using Melbetix.Unity.Debug;
using TMPro;
using UnityEngine;

public class PerfLogger : MonoBehaviour
{
    // RollingAverage ////////////////////////////////////////////////////////////

    private class RollingAverage
    {
        /// <summary>
        /// Window size: the average covers at most the most recent 50 frame times.
        /// </summary>
        private const int mCapacity = 50;
        private int mNumSamples;
        private int mNextIndex;
        private float mTotal;
		private float[] mFrameTimes = new float[mCapacity];

        public void AddSample(float frameTime)
        {
            // Once the buffer is full, the slot about to be overwritten holds the oldest sample,
            // so its time leaves the running total; e.g. the 51st sample lands in slot 0 and
            // subtracts the 1st sample's time.
            if (mNumSamples >= RollingAverage.mCapacity)
            {
                mTotal -= this.mFrameTimes[this.mNextIndex];
            }
            else
            {
                mNumSamples++;
            }

			mTotal += frameTime;
			this.mFrameTimes[this.mNextIndex] = frameTime;
			this.mNextIndex = (this.mNextIndex + 1) % RollingAverage.mCapacity;
        }
        public float GetAverage()
        {
            // With no samples yet this returns 0 instead of dividing by zero.
            if (mNumSamples <= 0)
            {
                return 0;
            }
            return mTotal / mNumSamples;
        }
    }

    /// <summary>
    /// Snapshot of one frame, captured in Update and turned into a CSV row by FlushLogs.
    /// </summary>
    private class FrameLog
    {
        public int mFrame;
        public float mFrameTime;
        public Vector3 mCamPos;
        public Quaternion mCamRot;
    }

    // PerfLogger ////////////////////////////////////////////////////////////

    private bool mLoggingEnabled;
    /// <summary>
    /// Pausing stops capture and closes the file but leaves mLoggingEnabled set, so resuming opens
    /// a new file.
    /// </summary>
    private bool mLoggingPaused;
    private StreamWriter mFile;
    private List<FrameLog> mFrameLogs = new List<FrameLog>();
    private TextMeshPro mText;
    private bool mDebugTextEnabled;
    private RollingAverage mRollingAverage = new RollingAverage();

    void Start()
    {
        // Flush threshold: Update writes out the buffer once Count reaches this capacity, so rows
        // go to disk in batches of 1000 frames.
        mFrameLogs.Capacity = 1000;
    }

    void OnDestroy()
    {
        // Writes any buffered frames and closes the file so that pending rows are not lost when
        // the component goes away.
        EndLogging();
    }

    void Update()
    {
        // On PC:
        // F2 enables/disables the fps display
        // Shift+F2 enables/disables logging of performance data (will end up in a csv file in AppData)
        // F3 toggles the "Default" layer
        // F4 toggles the layer named "DetailSmall"
        // F5 toggles the layer named "DetailLarge"
		if (Input.GetKeyDown(KeyCode.F2))
		{
            // Shift+F2 toggles CSV logging; plain F2 toggles the fps readout.
            if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
            {
                EnableLogging(!mLoggingEnabled);
            }
            else
            {
                EnableDebugText(!mDebugTextEnabled);
            }
		}
        if(Input.GetKeyDown(KeyCode.F3))
        {
            ToggleLayer("Default");
        }
        if (Input.GetKeyDown(KeyCode.F4))
        {
            ToggleLayer("DetailSmall");
        }
        if (Input.GetKeyDown(KeyCode.F5))
        {
            ToggleLayer("DetailLarge");
        }

        // Sampled every frame whether or not the readout is shown, so the average is already
        // filled when F2 turns the readout on.
        float frameTime = Time.deltaTime;
        mRollingAverage.AddSample(frameTime);
        UpdateDebugText();

        /*
         * For logging:
         * 1) Keep track of maximum history so we can clear it if necessary before it gets too large
         * 2) Cache off every frame's render data
         * 3) Pre-allocate the capacity we want in the rotating buffer 
         */
        if(mLoggingEnabled && !mLoggingPaused)
        {
            // Writes the batch before adding another frame so the list does not have to grow past
            // its preset capacity.
            if(mFrameLogs.Count >= mFrameLogs.Capacity)
            {
                FlushLogs();
            }
            FrameLog log = new FrameLog();
            log.mFrame = Time.frameCount;
            log.mFrameTime = Time.deltaTime;
            log.mCamPos = Camera.main.transform.position;
            log.mCamRot = Camera.main.transform.rotation;
            mFrameLogs.Add(log);
        }
    }

    public void BeginLogging()
    {
        // Opens a file only when logging has been switched on; EnableLogging sets the flag before
        // it calls here.
        if (mLoggingEnabled == false)
        {
            return;
        }

        string logDir = Application.persistentDataPath + "/PerfLogs/";
        if (!Directory.Exists(logDir))
        {
            Directory.CreateDirectory(logDir);
        }
        string logNameBase = logDir + "PerfLog-";
        // The name becomes PerfLogs/PerfLog-<yyyyMMdd-HHmmss>-<scene>.csv under
        // persistentDataPath, so each begin, including each resume from a pause, writes its own
        // file.
        logNameBase += System.DateTime.Now.ToString("yyyyMMdd-HHmmss-");
        logNameBase += SceneUtility.GetSceneName();
        logNameBase += ".csv";
        mFile = File.CreateText(logNameBase);
        if(mFile != null)
        {
            // The 90hz, 60hz and 30hz columns hold the per-frame millisecond budgets 1000/90,
            // 1000/60 and 1000/30. They are written as constants on every row so FrameTime can be
            // compared against them.
            mFile.WriteLine("Frame,FrameTime,90hz,60hz,30hz,CamPos");
        }
    }

    public void EndLogging()
    {
        FlushLogs();
        if(mFile != null)
        {
            mFile.Close();
        }
        mFile = null;
    }

    private void FlushLogs()
    {
        // With no open file the buffered frames are kept as they are.
        if (mFile == null)
        {
            return;
        }
        for(int i = 0; i < mFrameLogs.Count; ++i)
        {
            // FrameTime is converted from seconds to milliseconds, and the camera position is
            // joined with underscores so its three parts stay in one CSV column.
            mFile.WriteLine(string.Format("{0},{1},11.11,16.67,33.33,{2}_{3}_{4}",
                mFrameLogs[i].mFrame,
                mFrameLogs[i].mFrameTime*1000f,
                mFrameLogs[i].mCamPos.x,
                mFrameLogs[i].mCamPos.y,
                mFrameLogs[i].mCamPos.z));
        }
        mFrameLogs.Clear();
    }

    private void EnableLogging(bool enable)
    {
        // A request for the current state is ignored, so a file is never opened or closed twice
        // for the same state.
        if (mLoggingEnabled == enable)
            return;
        mLoggingEnabled = enable;
        if (mLoggingEnabled && !mLoggingPaused)
        {
            BeginLogging();
        }
        else
        {
            EndLogging();
        }
    }

    public void PauseLogging(bool pause)
    {
        mLoggingPaused = pause;
        if(pause)
        {
            EndLogging();
        }
        else if(mLoggingEnabled)
        {
            BeginLogging();
        }
    }

    public static void ToggleLayer(string layer)
    {
        int layerIndex = LayerMask.NameToLayer(layer);
        if (layerIndex < 0)
        {
            DebugMelbetix.LogError("ToggleLayer failed to find layer index for layer: " + layer);
            return;
        }
        Camera cam = Camera.main;
        if(cam == null)
        {
            return;
        }
        bool currentSetting = false;
        // Tests the layer's bit (e.g. layer 8 is bit 256). A set bit is cleared with XOR and a
        // clear bit is set with OR, so each call flips the layer's visibility on the main camera.
        if((cam.cullingMask & (1 << layerIndex)) != 0)
        {
            currentSetting = true;
        }
        if(currentSetting)
        {
            cam.cullingMask ^= (1 << layerIndex);
        }
        else
        {
            cam.cullingMask |= (1 << layerIndex);
        }
    }

    private void EnableDebugText(bool enable)
    {
        mDebugTextEnabled = enable;
        if (enable)
        {
            Camera mainCamera = Camera.main;
            // The readout is created only once, as a child of the main camera at local (0, 0.4,
            // 1), and is then just shown or hidden. Without a main camera nothing is created,
            // although the enabled flag stays set.
            if (mText == null && mainCamera != null)
            {
                mText = new GameObject("DebugText").AddComponent<TextMeshPro>();
                mText.gameObject.transform.parent = mainCamera.transform;
                mText.text = "?";
                mText.fontSize = 1;
                mText.gameObject.transform.localPosition = new Vector3(0, 0.4f, 1);
                mText.gameObject.transform.localRotation = new Quaternion();
                mText.gameObject.transform.localScale = new Vector3(1, 1, 1);
                mText.isOverlay = true;
                int uiLayer = LayerMask.NameToLayer("UI");
                mText.gameObject.layer = uiLayer;
                // Adds the UI layer to the camera's culling mask so the new text is rendered.
                mainCamera.cullingMask |= (1 << uiLayer);
            }
            else if (mText != null)
            {
                mText.gameObject.SetActive(true);
            }
            UpdateDebugText();
        }
        else if (mText != null)
        {
            mText.gameObject.SetActive(false);
        }
    }

    private void UpdateDebugText()
    {
        if (mText != null && mDebugTextEnabled)
        {
            float avgFrameTime = mRollingAverage.GetAverage();
            // Example: an average of 0.014 s gives 71.4 fps, which is floored to 71 and drawn
            // yellow; an average of 0.01 s gives 100 fps and is drawn white.
            float framesPerSec = 1f / avgFrameTime;
            int fpsFloor = Mathf.FloorToInt(framesPerSec);
            mText.text = fpsFloor + "fps (" + (avgFrameTime * 1000f).ToString("F2") + "ms)";
            if (mLoggingEnabled == true && mLoggingPaused == false)
            {
                // The (R) prefix shows that frames are being recorded.
                mText.text = "(R) " + mText.text;
            }
            if (fpsFloor < 60)
            {
                mText.color = Color.red;
            }
            else if (fpsFloor < 80)
            {
                mText.color = Color.yellow;
            }
            else
            {
                mText.color = Color.white;
            }
        }
    }
}
