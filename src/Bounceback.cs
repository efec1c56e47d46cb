/*
 * Plays a one-shot UI animation on this object's RectTransform, chosen by AnimationType: a scale,
 * a position or a rotation driven by a progress value t. Awake records the authored position and
 * scale, moves the object to its starting pose, and sets the end value max for the type. Awake
 * then either starts playing at once or waits startDelay seconds. Update advances t until it
 * reaches max and writes the pose for that t. After that, animReverse makes Update run t back down
 * to zero using reverse formulas and curves. The public anim* methods and DelayedStart restart,
 * retarget, speed up, reverse or finish the animation by changing t, max, animEnd and reverse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bounceback : MonoBehaviour
{
    /// <summary>
    /// True once t is past 95% of max. For example, with max 1.4 that means t above 1.33.
    /// </summary>
    public bool AnimatedIn
    {
        get
        {
            return t > 0.95f * max;
        }
    }


    /// <summary>
    /// True while t is under 5% of max. For example, with max 1.4 that means t below 0.07,
    /// including t = 0 before any play.
    /// </summary>
    public bool AnimatedOut
    {
        get
        {
            return t < 0.05f * max;
        }
    }


    private Color baseColor;

    /// <summary>
    /// Seconds that Awake waits before playing. Zero or less plays, or stays idle, at once.
    /// </summary>
    public float startDelay;

    /// <summary>
    /// Scale read at the end of Awake. Only BounceBack multiplies by it.
    /// </summary>
    private Vector2 startSize;
    /// <summary>
    /// anchoredPosition as authored, captured before Awake moves the object. Every fly-in is offset
    /// from it and returns to it.
    /// </summary>
    private Vector2 startPosition;

    /// <summary>
    /// Multiplies Time.deltaTime in both directions. At speed 1 with max 1.4, a forward run takes
    /// 1.4 seconds, and at speed 2 it takes 0.7 seconds.
    /// </summary>
    public float speed = 1f;

    /// <summary>
    /// Read only by Awake and the coroutine it starts. When false, the object sits in its starting
    /// pose until animStart or a restart.
    /// </summary>
    public bool startOnAwake = true;

    /// <summary>
    /// Both curves come from PrefabManager.Instance. The forward branch evaluates the first, and
    /// the reverse branch evaluates the second.
    /// </summary>
    private AnimationCurve scaleInCurve;
    private AnimationCurve scaleInCurveRev;

    /// <summary>
    /// Offset, in anchoredPosition units, between the fly-in start and startPosition.
    /// </summary>
    public float distance = 1080;                                                           //for fly in animtaions
    
    /// <summary>
    /// End value of t. Awake and animChange overwrite it by type: 1 for the curve and linear
    /// entries listed there, and 1.4 for all others.
    /// </summary>
    public float max = 1.4f;
    
    /// <summary>
    /// Animation progress. Forward runs clamp it to at most max, and reverse runs clamp it to at
    /// least 0.
    /// </summary>
    private float t;
    /// <summary>
    /// While false, Update plays forward. While true, Update is idle unless reverse is set.
    /// </summary>
    private bool animEnd = false;

    /// <summary>
    /// Acted on only once animEnd is true. A reverse requested mid-play therefore waits for the
    /// forward run to finish.
    /// </summary>
    private bool reverse = false;

    public AnimationType type;

    private void Awake()
    {
        // Must be read before any offset below, or fly-ins would return to the offset point.
        startPosition = GetComponent<RectTransform>().anchoredPosition;

        // Puts the object in its first-frame pose so nothing shows at its final place while
        // waiting.
        if (type == AnimationType.ScaleIn)
            GetComponent<RectTransform>().localScale = Vector3.zero;

        else if (type == AnimationType.FlyInLeftBounce)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.left * distance;
        else if (type == AnimationType.FlyInRightBounce)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.right * distance;
        else if (type == AnimationType.FlyInBottom)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.down * distance;
        else if (type == AnimationType.FlyInTopBounce)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.up * distance;
        else if (type == AnimationType.FlyInTop)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.up * distance;
        else if (type == AnimationType.UnlockAnim)
            GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        startSize = GetComponent<RectTransform>().localScale;

        // Keeps Update idle while the delay coroutine waits.
        animEnd = true;
        t = 0;

        if (startDelay > 0)
            StartCoroutine("DelayedStart", true);
        else
        {
            animEnd = !startOnAwake;
            t = 0;
        }

        reverse = false;

        // PrefabManager.Instance must already be set when this Awake runs.
        scaleInCurve = PrefabManager.Instance.bounceAnim;
        scaleInCurveRev = PrefabManager.Instance.bounceAnimReverse;

        // Same mapping as animChange. Keep both in step when adding types.
        switch (type)
        {
            case AnimationType.ScaleIn:
            case AnimationType.FlyInTopBounce:
            case AnimationType.FlyInBottomBounce:
            case AnimationType.FlyInTop:
            case AnimationType.FlyInBottom:
            case AnimationType.FadeIn:
                max = 1;
                break;
            default:
                max = 1.4f;
                break;
        }
    }

    /// <summary>
    /// Coroutine form of the delayed start. Its first part runs synchronously, so the reset pose is
    /// applied before the wait.
    /// </summary>
    private IEnumerator DelayedStart(bool overdrive)
    {
        if (type == AnimationType.ScaleIn)
            GetComponent<RectTransform>().localScale = Vector3.zero;

        else if (type == AnimationType.FlyInLeftBounce)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.left * distance;
        else if (type == AnimationType.FlyInRightBounce)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.right * distance;
        else if (type == AnimationType.FlyInBottom)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.down * distance;
        else if (type == AnimationType.FlyInTopBounce)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.up * distance;
        else if (type == AnimationType.FlyInTop)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.up * distance;
        else if (type == AnimationType.UnlockAnim)
            GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        yield return new WaitForSeconds(startDelay);

        // overdrive is true from Awake, so startOnAwake decides. It is false from animRestart,
        // which always plays after the wait.
        animEnd = !startOnAwake && overdrive;
        t = 0;

        reverse = false;
    }

    /// <summary>
    /// Replays from t = 0 at once, with no delay and no cancelled reverse. The first Update frame
    /// writes the pose.
    /// </summary>
    public void animStart()
    {
        animEnd = false;
        t = 0;
        reverse = false;
    }

    /// <summary>
    /// Jumps to the finished state by setting t to max and writing the same forward pose that
    /// Update's last frame would.
    /// </summary>
    public void AnimSnapToEnd()
    {
        animEnd = true;
        t = max;

        switch (type)
        {
            case AnimationType.BounceBack:
                // At t = 1.4 this is about 0.98 × startSize. At t = 0 the first atan makes it 0.
                GetComponent<RectTransform>().localScale = startSize * (Mathf.Atan(t * 10) / 1.47f * (Mathf.Cos(t * 4.7f) * 0.3f + 1) * Mathf.Atan(t * 2) / (t * t * 2 + 1) * 3);
                break;
            case AnimationType.BounceLoop:
                // The envelope (1 − t/1.4) is zero at t = 1.4, so the scale lands on exactly 1.
                GetComponent<RectTransform>().localScale = Vector3.one * (Mathf.Sin(10 * t) * 0.4f * (1 - t / 1.4f) + 1);
                break;
            case AnimationType.FlyIn:
                // The position reaches (-20, 60) once t/1.4×4 ≥ 1, that is at t ≥ 0.35. At t = 1.4
                // the wobble term is multiplied by 0, leaving 327°.
                gameObject.GetComponent<RectTransform>().localPosition = Vector3.Lerp(new Vector3(608, 933, 0), new Vector3(-20, 60, 0), Mathf.Clamp01(t / 1.4f * 4));
                gameObject.GetComponent<RectTransform>().localRotation = Quaternion.Euler(new Vector3(0, 0, 327 + ((t / 1.4f - 0.25f > 0) ? 10 * Mathf.Sin(30 * (t - 0.35f)) * (1 - t / 1.4f) : 0)));
                break;
            case AnimationType.ScaleIn:
                GetComponent<RectTransform>().localScale = Vector3.one * scaleInCurve.Evaluate(t);
                break;
            case AnimationType.UnlockAnim:
                GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.up * 8 * scaleInCurve.Evaluate(t);
                break;
            case AnimationType.FlyInBottom:
                GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.down * distance, startPosition, t);
                break;
            case AnimationType.FlyInLeftBounce:
                GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.left * distance, startPosition, scaleInCurve.Evaluate(t));
                break;
            case AnimationType.FlyInRightBounce:
                GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.right * distance, startPosition, scaleInCurve.Evaluate(t));
                break;
            case AnimationType.FlyInTopBounce:
                GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.up * distance, startPosition, scaleInCurve.Evaluate(t));
                break;
            case AnimationType.FlyInTop:
                GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.up * distance, startPosition, t);
                break;
        }
    }

    /// <summary>
    /// StopCoroutine by name cancels only a DelayedStart that was started by name. t and animEnd
    /// are left alone until the wait ends.
    /// </summary>
    public void animRestart()
    {
        StopCoroutine("DelayedStart");
        StartCoroutine("DelayedStart", false);
    }

    /// <summary>
    /// Casts the int straight to AnimationType without checking the range, then reapplies the max
    /// mapping. The current t is kept.
    /// </summary>
    public void animChange(int input)
    {
        type = (AnimationType)input;
        switch (type)
        {
            case AnimationType.ScaleIn:
            case AnimationType.FlyInTopBounce:
            case AnimationType.FlyInBottomBounce:
            case AnimationType.FlyInTop:
            case AnimationType.FlyInBottom:
            case AnimationType.FadeIn:
                max = 1;
                break;
            default:
                max = 1.4f;
                break;
        }
    }

    public void animSpeed(float s)
    {
        speed = s;
    }

    /// <summary>
    /// Takes effect in Update only when animEnd is true, and runs t from its current value down to
    /// 0.
    /// </summary>
    public void animReverse()
    {
        reverse = true;
    }

    /// <summary>
    /// Resets the pose and t, then plays after delay seconds. animEnd and reverse are not changed
    /// here, and the wait is not cancelled by animRestart.
    /// </summary>
    public void DelayedStart(float delay)
    {
        if (type == AnimationType.ScaleIn)
            GetComponent<RectTransform>().localScale = Vector3.zero;
        else if (type == AnimationType.FlyInLeftBounce)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.left * distance;
        else if (type == AnimationType.FlyInRightBounce)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.right * distance;
        else if (type == AnimationType.FlyInBottom)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.down * distance;
        else if (type == AnimationType.FlyInTopBounce)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.up * distance;
        else if (type == AnimationType.FlyInTop)
            GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.up * distance;
        else if (type == AnimationType.UnlockAnim)
            GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        t = 0;

        StartCoroutine(Delay(delay));
    }

    private IEnumerator Delay(float delay)
    {
        // After the wait, play forward from whatever t holds then.
        yield return new WaitForSeconds(delay);

        animEnd = false;
    }

    /// <summary>
    /// Runs one branch per frame: forward while not finished, otherwise reverse if requested,
    /// otherwise nothing.
    /// </summary>
    private void Update()
    {

        if (!animEnd)
        {
            t += Time.deltaTime * speed;

            // Clamping before the switch makes the last forward frame draw the exact end pose at t
            // = max.
            if (t >= max)
            {
                animEnd = true;
                t = max;
            }

            // Types without a case here, such as FadeIn, BounceOnce and FlyInBottomBounce, change
            // nothing going forward but still advance t.
            switch (type)
            {
                case AnimationType.BounceBack:
                    GetComponent<RectTransform>().localScale = startSize * (Mathf.Atan(t * 10) / 1.47f * (Mathf.Cos(t * 4.7f) * 0.3f + 1) * Mathf.Atan(t * 2) / (t * t * 2 + 1) * 3) ;
                    break;
                case AnimationType.BounceLoop:
                    // A sine at 10 rad/unit with amplitude 0.4 that fades linearly. At t = 0 the
                    // scale is 1.
                    GetComponent<RectTransform>().localScale = Vector3.one * (Mathf.Sin(10 * t) * 0.4f * (1 - t / 1.4f) + 1);
                    break;
                case AnimationType.FlyIn:
                    gameObject.GetComponent<RectTransform>().localPosition = Vector3.Lerp(new Vector3(608, 933, 0), new Vector3(-20, 60, 0), Mathf.Clamp01(t / 1.4f * 4));
                    // The wobble starts at t = 0.35, where the sine argument is 0, so the angle
                    // does not jump. It then decays to 0 at t = 1.4.
                    gameObject.GetComponent<RectTransform>().localRotation = Quaternion.Euler(new Vector3(0, 0, 327 + ((t / 1.4f - 0.25f > 0) ? 10 * Mathf.Sin(30 * (t - 0.35f)) * (1 - t / 1.4f) : 0)));
                    break;
                case AnimationType.ScaleIn:
                    GetComponent<RectTransform>().localScale = Vector3.one * scaleInCurve.Evaluate(t);
                    break;
                case AnimationType.UnlockAnim:
                    // Rises from startPosition by up to 8 units times the curve value.
                    GetComponent<RectTransform>().anchoredPosition = startPosition + Vector2.up * 8 * scaleInCurve.Evaluate(t);
                    break;
                case AnimationType.FlyInBottom:
                    // LerpUnclamped with raw t gives a linear slide. Since max is 1 here, t = 1
                    // lands exactly on startPosition.
                    GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.down * distance, startPosition, t);
                    break;
                case AnimationType.FlyInLeftBounce:
                    // The curve output can exceed 1, and the unclamped lerp lets the object
                    // overshoot startPosition before settling.
                    GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.left * distance, startPosition, scaleInCurve.Evaluate(t));
                    break;
                case AnimationType.FlyInRightBounce:
                    GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.right * distance, startPosition, scaleInCurve.Evaluate(t));
                    break;
                case AnimationType.FlyInTopBounce:
                    GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.up * distance, startPosition, scaleInCurve.Evaluate(t));
                    break;
                case AnimationType.FlyInTop:
                    GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.up * distance, startPosition, t);
                    break;
            }
        }
        else if (reverse)
        {
            // When t reaches 0, reverse clears while animEnd stays true, leaving the object idle.
            t -= Time.deltaTime * speed;

            if (t <= 0)
            {
                t = 0;
                reverse = false;
            }

            switch (type)
            {
                case AnimationType.BounceBack:
                    // Scale drops from startSize at t = 1.4 to zero at t = 0, following a square
                    // root.
                    gameObject.transform.localScale = startSize * Mathf.Sqrt(t / 1.4f);
                    break;
                case AnimationType.BounceLoop:
                    gameObject.transform.localScale = Vector3.one * Mathf.Sqrt(t / 1.4f);
                    break;
                case AnimationType.BounceOnce:
                    // Scale is 1 at t = 0. At t = 0.2 it is about 1.43, and the cubic denominator
                    // brings it back toward 1 for larger t.
                    gameObject.transform.localScale = Vector3.one * (1 + Mathf.Atan(t * 10) / (100 * t * t * t + 1) * 0.7f);
                    break;
                case AnimationType.ScaleIn:
                    // The reverse curve is evaluated at the falling t. With max 1, it runs from t
                    // = 1 down to 0.
                    gameObject.transform.localScale = Vector3.one * scaleInCurveRev.Evaluate(t);
                    break;
                case AnimationType.FlyInBottomBounce:
                    GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.down * distance, startPosition, scaleInCurveRev.Evaluate(t));
                    break;
                case AnimationType.FlyInBottom:
                    GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.down * distance, startPosition, t);
                    break;
                case AnimationType.FlyInLeftBounce:
                    GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.left * distance, startPosition, scaleInCurveRev.Evaluate(t));
                    break;
                case AnimationType.FlyInRightBounce:
                    GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.right * distance, startPosition, scaleInCurveRev.Evaluate(t));
                    break;
                case AnimationType.FlyInTopBounce:
                    GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.up * distance, startPosition, scaleInCurveRev.Evaluate(t));
                    break;
                case AnimationType.FlyInTop:
                    GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(startPosition + Vector2.up * distance, startPosition, t);
                    break;
            }
        }
    }
}
