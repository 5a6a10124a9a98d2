/// <summary>
/// Callback signature for bone update events, receiving the skeleton renderer.
/// </summary>
public delegate void UpdateBonesDelegate(SkeletonRenderer skeletonRenderer);
