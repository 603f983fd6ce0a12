// Stand-in for the UI blur asset's MaskedUIBlurController: nothing is blurred.
using UnityEngine;

public class MaskedUIBlurController : MonoBehaviour
{
    public void SetBlurValue(int value)
    {
    }
}
