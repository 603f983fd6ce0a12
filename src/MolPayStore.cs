using System;

/// <summary>
/// MOLPay pin payment for virtual currency (publisher Beltenexmolpay), paid through the store's billing.
/// </summary>
public class MolPayStore
{
    public class Result
    {
        public bool IsSuccess { get; private set; }
        public int VirtualCurrencyAmount { get; private set; }

        public Result(bool isSuccess, int virtualCurrencyAmount)
        {
            IsSuccess = isSuccess;
            VirtualCurrencyAmount = virtualCurrencyAmount;
        }
    }

    public void BuyMolPinPay(int amount, string currency, Action<Result> resultAction)
    {
        Billing.Purchase("molpay_" + currency + "_" + amount, paid => resultAction(new Result(paid, paid ? amount : 0)));
    }
}
