/*
 * Records the main camera's output to an MP4 file through the fcAPI plugin. start fixes Unity's
 * frame time to the target framerate, attaches a command buffer that copies the finished frame
 * into an even-sized scratch texture, opens an encoder context and adds an AudioRecorder to the
 * audio listener. Each OnPostRender while recording waits for the end of the frame, reads the
 * scratch texture back and submits it with a timestamp based on the frame count. stop, which
 * OnDestroy also calls, releases the context, detaches the buffer and audio recorder, and clears
 * captureFramerate.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using UTJ.FrameCapturer;
using Object = UnityEngine.Object;

public class VideoRecorder : MonoBehaviour
{
    private CommandBuffer m_cb;
    private RenderTexture m_scratchBuffer;
    private Mesh m_quad;
    private Material m_matCopy;
    private double m_initialTime;
    public bool recording { get; private set; }
    public fcAPI.fcMP4Context m_ctx { get; private set; }
    public fcAPI.fcMP4Config m_config { get; private set; }

    private int capturedFrame = 0;
    AudioRecorder audioRecorder;

    public void start(fcAPI.fcMP4Config m_config)
    {
        if(recording) return; // avoid resetting timings when called again

        recording = true;

        // create folder for recording files
        Directory.CreateDirectory(FilePaths.getFolderPath("Recording"));

        // With captureFramerate set, game time advances by exactly 1/fps per rendered frame
        // however long rendering takes, so frames are evenly spaced.
        Time.captureFramerate = m_config.videoTargetFramerate;
        Time.maximumDeltaTime = 1f / m_config.videoTargetFramerate;

        // prepare scratch buffer
        if (m_cb == null)
        {
            int tmpFrameBuffer = Shader.PropertyToID("_TmpFrameBuffer");

            m_cb = new CommandBuffer();
            m_cb.name = "MovieRecorder: copy frame buffer";

            var width = Camera.main.pixelWidth;
            var height = Camera.main.pixelHeight;
            // Rounds up to an even number: a width of 1365 becomes 1366, while 768 stays 768.
            width = (width + 1) & (~1);
            height = (height + 1) & (~1);
            m_scratchBuffer = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
            m_scratchBuffer.wrapMode = TextureWrapMode.Repeat;
            m_scratchBuffer.Create();

            m_quad = fcAPI.CreateFullscreenQuad();
            m_matCopy = new Material(Shader.Find("Hidden/Recorder/Inputs/CBRenderTexture/CopyFB"));
            m_cb.GetTemporaryRT(tmpFrameBuffer, -1, -1, 0, FilterMode.Bilinear);
            // Copies the active target into a temporary texture, draws it onto the scratch buffer
            // with a fullscreen quad, then frees the temporary texture.
            m_cb.Blit(BuiltinRenderTextureType.CurrentActive, tmpFrameBuffer);
            m_cb.SetRenderTarget(m_scratchBuffer);
            m_cb.DrawMesh(m_quad, Matrix4x4.identity, m_matCopy, 0, 0);
            m_cb.ReleaseTemporaryRT(tmpFrameBuffer);
        }
        Camera.main.AddCommandBuffer(CameraEvent.AfterEverything, m_cb);

        // start captioning
        m_initialTime = Time.time;

        // The file is named by the current local time followed by width x height.
        var outPath = FilePaths.getFolderPath("Recording") +
                      String.Format("/{2}_{0}x{1}.mp4", m_scratchBuffer.width, m_scratchBuffer.height, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));

        m_config.videoWidth = m_scratchBuffer.width;
        m_config.videoHeight = m_scratchBuffer.height;

        // For 1920x1080 at 60 fps: 2073.6/245 + 1.16 ≈ 9.62, and 60/48 + 0.5 = 1.75, giving about
        // 16.84 million. Multiplied by 4, that is about 67.4 million bits per second.
        m_config.videoTargetBitrate =
            (int)(((m_scratchBuffer.width * m_scratchBuffer.height) / 1000d / 245d + 1.16) * (m_config.videoTargetFramerate / 48d + 0.5) * 1000000f) * 4;

        // The context is created from the parameter copy after its width, height and bitrate are
        // filled in, and that same copy is then stored in the property.
        m_ctx = fcAPI.fcMP4OSCreateContext(ref m_config, outPath);
        this.m_config = m_config;

        // add audio recorder
        audioRecorder = Camera.main.gameObject.GetComponentInChildren<AudioListener>().gameObject.AddComponent<AudioRecorder>();
        audioRecorder.setVideoRecorder(this);

        // Support is checked only after the context exists, and a failure is just logged.
        if (!fcAPI.fcMP4OSIsSupported())
            Debug.LogError("MP4 capture not supported!");
    }

    public void stop()
    {
        if(!recording) return; // avoid crash when called multiple times

        // Clearing the flag before releasing the context stops OnPostRender from submitting
        // further frames.
        recording = false;

        m_ctx.Release();

        Camera.main.RemoveCommandBuffer(CameraEvent.AfterEverything, m_cb);
        Object.Destroy(audioRecorder);

        Time.captureFramerate = 0;
        
        // Resetting the count makes the next recording's timestamps start at zero.
        capturedFrame = 0;
    }

    public double getCaptureDuration()
    {
        return Time.time - m_initialTime;
    }

    // finalize at destructor to flush remaining buffered frames. 
    private void OnDestroy()
    {
        stop();
    }

    // ReadPixels + fcMP4AddVideoFrameWithReadback leads to high performance frame drop. It's better to explicitly get capture timing. 
    IEnumerator OnPostRender()
    {
        if (recording)
        {
            // copy frame buffer
            yield return new WaitForEndOfFrame();
            // A new readback texture is created and destroyed each frame, with its linear flag
            // matching the project's color space.
            Texture2D temp = new Texture2D(m_scratchBuffer.width, m_scratchBuffer.height, TextureFormat.RGB24, false, QualitySettings.activeColorSpace == ColorSpace.Linear);
            RenderTexture.active = m_scratchBuffer;
            temp.ReadPixels(new Rect(0f, 0f, temp.width, temp.height), 0, 0, false);
            temp.Apply();

            // add frame 
            fcAPI.fcPixelFormat format = fcAPI.fcGetPixelFormat(temp.format);
            // The timestamp comes from the frame count, not real time: at 30 fps, frame 90 is
            // stamped at 3.0 seconds.
            double timestamp = (1d / m_config.videoTargetFramerate * capturedFrame);
            fcAPI.fcMP4AddVideoFramePixels(m_ctx, temp.GetRawTextureData(), format, timestamp);

            capturedFrame += 1;

            Object.Destroy(temp);
        }
    }
}
