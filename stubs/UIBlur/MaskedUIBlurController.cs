// Stand-in for the UI blur asset's MaskedUIBlurController: keeps the blur value; nothing is blurred.
using UnityEngine;

public class MaskedUIBlurController : MonoBehaviour
{
    public int BlurValue { get; private set; }

    public void SetBlurValue(int value)
    {
        BlurValue = value;
    }
}
