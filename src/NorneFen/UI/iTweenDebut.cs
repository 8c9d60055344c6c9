/*
 * Plays show and hide animations on a UI element. It can slide the element in from and out to a
 * screen edge, scale it, fade the alpha of chosen Graphics, play sounds, and hide again after a
 * hold time. Init stores the original transform values once. Setup measures the element against
 * the camera, picks the off-screen start point and scales, and stops any running tween or
 * coroutine. Show and Hide then start iTween moves and scales, along with the coroutines
 * ProcessShowing or ProcessHiding, which drive the fades and the showing and hiding flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NorneFen.FX;
using NorneFen.Util;

namespace NorneFen.UI {
  [AddComponentMenu("NorneFen/NorneFen.UI.iTween Debut")]
  public class iTweenDebut : MonoBehaviour {
    /// <summary>
    /// The screen edge the element enters from (fromPivot) or leaves to (toPivot). Center changes
    /// neither axis, so there is no move.
    /// </summary>
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    // public
    public Camera camera;
    public bool debug;
    public bool playOnEnabled;
    public bool scale = true;
    public bool move;
    public bool alpha;

    public float delay = 0.5f;
    public float showDuration = 0.7f;
    public AudioClip showAudio;
    [SoundType]
    public string audioType = String.Empty;
    public float hideDuration = 0.5f;
    public AudioClip hideAudio;
    /// <summary>
    /// Seconds the element stays shown after its show animation; 0 keeps it shown until Hide is
    /// called.
    /// </summary>
    public float showTime;

    public bool disableOnHide;
    public bool revertOnDisable;

    /// <summary>
    /// When true, positions are computed and tweened in the parent's space, so an edge pivot needs
    /// this transform to have a parent.
    /// </summary>
    public bool useLocal = true;
    public bool autoPivot = true;

    public Pivot fromPivot = Pivot.Bottom;
    public Pivot toPivot = Pivot.Top;

    public iTween.EaseType showMoveEaseType = iTween.EaseType.easeOutElastic;
    public iTween.EaseType hideMoveEaseType = iTween.EaseType.easeInElastic;

    /// <summary>
    /// fromScale is the start scale of a show; toScale is the end scale of a hide. The original
    /// scale is the other end of both.
    /// </summary>
    public Vector3 fromScale = Vector3.one * 0.001f;
    public Vector3 toScale = Vector3.one * 0.001f;

    public iTween.EaseType showScaleEaseType = iTween.EaseType.easeOutElastic;
    public iTween.EaseType hideScaleEaseType = iTween.EaseType.easeInElastic;

    public Graphic[] graphics = new Graphic[0];
    // protected
    protected Camera mCamera;
    /// <summary>
    /// Bounds centre is stored relative to transform.position after Setup, so min and max are
    /// offsets from the pivot.
    /// </summary>
    protected Bounds mBounds;
    protected Vector3 mFromPosition;
    protected Vector3 mToPosition;
    protected Vector3 mFromScale;
    protected Vector3 mToScale;

    // private
    private Dictionary<Component, float> mInitAlphas = new Dictionary<Component, float>();
    private Dictionary<Component, float> mOriginAlphas = new Dictionary<Component, float>();
    private Vector3 mOriginLocalPosition;
    private Vector3 mOriginPosition;
    private Vector3 mOriginScale;
    private bool mInit;

    // properties
    public bool hiding {
      get { return(this.mHiding); }
    }
    public bool showing {
      get { return(this.mShowing); }
    }

    // callback
    protected virtual void Awake() {
      // Shrinking to a thousandth of the original scale keeps the element from showing at full
      // size for a frame before Show runs.
      this.Init();

      // pre-hide
      if (this.enabled) {
        this.transform.localScale = this.mOriginScale * 0.001f;
      }
    }
    protected virtual void Start() {}

    private void Init() {
      // The guard means the originals come from the first call only, so later calls made
      // mid-animation don't capture tweened values as the rest pose.
      if (this.mInit) {
        return;
      }
      this.mInit = true;
      this.mOriginPosition = this.transform.position;
      this.mOriginLocalPosition = this.transform.localPosition;
      this.mOriginScale = this.transform.localScale;
    }

    protected virtual void OnEnable() {
      this.Init();

      if (this.playOnEnabled) {
        this.Show();
      }
    }
    protected virtual void OnDisable() {
      this.mShowing = false;
      this.mHiding = false;

      if (this.revertOnDisable) {
        this.transform.position = this.mOriginPosition;
        this.transform.localPosition = this.mOriginLocalPosition;
        this.transform.localScale = this.mOriginScale;
      }
    }

    protected virtual void Update() {}

    // private
    private void InitAlphas(float alpha) {
      this.mInitAlphas.Clear();

      for (int i = 0; i < this.graphics.Length; i++) {
        Graphic targetGraphic = this.graphics[i];

        if (!targetGraphic) {
          continue;
        }
        // init alpha
        float originAlpha;
        if (!this.mOriginAlphas.TryGetValue(targetGraphic, out originAlpha)) {
          originAlpha = targetGraphic.color.a;
          this.mOriginAlphas.Add(targetGraphic, originAlpha);
        }
        this.mInitAlphas.Add(targetGraphic, alpha >= 0 ? originAlpha : targetGraphic.color.a);

        // show : if (alpha >= 0)
        if (alpha >= 0) {
          Color color = targetGraphic.color;
          color.a = alpha;

          targetGraphic.color = color;
        }
      }
    }
    private bool mHiding;
    private bool mShowing;

    // public
    public void Show() {
      #region INIT
      this.Init();

      if (this.debug) {
        LogMon.Log("iTweenDebut.Show() : " + this.name);
      }
      // Activating the object and component first makes sure the coroutines below can start.
      if (!this.gameObject.activeSelf) {
        this.gameObject.SetActive(true);
      }
      if (!this.enabled) {
        this.enabled = true;
      }

      // Setup also stops every running tween and coroutine, so a Show cancels any show or hide
      // still playing.
      this.Setup();
      #endregion

      #region MOVE
      if (this.move) {
        Hashtable hash = iTween.Hash(
          "position", this.mToPosition, 
          "time", this.showDuration, 
          "easeType", this.showMoveEaseType.ToString(), 
          "delay", this.delay
        );
        if (this.useLocal) {
          hash.Add("islocal", true);
          this.transform.localPosition = this.mFromPosition;
        }
        else {
          this.transform.position = this.mFromPosition; 
        }

        iTween.MoveTo(this.gameObject, hash);
      }
      else {
        // Without a move, the element snaps back to its stored local position.
        this.transform.localPosition = this.mOriginLocalPosition;
      }
      #endregion

      #region SCALE
      if (this.scale) {
        Hashtable hash = iTween.Hash(
          "scale", this.mToScale,
          "time", this.showDuration, 
          "easeType", this.showScaleEaseType.ToString(), 
          "delay", this.delay
        );

        this.transform.localScale = this.mFromScale;
        iTween.ScaleTo(this.gameObject, hash);
      }
      else {
        this.transform.localScale = this.mOriginScale;
      }
      #endregion

      #region ALPHA
      if (this.alpha) {
        this.InitAlphas(0);
      }
      #endregion

      #region AUDIO
      if (this.showAudio) {
        SoundManager.instance.PlaySound(
          this.showAudio, this.audioType, 
          1f, 1, false, 0f, 0, null, 
          SoundManager.SoundAttachType.TargetAttach
        );
      }
      #endregion

      #region SHOWING
      this.mShowing = true;
      // The coroutines are started by name, which is what allows StopCoroutine(string) to stop
      // them.
      this.StopCoroutine("ProcessHiding");
      this.StartCoroutine("ProcessShowing");
      #endregion
    }
    /// <summary>
    /// showing is true only during the delay. The fade then runs over showDuration, in step with
    /// the iTween delay.
    /// </summary>
    private IEnumerator ProcessShowing() {
      if (this.debug) {
        LogMon.Log("iTweenDebut.ProcessShowing() start : " + this.name);
      }

      yield return UnityUtil.WaitForSeconds(this.delay);
      this.mShowing = false;

      #region ALPHA or STAY
      if (this.alpha) {
        float elapsed = 0;

        while (elapsed < this.showDuration) {
          yield return null;

          elapsed += Time.deltaTime;
          for (int i = 0; i < this.graphics.Length; i++) {
            Graphic targetGraphic = this.graphics[i];
            float initAlpha;

            if (targetGraphic && this.mInitAlphas.TryGetValue(targetGraphic, out initAlpha)) {
              Color color = targetGraphic.color;
              // Mathf.Lerp clamps t, so a frame that overshoots showDuration still gives
              // initAlpha.
              color.a = Mathf.Lerp(0, initAlpha, elapsed / this.showDuration);

              targetGraphic.color = color;
            }
          }
        }
        // Sets the exact target alpha, including when showDuration is 0 or less and the loop never
        // runs.
        for (int i = 0; i < this.graphics.Length; i++) {
          Graphic targetGraphic = this.graphics[i];
          float initAlpha;

          if (targetGraphic && this.mInitAlphas.TryGetValue(targetGraphic, out initAlpha)) {
            Color color = targetGraphic.color;
            color.a = initAlpha;

            targetGraphic.color = color;
          }
        }
      }
      else {
        yield return UnityUtil.WaitForSeconds(this.showDuration);
      }
      #endregion

      if (this.showTime == 0) {
        if (this.debug) {
          LogMon.Log("iTweenDebut.ProcessShowing() end : " + this.name);
        }
        yield break;
      }
      yield return UnityUtil.WaitForSeconds(this.showTime);

      if (this.debug) {
        LogMon.Log("iTweenDebut.ProcessShowing() end : " + this.name);
      }
      this.Hide();
    }

    public void Hide() {
      this.Hide(null);
    }
    public void Hide(Action<iTweenDebut> onComplete) {
      #region INIT
      this.Init();

      if (this.debug) {
        LogMon.Log("iTweenDebut.Hide() : " + this.name);
      }
      // With hide set, Setup uses toPivot and sets the scales to go from the original to toScale.
      // Hide has no delay.
      this.Setup(true);
      #endregion

      #region MOVE
      if (this.move) {
        Hashtable hash = iTween.Hash(
          "position", this.mFromPosition, 
          "time", this.hideDuration, 
          "easeType", this.hideMoveEaseType.ToString()
        );
        if (this.useLocal) {
          hash.Add("islocal", true);
          // The move runs backwards from a show: from the rest position out to the edge point.
          this.transform.localPosition = this.mToPosition;

        }
        else {
          this.transform.position = this.mToPosition;
        }
        iTween.MoveTo(this.gameObject, hash);
      }
      #endregion

      #region SCALE
      if (this.scale) {
        Hashtable hash = iTween.Hash(
          "scale", this.mToScale, 
          "time", this.hideDuration, 
          "easeType", this.hideScaleEaseType.ToString()
        );
        this.transform.localScale = this.mFromScale;

        iTween.ScaleTo(this.gameObject, hash);
      }
      #endregion

      #region ALPHA
      if (this.alpha) {
        // A negative value keeps each graphic's current alpha as the fade start, so a hide begun
        // mid-show fades from wherever it is.
        this.InitAlphas(-1);
      }
      #endregion

      #region AUDIO
      if (this.hideAudio) {
        SoundManager.instance.PlaySound(
          this.hideAudio, this.audioType, 
          1f, 1, false, 0f, 0, null,
          SoundManager.SoundAttachType.TargetAttach
        );
      }
      #endregion

      #region HIDING
      this.mHiding = true;
      this.StopCoroutine("ProcessHiding");
      // A null callback is swapped for the empty one, so ProcessHiding always gets a delegate.
      this.StartCoroutine("ProcessHiding", onComplete == null ? this.OnCompleteDummy : onComplete);
      #endregion
    }
    private void OnCompleteDummy(iTweenDebut dummy) {}
    private IEnumerator ProcessHiding(Action<iTweenDebut> onComplete) {
      if (this.debug) {
        LogMon.Log("iTweenDebut.ProcessHiding() start : " + this.name);
      }

      #region ALPHA or STAY
      if (this.alpha) {
        float elapsed = 0;

        while (elapsed < this.hideDuration) {
          yield return null;

          elapsed += Time.deltaTime;
          for (int i = 0; i < this.graphics.Length; i++) {
            Graphic targetGraphic = this.graphics[i];
            float initAlpha;

            if (targetGraphic && this.mInitAlphas.TryGetValue(targetGraphic, out initAlpha)) {
              Color color = targetGraphic.color;
              color.a = Mathf.Lerp(initAlpha, 0, elapsed / this.hideDuration);

              targetGraphic.color = color;
            }
          }
        }
        for (int i = 0; i < this.graphics.Length; i++) {
          Graphic targetGraphic = this.graphics[i];
          float initAlpha;

          if (targetGraphic && this.mInitAlphas.TryGetValue(targetGraphic, out initAlpha)) {
            Color color = targetGraphic.color;
            color.a = 0;
            targetGraphic.color = color;
          }
        }
      }
      else {
        yield return UnityUtil.WaitForSeconds(this.hideDuration);
      }
      #endregion

      // The hiding flag is cleared before the callback runs, so the callback sees the element as
      // no longer hiding; deactivation comes after the callback.
      this.mHiding = false;
      if (onComplete != null) {
        onComplete(this);
      }
      if (this.disableOnHide) {
        this.gameObject.SetActive(false);
      }

      if (this.debug) {
        LogMon.Log("iTweenDebut.ProcessHiding() end : " + this.name);
      }
    }

    // public
    public void Setup() {
      this.Setup(false);
    }
    public void Setup(bool hide) {
      // var/camera
      if (!this.camera) {
        this.camera = Camera.main;
      }
      RectTransform rect = this.transform as RectTransform;

      // The scale is restored before measuring, because lossyScale feeds the bounds and Awake may
      // have shrunk the element.
      this.transform.localScale = this.mOriginScale;
      this.mCamera = this.camera;
      this.mToPosition = this.useLocal ? this.mOriginLocalPosition : this.mOriginPosition;
      this.mToScale = this.mOriginScale;
      this.mFromPosition = this.mToPosition;
      this.mBounds = rect ? new Bounds(rect.TransformPoint(rect.rect.center), Vector3.Scale(rect.rect.size, rect.lossyScale)) : new Bounds(this.transform.position, Vector3.zero);
      this.CalcPivot();
      // CalcPivot needs the world-space centre, so the centre is made pivot-relative only after it
      // runs.
      this.mBounds.center -= this.transform.position;

      // from (or to) pivot
      Pivot setPivot = hide ? this.toPivot : this.fromPivot;

      if (setPivot == Pivot.BottomRight || setPivot == Pivot.Right || setPivot == Pivot.TopRight) {
        if (this.useLocal) {
          // The viewport's right edge minus the bounds min offset puts the element's left side on
          // that edge. For example, an edge at x 10 and a min offset of -2 give 12, just off
          // screen.
          this.mFromPosition.x = this.transform.parent.InverseTransformPoint(this.mCamera.ViewportToWorldPoint(new Vector3(1, 0, 0)) - this.mBounds.min).x;
        }
        else {
          this.mFromPosition.x = this.mCamera.ViewportToWorldPoint(new Vector3(1, 0, 0)).x - this.mBounds.min.x;
        }
      }
      else if (setPivot == Pivot.BottomLeft || setPivot == Pivot. Left || setPivot == Pivot.TopLeft) {
        if (this.useLocal) {
          this.mFromPosition.x = this.transform.parent.InverseTransformPoint(this.mCamera.ViewportToWorldPoint(new Vector3(0, 0, 0)) - this.mBounds.max).x;
        }
        else {
          this.mFromPosition.x = this.mCamera.ViewportToWorldPoint(new Vector3(0, 0, 0)).x - this.mBounds.max.x;
        }
      }

      if (setPivot == Pivot.Bottom || setPivot == Pivot.BottomLeft || setPivot == Pivot.BottomRight) {
        if (this.useLocal) {
          // Bottom uses the max offset, so the element's top side lines up with the viewport's
          // bottom edge.
          this.mFromPosition.y = this.transform.parent.InverseTransformPoint(this.mCamera.ViewportToWorldPoint(new Vector3(0, 0, 0)) - this.mBounds.max).y;
        }
        else {
          this.mFromPosition.y = this.mCamera.ViewportToWorldPoint(new Vector3(0, 0, 0)).y - this.mBounds.max.y;
        }
      }
      else if (setPivot == Pivot.Top || setPivot == Pivot.TopLeft || setPivot == Pivot.TopRight) {
        if (this.useLocal) {
          this.mFromPosition.y = this.transform.parent.InverseTransformPoint(this.mCamera.ViewportToWorldPoint(new Vector3(0, 1, 0)) - this.mBounds.min).y;
        }
        else {
          this.mFromPosition.y = this.mCamera.ViewportToWorldPoint(new Vector3(0, 1, 0)).y - this.mBounds.min.y;
        }
      }
      if (this.debug) {
        LogMon.Log("iTweenDebut.Setup() : " + this.name);
      }
      this.mFromScale = hide ? this.mOriginScale : this.fromScale;
      this.mToScale = hide ? this.toScale : this.mOriginScale;

      // Every coroutine and tween is cleared here, so Show and Hide set their flags again after
      // calling Setup.
      this.StopAllCoroutines();
      this.mHiding = false;
      this.mShowing = false;
      iTween.Stop(this.gameObject);
    }
    /// <summary>
    /// Picks the screen edge nearest the element's centre. In the left half it compares the
    /// distance x to the left edge with y to the bottom and height minus y to the top; the right
    /// half uses width minus x. On 1920x1080 a centre at (100, 500) gets Left, because 100 is
    /// neither above 500 nor above 580. Ties fall through to the side edge, and both pivots are
    /// set, so the element leaves by the edge it came in on.
    /// </summary>
    private void CalcPivot() {
      if (this.autoPivot) {
        Vector3 pivot = this.mBounds.center;
        Vector3 screen = this.mCamera.WorldToScreenPoint(pivot);

        if (screen.x < Screen.width / 2f) {
          if (screen.x > screen.y) {
            this.fromPivot = Pivot.Bottom;
          }
          else if (screen.x > Screen.height - screen.y) {
            this.fromPivot = Pivot.Top;
          }
          else {
            this.fromPivot = Pivot.Left;
          }
        }
        else {
          screen.x = Screen.width - screen.x;

          if (screen.x > screen.y) {
            this.fromPivot = Pivot.Bottom;
          }
          else if (screen.x > Screen.height - screen.y) {
            this.fromPivot = Pivot.Top;
          }
          else {
            this.fromPivot = Pivot.Right;
          }
        }
        this.toPivot = this.fromPivot;
      }
    }
  }
}
