// Bounceback's animations; GUIManager's animChange(8) turns the start screen into FlyInBottom.
public enum AnimationType
{
    BounceBack,
    BounceLoop,
    BounceOnce,
    FlyIn,
    ScaleIn,
    UnlockAnim,
    FlyInTop,
    FlyInTopBounce,
    FlyInBottom,
    FlyInBottomBounce,
    FlyInLeftBounce,
    FlyInRightBounce,
    FadeIn
}
