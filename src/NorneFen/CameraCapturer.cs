/*
 * Freezes what a camera shows. A capture camera renders into a RenderTexture, and a GUITexture on
 * the frozen layer displays it through the Camera on this object. If no capture camera is
 * assigned, one camera does both jobs: Freeze sends a frame into the texture, and Update copies it
 * into a Texture2D two frames later. After that, the camera culls everything except the frozen
 * layer. With two cameras, the capture camera feeds the texture live, and freezing stops that
 * feed. Start stores the culling mask and clear flags that unfreezing restores.
 */
namespace NorneFen
{

    using System;
    using System.Collections;
    using UnityEngine;
    using Object = UnityEngine.Object;
    using Random = UnityEngine.Random;

    [RequireComponent(typeof(Camera))]
    public class CameraCapturer : MonoBehaviour
    {
        public Camera    captureCamera;
        public RenderTexture renderTarget;
        public int             frozenCullingLayer;
        public GUITexture frozenTexture;
        public Material     postRenderMaterial;

        bool    mOneCamera;
        Camera  mFrozenCamera;
        bool    mFrozen;
        bool    mUpdateRenderTarget;
        LayerMask  mDefaultCullingMask;
        CameraClearFlags mDefaultClearFlags;
        int     mFrameCount;
        Texture2D  mTextureFrozen;
        Material   mMaterial;

        public bool frozen
        {
            get { return mFrozen; }
        }

        [EditorButton("ToggleFreeze", true)] public bool toggleFreeze;

        public void ToggleFreeze()
        {
            if (!frozen)
            {
                Freeze(true);
            }
            else
            {
                Freeze(false);
            }
        }

        void Awake()
        {
            mFrozenCamera = GetComponent<Camera>();
            if (!captureCamera)
            {
                mOneCamera = true;
                captureCamera = mFrozenCamera;
            }
            else
            {
                // In two-camera mode this camera sees only the frozen layer, so it draws just the
                // GUITexture. For example, layer 8 gives a mask of 1 << 8 = 256.
                mFrozenCamera.cullingMask = (1 << frozenCullingLayer);
            }
        }

        void Start()
        {
            if (!renderTarget)
            {
                // The target is sized to the capture camera's pixel size with a 32-bit depth
                // buffer, so the frozen image matches the view.
                renderTarget = new RenderTexture(captureCamera.pixelWidth, captureCamera.pixelHeight, 32);
            }

            if (!frozenTexture)
            {
                GameObject frozenTextureGO = mOneCamera ? new GameObject("Frozen Texture") : gameObject;
                frozenTextureGO.transform.localPosition = new Vector3(0.5f, 0.5f);
                frozenTextureGO.transform.localScale = new Vector3(1f, 1f, 1f);
                // The texture sits on the frozen layer so that only a camera culling to that layer
                // draws it.
                frozenTextureGO.layer = frozenCullingLayer;
                frozenTexture = frozenTextureGO.AddComponent<GUITexture>();
                frozenTexture.enabled = false;
                frozenTexture.texture = renderTarget;
                frozenTexture.color = Color.gray;
            }

            if (!mOneCamera)
            {
                frozenTexture.enabled = true;
                captureCamera.targetTexture = renderTarget;
                mFrozenCamera.clearFlags = CameraClearFlags.Skybox;
            }
            else
            {
                frozenTexture.pixelInset = new Rect(0f, -1f, 0f, 0f);
            }

            mDefaultCullingMask = captureCamera.cullingMask;
            mDefaultClearFlags = captureCamera.clearFlags;
        }

        void OnPostRender()
        {
            if (!postRenderMaterial)
                return;

            // After the camera renders, this draws one quad over the whole view with the
            // post-render material. LoadOrtho maps 0..1 onto the view, so corners (0,0) to (1,1)
            // cover it.
            GL.PushMatrix();
            postRenderMaterial.SetPass(0);
            GL.LoadOrtho();
            GL.Begin(GL.QUADS);
            GL.Color(Color.white);
            GL.Vertex3(0, 0, 0.1f);
            GL.Vertex3(1, 0, 0.1f);
            GL.Vertex3(1, 1, 0.1f);
            GL.Vertex3(0, 1, 0.1f);
            GL.End();
            GL.PopMatrix();
        }

        void Update()
        {
            // A one-camera freeze waits at least two frames so the camera has rendered into
            // renderTarget before it is read. For example, a freeze at frame 100 converts at frame
            // 102.
            if (mUpdateRenderTarget && Time.frameCount - mFrameCount >= 2)
            {
                mUpdateRenderTarget = false;
                ConvertTexture();
                frozenTexture.enabled = true;
                frozenTexture.texture = mTextureFrozen;
                frozenTexture.gameObject.layer = frozenCullingLayer;
                captureCamera.cullingMask = (1 << frozenCullingLayer);
                captureCamera.targetTexture = null;
                captureCamera.clearFlags = CameraClearFlags.Skybox;
                
            }
        }

        private void ConvertTexture()
        {
            // ReadPixels copies from the active RenderTexture, so renderTarget is made active
            // first. It is reset to null afterwards so later rendering and reads do not use it.
            RenderTexture.active = renderTarget;
            mTextureFrozen = new Texture2D(renderTarget.width, renderTarget.height, TextureFormat.RGB24, false);
            mTextureFrozen.ReadPixels(new Rect(0, 0, renderTarget.width, renderTarget.height), 0, 0);
            mTextureFrozen.Apply();
            RenderTexture.active = null;
        }

        IEnumerator ProcessFreeze(bool freeze, float delay)
        {
            yield return UnityUtil.WaitForSeconds(delay, false);
            Freeze(freeze, 0f);
        }

        public void Freeze(bool freeze)
        {
            Freeze(freeze, 0f);
        }

        public void Freeze(bool freeze, float delay)
        {
            // With a positive delay, nothing changes, including frozen, until the coroutine fires.
            // A zero or negative delay applies at once.
            if (delay > 0f)
            {
                StartCoroutine(ProcessFreeze(freeze,delay));
            }
            else
            {
                mFrozen = freeze;
                if (freeze)
                {
                    captureCamera.targetTexture = renderTarget;
                    if (mOneCamera)
                    {
                        mUpdateRenderTarget = true;
                        mFrameCount = Time.frameCount;
                    }
                    else
                    {
                        // In two-camera mode the capture camera stops writing to renderTarget and
                        // culls everything, so the displayed texture keeps its last frame.
                        captureCamera.targetTexture = null;
                        captureCamera.cullingMask = 0;
                    }
                }
                else
                {
                    if (mOneCamera)
                    {
                        // This undoes what Update set up. Clearing the pending flag stops a freeze
                        // that is cancelled within two frames from completing.
                        captureCamera.cullingMask = mDefaultCullingMask;
                        frozenTexture.enabled = false;
                        captureCamera.targetTexture = null;
                        captureCamera.clearFlags = mDefaultClearFlags;
                        mUpdateRenderTarget = false;
                    }
                    else
                    {
                        captureCamera.targetTexture = renderTarget;
                        captureCamera.cullingMask = mDefaultCullingMask;
                    }
                }
            }
        }
    }

}
