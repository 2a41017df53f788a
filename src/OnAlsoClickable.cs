/// <summary>
/// Receives a triple message frame's second confirm.
/// </summary>
public interface OnAlsoClickable
{
    void SecondOnClick();
}
