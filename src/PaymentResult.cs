/// <summary>
/// Outcome of one purchase, passed to BuyItem's callback; the success flag is fixed when it is
/// built.
/// </summary>
public class PaymentResult
{
    public bool IsSuccess { get; private set; }

    public PaymentResult(bool isSuccess) { IsSuccess = isSuccess; }
}
