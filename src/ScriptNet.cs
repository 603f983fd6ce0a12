/// <summary>
/// Sender token for Net_ST calls whose reply is read with Net_ST.Receive_Coroutine instead of
/// arriving as a MonoBehaviour_Event event.
/// </summary>
public class ScriptNet
{
}
