/// <summary>
/// Something a MiniRenderer draws for: Init once with the renderer, then FrameUpdate every frame,
/// which draws into the renderer and presents the frame with Display.
/// </summary>
public interface IMiniRenderable
{
    void Init(MiniRenderer R);
    void FrameUpdate();
}
