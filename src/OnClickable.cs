/// <summary>
/// Receives a message frame's confirm, or its close when set as the close delegate.
/// </summary>
public interface OnClickable
{
    void OnClick();
}
